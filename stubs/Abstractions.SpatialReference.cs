// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference (served by no registry).
namespace Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference
{
    public enum IconId
    {
        Cross,
        Pushpin,
    }

    /// <summary>Builds a KML document of points and lines; coordinates are latitude, longitude.</summary>
    public interface IHelperKml
    {
        void AddPoint(double latitude, double longitude, string name, IconId icon);

        void AddShape(double[][] coordinates, string name);

        void Save(string path);

        bool TrySave(string path);
    }
}
