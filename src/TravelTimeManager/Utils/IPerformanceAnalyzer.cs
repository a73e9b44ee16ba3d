using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Utils
{
    /// <summary>
    /// Measures a process run and updates the detection-unit counters
    /// </summary>
    internal interface IPerformanceAnalyzer : IDisposable
    {
        /// <summary>
        /// Starts a measurement; the returned id is what Stop takes to end it.
        /// </summary>
        Guid StartNew();

        string Stop(Guid id, IEnumerable<SampleDto> samples, IEnumerable<TravelTimeDto> travelTimes);
    }
}
