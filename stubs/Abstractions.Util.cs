// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.Util (served by no registry).
namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    /// <summary>Timer of a hosted service, in milliseconds.</summary>
    public class TimerOptions
    {
        public int DueTime { get; set; }
        public int Period { get; set; }
    }

    public enum TimeUnit
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        Days,
    }

    public static class TimeUnitExtensions
    {
        public static double ToMiliseconds(this TimeUnit unit, int value) => unit switch
        {
            TimeUnit.Seconds => value * 1000d,
            TimeUnit.Minutes => value * 60000d,
            TimeUnit.Hours => value * 3600000d,
            TimeUnit.Days => value * 86400000d,
            _ => value,
        };
    }
}
