/*
 * DataManager takes the delay and length of its window in minutes, and its target queue, from
 * here.
 */
namespace Braroro.Elvovia.TC.ODManager.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;

    public interface IODManagerConfig
    {
        bool Enabled { get; }
        TimerOptions Timer { get; }
        int DelayMinutes { get; }
        int DivideJourneyMinutes { get; }
        string OutcomingQueue { get; }
    }
}
