/*
 * Wraps the location permission request and a single position fix, and turns a refusal, a disabled
 * or unavailable service, or any thrown error into a null position.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace peltanix.Helpers
{
    public static class GeolocationHelper
    {

        public static async Task<bool> CheckLocationPermission()
        {
            var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status == PermissionStatus.Granted; 
        }

        public static async Task<Position> GetPositionAsync(CancellationToken cancelToken = default)
        {
            // The permission request runs first, and a refusal short-circuits the service checks.
            if (await CheckLocationPermission() && CrossGeolocator.Current.IsGeolocationEnabled && CrossGeolocator.Current.IsGeolocationAvailable)
            {
                try
                {
                    // Waits at most 30 seconds; any exception, including one raised through
                    // cancelToken, is swallowed and yields null.
                    return await CrossGeolocator.Current.GetPositionAsync(
                        TimeSpan.FromSeconds(30), cancelToken);
                }
                catch (Exception) { }
            }
            return null;
        }

    }
}
