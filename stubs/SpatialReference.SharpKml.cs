// Stand-in for the maker's Braroro.Elvovia.TC.Lib.SpatialReference.SharpKml (served by no registry; SharpKml is not served either):
// an IHelperKml writing KML 2.2 with System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Lib.SpatialReference.SharpKml
{
    public static class SharpKmlExtensions
    {
        public static void UseSpatialReferenceSharpKml(this DependencyFactoryBase factory) => factory.Services.AddTransient<IHelperKml, HelperKml>();
    }

    public class HelperKml : IHelperKml
    {
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";
        private readonly List<XElement> placemarks = new List<XElement>();

        public void AddPoint(double latitude, double longitude, string name, IconId icon)
            => this.placemarks.Add(Placemark(name, new XElement(Kml + "styleUrl", "#" + icon), new XElement(Kml + "Point", Coordinates(new[] { latitude, longitude }))));

        public void AddShape(double[][] coordinates, string name)
            => this.placemarks.Add(Placemark(name, new XElement(Kml + "LineString", Coordinates(coordinates.SelectMany(c => c).ToArray()))));

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var styles = Enum.GetNames<IconId>().Select(icon => new XElement(Kml + "Style", new XAttribute("id", icon),
                new XElement(Kml + "IconStyle", new XElement(Kml + "Icon", new XElement(Kml + "href", icon.ToLowerInvariant() + ".png")))));
            new XDocument(new XElement(Kml + "kml", new XElement(Kml + "Document", styles, this.placemarks))).Save(path);
        }

        public bool TrySave(string path)
        {
            try
            {
                this.Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static XElement Placemark(string name, params XElement[] content) => new XElement(Kml + "Placemark", new XElement(Kml + "name", name), content);

        /// <summary>KML writes longitude,latitude pairs.</summary>
        private static XElement Coordinates(double[] latLon) => new XElement(Kml + "coordinates", string.Join(" ",
            latLon.Chunk(2).Select(c => string.Format(CultureInfo.InvariantCulture, "{0},{1}", c[1], c[0]))));
    }
}
