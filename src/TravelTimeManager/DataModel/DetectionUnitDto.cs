/*
 * Running pass count and last-measure time per detection unit; omitted constructor arguments start
 * it at zero passes and default(DateTime). The process test expects DU1's count to reach 2.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel
{
    /// <summary>
    /// Counter of the passes measured by a detection unit
    /// </summary>
    public class DetectionUnitDto
    {
        public DetectionUnitDto(string uid, string code, DateTime lastMeasure = default, int countMeasure = 0)
        {
            Uid = uid;
            Code = code;
            LastMeasure = lastMeasure;
            CountMeasure = countMeasure;
        }

        public string Uid { get; set; }
        public string Code { get; set; }
        public DateTime LastMeasure { get; set; }
        public int CountMeasure { get; set; }
    }
}
