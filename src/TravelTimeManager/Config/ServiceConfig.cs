/*
 * Settable implementation of IServiceConfig tagged with the Service section name; SystemId stays
 * null unless set.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    [ConfigSection("Service")]
    public class ServiceConfig : IServiceConfig
    {
        public string SystemId { get; set; }
        public bool LogKml { get; set; }
    }
}
