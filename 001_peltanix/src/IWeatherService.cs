/*
 * Weather data for a PLZ, plus a reachability check that callers can run before asking.
 */
using System.Threading.Tasks;

namespace peltanix
{
    public interface IWeatherService
    {
        Task<bool> IsWeatherServiceReachableAndRunning();
        Task<WeatherData> GetWeatherForPLZAsync(string plz);
    }
}
