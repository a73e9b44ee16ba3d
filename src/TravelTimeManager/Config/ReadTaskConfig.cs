/*
 * Settable implementation of IReadTaskConfig tagged with the ReadTask section name; IncomingQueues
 * stays null unless set.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    [ConfigSection("ReadTask")]
    public class ReadTaskConfig : IReadTaskConfig
    {
        public bool Enabled { get; set; }
        public string[] IncomingQueues { get; set; }
    }
}
