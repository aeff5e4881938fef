/*
 * Asks the distance matrix web service for the distance between two addresses and deserializes its
 * JSON into the helper classes below. It returns the first result's distance value, or -1 for
 * unusable input or an unusable answer. The host can be overridden through the PELTANIX_MAPS_HOST
 * environment variable.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace peltanix.Helpers
{
    public static class GoogleAPI
    {
        public static async Task<int> GetDrivingDistance(string origins, string destination, CancellationToken cancelToken=default)
        {
            // Commas are removed before the blank test, so an origin such as ', ,' counts as empty
            // and returns -1; origins must not be null, since Replace is called on it.
            if (string.IsNullOrWhiteSpace(origins.Replace(",","")) || string.IsNullOrWhiteSpace(destination))
                return -1;
            using (var client = new System.Net.Http.HttpClient())
            {
                client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("PELTANIX_MAPS_HOST") ?? "https://maps.googleapis.com");
                var response = await client.GetAsync($"maps/api/distancematrix/json?origins={Uri.EscapeDataString(origins)}&destinations={Uri.EscapeDataString(destination)}&language=de-AT&key=YOUR_GOOGLE_MAPS_API_KEY", cancelToken);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    var distance = JsonConvert.DeserializeObject<GoogleDistance>(responseContent);
                    // Only the first element of the first row is read, and its value is the
                    // service's distance in metres.
                    if (distance.rows.Count() > 0 && distance.rows[0].elements[0].status.Equals("OK"))
                        return distance.rows[0].elements[0].distance.value;
                }
            }
            return -1;
        }
    }

    #region Helper Classes

    /// <summary>
    /// Lowercase property names mirror the JSON fields of the response one to one.
    /// </summary>
    public class GoogleDistance
    {
        public string[] destination_addresses { get; set; }
        public string[] origin_addresses { get; set; }
        public Row[] rows { get; set; }
        public string status { get; set; }
    }

    public class Row
    {
        public Element[] elements { get; set; }
    }

    public class Element
    {
        public Distance distance { get; set; }
        public Duration duration { get; set; }
        public string status { get; set; }
    }

    public class Distance
    {
        public string text { get; set; }
        public int value { get; set; }
    }

    public class Duration
    {
        public string text { get; set; }
        public int value { get; set; }
    }

    #endregion
}
