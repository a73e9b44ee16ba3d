/*
 * Settable implementation of ICleanTaskConfig tagged with the CleanTask section name; the clean
 * test assumes Expired × Unit is under 25 hours.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    [ConfigSection("CleanTask")]
    public class CleanTaskConfig : ICleanTaskConfig
    {
        public bool Enabled { get; set; }
        public TimerOptions Timer { get; set; }
        public TimeUnit Unit { get; set; }
        public int Expired { get; set; }
    }
}
