// Stand-in for the company backend's neighbours, written for this app: replacements of the
// OpenWeatherMap current-weather call and the Google Distance Matrix call, computed from the PLZ
// table of data.json.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public static class WeatherAndMaps
    {
        const double RoadFactor = 1.3;
        const double KilometresPerHour = 60;

        public static void Map(WebApplication app, BackendStore store)
        {
            app.MapGet("/data/2.5/weather", (HttpRequest request) => Weather(store, request.HttpContext));
            app.MapGet("/maps/api/distancematrix/json", (HttpRequest request) => Distance(store, request.HttpContext));
        }

        static JsonObject FindPlz(BackendStore store, string plz)
        {
            return store.Plz.FirstOrDefault(p => BackendStore.Str(p, "Plz") == plz);
        }

        static double Number(JsonObject row, string name)
        {
            return row[name].GetValue<double>();
        }

        // GET /data/2.5/weather?zip=8010,AT&lang=de&appid=...
        static IResult Weather(BackendStore store, HttpContext context)
        {
            // Unlike OpenWeatherMap, the weather here is fixed per postcode by the PLZ table. The
            // country after the comma and the lang, appid and units parameters are ignored, and
            // the temperature always comes in kelvin.
            string zip = context.Request.Query["zip"].ToString().Split(',')[0].Trim();
            var plz = FindPlz(store, zip);
            if (plz == null) return Results.Json(new JsonObject { ["cod"] = "404", ["message"] = "city not found" }, statusCode: 404);
            return Results.Json(new JsonObject
            {
                ["coord"] = new JsonObject { ["lon"] = Number(plz, "Lon"), ["lat"] = Number(plz, "Lat") },
                ["weather"] = new JsonArray(new JsonObject
                {
                    ["main"] = BackendStore.Str(plz, "Main"),
                    ["description"] = BackendStore.Str(plz, "Description"),
                    ["icon"] = BackendStore.Str(plz, "Icon")
                }),
                ["main"] = new JsonObject { ["temp"] = Math.Round(Number(plz, "TempC") + 273.15, 2) },
                ["name"] = BackendStore.Str(plz, "Ort"),
                ["cod"] = 200
            });
        }

        // GET /maps/api/distancematrix/json?origins=<lat>,<lon>&destinations=<address>&language=de-AT&key=...
        // The app sends the values without URL encoding, so the address is cut out of the raw query
        // between "destinations=" and the last "&language=" (it may hold spaces, commas and '&').
        static IResult Distance(BackendStore store, HttpContext context)
        {
            string raw = context.Request.QueryString.Value ?? "";
            string origins = Between(raw, "origins=", "&destinations=");
            int end = raw.LastIndexOf("&language=", StringComparison.Ordinal);
            string destination = Between(end < 0 ? raw : raw.Substring(0, end), "&destinations=", null);

            var element = new JsonObject { ["status"] = "NOT_FOUND" };
            string destinationAddress = destination;
            var parts = origins.Split(',');
            // The destination is not geocoded: only a four-digit number standing alone that is a
            // known postcode can locate it.
            var plz = Regex.Matches(destination, @"(?<!\d)\d{4}(?!\d)").Select(m => FindPlz(store, m.Value)).FirstOrDefault(p => p != null);
            if (plz != null && parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                // Unlike the Distance Matrix service, no route is computed. The great-circle
                // distance is stretched by 1.3 and driven at 60 km/h, so 100 km in a straight line
                // gives 130,0 km, 7800 s and "2 Std. 10 Min.".
                double km = GreatCircleKm(lat, lon, Number(plz, "Lat"), Number(plz, "Lon")) * RoadFactor;
                int seconds = (int)Math.Round(km / KilometresPerHour * 3600);
                int minutes = (int)Math.Round(seconds / 60.0);
                element = new JsonObject
                {
                    ["status"] = "OK",
                    ["distance"] = new JsonObject { ["text"] = km.ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ',') + " km", ["value"] = (int)Math.Round(km * 1000) },
                    ["duration"] = new JsonObject
                    {
                        ["text"] = minutes >= 60 ? (minutes / 60) + " Std. " + (minutes % 60) + " Min." : minutes + " Min.",
                        ["value"] = seconds
                    }
                };
                destinationAddress = BackendStore.Str(plz, "Plz") + " " + BackendStore.Str(plz, "Ort") + ", Österreich";
            }
            return Results.Json(new JsonObject
            {
                ["destination_addresses"] = new JsonArray(destinationAddress),
                ["origin_addresses"] = new JsonArray(origins),
                ["rows"] = new JsonArray(new JsonObject { ["elements"] = new JsonArray(element) }),
                ["status"] = "OK"
            });
        }

        static string Between(string text, string start, string end)
        {
            int from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0) return "";
            from += start.Length;
            int to = end == null ? -1 : text.IndexOf(end, from, StringComparison.Ordinal);
            string value = to < 0 ? text.Substring(from) : text.Substring(from, to - from);
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        static double GreatCircleKm(double lat1, double lon1, double lat2, double lon2)
        {
            double rad = Math.PI / 180;
            double dLat = (lat2 - lat1) * rad, dLon = (lon2 - lon1) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
