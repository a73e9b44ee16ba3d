/*
 * Plain data record for one origin-destination flow between two zones at a timestamp.
 */
namespace Braroro.Elvovia.TC.Libs.DataModels
{
    using System;

    public class Journey
    {
        public DateTime Timestamp { get; set; }
        public int ZoneOrigId { get; set; }
        public int ZoneDestId { get; set; }
        public int Flow { get; set; }
    }
}
