/*
 * Settable implementation of IRecoveryTaskConfig tagged with the RecoveryTask section name;
 * OutcomingQueues has no initializer, so it stays null unless set.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    [ConfigSection("RecoveryTask")]
    public class RecoveryTaskConfig : IRecoveryTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public int ReadSize { get; set; }
        public int SendSize { get; set; }
        public int MaxDegreeOfParallelism { get; set; }
        public string[] OutcomingQueues { get; set; }
    }
}
