/*
 * Settings for the OD manager, tagged with the "ODManager" config section and read by CoreService
 * through IODManagerConfig.
 */
namespace Braroro.Elvovia.TC.ODManager.Config
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Config;
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;

    [ConfigSection("ODManager")]
    public class ODManagerConfig : IODManagerConfig
    {
        /// <summary>
        /// When false, CoreService returns from ExecuteAsync without starting its timer.
        /// </summary>
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public int DelayMinutes { get; set; }
        public int DivideJourneyMinutes { get; set; }
        public string OutcomingQueue { get; set; }
    }
}
