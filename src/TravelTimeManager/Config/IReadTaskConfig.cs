namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config
{
    /// <summary>
    /// Read task config
    /// </summary>
    public interface IReadTaskConfig
    {
        /// <summary>
        /// Read task settings: the queues whose VehicleTag messages become samples.
        /// </summary>
        bool Enabled { get; }
        string[] IncomingQueues { get; }
    }
}
