/*
 * Read-only view of the recovery task's settings; the recovery test expects a TravelTimeRecovery
 * queue among its outgoing queues.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    /// <summary>
    /// Recovery task config
    /// </summary>
    public interface IRecoveryTaskConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        int ReadSize { get; }
        int SendSize { get; }
        int MaxDegreeOfParallelism { get; }
        string[] OutcomingQueues { get; }
    }
}
