/*
 * Shapes for weather JSON: parsing fills Main and Weather, and WeatherService copies temperature,
 * first icon and description into the other fields.
 */
using System;

namespace peltanix
{
    public class WeatherData
    {
        public Temp Main;
        public Condition[] Weather;
        public double Temperature;
        public string Plz;
        public string Location;
        public string Icon;
        public string Description;
        public DateTime LastUpdated;
    }

    public class Temp
    {
        public double temp;
    }

    public class Condition
    {
        public string main;
        public string description;
        public string icon;
    }
}
