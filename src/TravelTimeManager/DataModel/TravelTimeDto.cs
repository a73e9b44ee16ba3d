/*
 * A tag's travel time between two passes on a path. Each new instance gets a fresh Guid Id and
 * Created = Clock.Now, and IsSend starts false. The recovery test expects such a valid, unsent row
 * to be sent later.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using System;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel
{
    /// <summary>
    /// A travel time along a path: value in seconds, speed in km/h
    /// </summary>
    public class TravelTimeDto
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int PathId { get; set; }
        public string PathUid { get; set; }
        public uint NodeOrig { get; set; }
        public uint NodeDest { get; set; }
        public string VehicleTag { get; set; }
        public DateTime PreviousPass { get; set; }
        public DateTime CurrentPass { get; set; }
        public double Value { get; set; }
        public double Speed { get; set; }
        public bool IsValid { get; set; }
        public bool IsSend { get; set; }
        public DateTime Created { get; set; } = Clock.Now;
    }
}
