// Stand-in for the Xam.Plugin.Geolocator package (no registry here serves it): the phone's GPS, which
// this machine has not got. It has no fix and reports geolocation unavailable.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new NoGps();

        class NoGps : IGeolocator
        {
            public double DesiredAccuracy { get; set; }
            /// <summary>
            /// Always false here; the plugin checks the device for a location provider.
            /// </summary>
            public bool IsGeolocationAvailable => false;
            public bool IsGeolocationEnabled => false;
            /// <summary>
            /// Always null here; the plugin gives the device's cached fix.
            /// </summary>
            public Task<Position> GetLastKnownLocationAsync() => Task.FromResult<Position>(null);
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
                throw new InvalidOperationException("Geolocation is not available");
        }
    }
}
