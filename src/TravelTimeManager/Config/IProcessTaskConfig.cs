/*
 * Read-only view of the process task's settings: timer, parallelism, send batch size, target
 * queues and a data expiry in minutes.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    /// <summary>
    /// Process task config
    /// </summary>
    public interface IProcessTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        int MaxDegreeOfParallelism { get; }
        int SendSize { get; }
        string[] OutcomingQueues { get; }
        int MinutesExpiredData { get; }
    }
}
