/*
 * Service-wide settings: a system id and the LogKml switch.
 */
namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    /// <summary>
    /// Service config
    /// </summary>
    public interface IServiceConfig
    {
        string SystemId { get; }
        bool LogKml { get; }
    }
}
