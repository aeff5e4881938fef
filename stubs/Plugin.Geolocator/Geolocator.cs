// Stand-in for the Xam.Plugin.Geolocator package: the device position comes from the
// environment variable PELTANIX_POSITION ("lat,lon", invariant culture).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Carries only latitude, longitude and timestamp; the package's Position also has accuracy,
    /// altitude, heading and speed.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        bool IsGeolocationAvailable { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new EnvironmentGeolocator();
    }

    class EnvironmentGeolocator : IGeolocator
    {
        static string PositionSetting => Environment.GetEnvironmentVariable("PELTANIX_POSITION");

        public bool IsGeolocationEnabled => !string.IsNullOrWhiteSpace(PositionSetting);

        /// <summary>
        /// Same test as IsGeolocationEnabled; in the package, available means the device can locate
        /// and enabled means location is switched on.
        /// </summary>
        public bool IsGeolocationAvailable => !string.IsNullOrWhiteSpace(PositionSetting);

        /// <summary>
        /// Answers at once, so timeout is not used. Throws when PELTANIX_POSITION is not set.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null)
        {
            token?.ThrowIfCancellationRequested();
            var setting = PositionSetting;
            if (string.IsNullOrWhiteSpace(setting))
            {
                throw new InvalidOperationException("No position: PELTANIX_POSITION is not set.");
            }
            var parts = setting.Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Timestamp = DateTimeOffset.Now
            });
        }
    }
}
