namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel
{
    /// <summary>
    /// A path between two logical nodes: length in metres, travel-time bounds in seconds
    /// </summary>
    public class PathDto
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public uint NodeOrig { get; set; }
        public uint NodeDest { get; set; }
        /// <summary>
        /// Metres; CalculateTravelTime divides it by seconds and multiplies by 3.6 for km/h.
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Inclusive bounds, in seconds, of a valid travel time.
        /// </summary>
        public double MinTravelTime { get; set; }
        public double MaxTravelTime { get; set; }
    }
}
