// Stand-in for the Xamarin.Forms.Maps package (no registry here serves it): the map's state (region,
// pins) without drawing; drawing a map is the phone's part.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double kilometers) => Kilometers = kilometers;

        public double Kilometers { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers);
    }

    public class MapSpan
    {
        /// <summary>Kilometres in one degree of latitude.</summary>
        const double KilometersPerDegree = 111.32;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>A region twice the radius across; a degree of longitude shrinks with the latitude's cosine.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / KilometersPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public PinType Type { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();
        public MapSpan VisibleRegion { get; private set; }
        public bool IsShowingUser { get; set; }
        public bool HasZoomEnabled { get; set; }

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}
