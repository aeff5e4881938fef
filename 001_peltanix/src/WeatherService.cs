/*
 * Fetches current weather for a four-character zip code with country AT, after checking that the
 * device is online and the weather host answers on port 80. The reply is parsed into WeatherData
 * and completed with a rounded Celsius temperature, icon, description, code and fetch time; every
 * failure path returns null.
 */
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;

namespace peltanix
{
    public class WeatherService : IWeatherService
    {
        /// <summary>
        /// Read once when the class is first used; setting PELTANIX_WEATHER_HOST later has no
        /// effect.
        /// </summary>
        static string weatherHost = Environment.GetEnvironmentVariable("PELTANIX_WEATHER_HOST") ?? "http://api.openweathermap.org";

    /// <summary>
    /// False without a network connection, otherwise the result of a reachability probe on port 80
    /// with a 1000 ms timeout.
    /// </summary>
    public async Task<bool> IsWeatherServiceReachableAndRunning()
        {
            var CrossConnectivity = Plugin.Connectivity.CrossConnectivity.Current;

            // checking if there is internet
            if (!CrossConnectivity.IsConnected)
            {
                return false;
            }

            // checking if the weather service is available
            return await CrossConnectivity.IsRemoteReachable(weatherHost, 80, 1000);
        }

        public async Task<WeatherData> GetWeatherForPLZAsync(string plz)
        {
            // check service availability
            bool available = await IsWeatherServiceReachableAndRunning();

            // exit if service is not available
            if (!available) return null;

            // Checked only after the probe; a null plz throws here instead of returning null.
            if (plz.Length != 4) return null;
            string appid = "YOUR_OPENWEATHERMAP_APPID";

            var url = weatherHost + "/data/2.5/weather?zip=" + plz + ",AT&lang=de&appid=" + appid;

            using (var client = new HttpClient())
            {
                try
                {
                    using (var response = await client.GetAsync(url))
                    using (var content = response.Content)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var weather = JsonConvert.DeserializeObject<WeatherData>(await content.ReadAsStringAsync());
                            weather.LastUpdated = DateTime.Now;
                            // Kelvin to Celsius, rounded to a whole number: 295.0 gives 21.85,
                            // then 22.
                            weather.Temperature = Math.Round(weather.Main.temp - 273.15, 0);
                            // Uses the first condition only; an empty Weather array or a missing
                            // Main throws and ends in the catch below as null.
                            weather.Icon = weather.Weather[0].icon;
                            weather.Plz = plz;
                            weather.Description = weather.Weather[0].description;
                            return weather;
                        }
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }

                
            }

        }
    }

}
