using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Utils
{
    /// <summary>
    /// Writes the route of each tag to a KML file
    /// </summary>
    internal interface IKmlRouteLogger : IDisposable
    {
        /// <summary>
        /// The logger is disposable, so its owner disposes it after the last Log call.
        /// </summary>
        void Log(IEnumerable<string> tags);
    }
}
