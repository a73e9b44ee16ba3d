using Braroro.Elvovia.TC.Libs.Abstractions;
using System;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel
{
    /// <summary>
    /// A vehicle-tag pass read from the incoming queues
    /// </summary>
    public class SampleDto
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string DetectionUnit { get; set; }
        public string Tag { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Set at construction; rows older than the clean expiry are deleted by it.
        /// </summary>
        public DateTime Created { get; set; } = Clock.Now;
        /// <summary>
        /// The process task sets it after handling the sample, even when computing failed.
        /// </summary>
        public bool IsProcess { get; set; }
    }
}
