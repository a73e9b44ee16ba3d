// Stand-in for the maker's Braroro.Elvovia.TC.Libs.DataModels.Topology (served by no registry).
namespace Braroro.Elvovia.TC.Libs.DataModels.Topology
{
    public class Asset
    {
        public string Uid { get; set; }
        public string Code { get; set; }
    }

    public class LogicalNode
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>A path between two logical nodes: length in metres, travel-time bounds in seconds.</summary>
    public class Path
    {
        public int Id { get; set; }
        public string Uid { get; set; }
        public int LogicalNodeOrigId { get; set; }
        public int LogicalNodeDestId { get; set; }
        public double Length { get; set; }
        public double MinTravelTime { get; set; }
        public double MaxTravelTime { get; set; }
    }
}
