using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    /// <summary>
    /// Clean task config: rows created more than Expired x Unit ago are deleted
    /// </summary>
    public interface ICleanTaskConfig
    {
        /// <summary>
        /// When false, old rows are never deleted by this task.
        /// </summary>
        bool Enabled { get; }
        TimerOptions Timer { get; }
        TimeUnit Unit { get; }
        int Expired { get; }
    }
}
