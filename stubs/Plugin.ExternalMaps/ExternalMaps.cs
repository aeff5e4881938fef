// Stand-in for the Xam.Plugin.ExternalMaps package: a navigation request is written to the console
// instead of opening a maps app; an address without street, town and postcode is not found.
using System;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;

namespace Plugin.ExternalMaps.Abstractions
{
    public interface IExternalMaps
    {
        Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country, string countryCode);
    }
}

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static IExternalMaps Current { get; } = new ConsoleExternalMaps();
    }

    class ConsoleExternalMaps : IExternalMaps
    {
        public Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country, string countryCode)
        {
            Console.WriteLine("ExternalMaps: navigate to " + name + ", " + street + ", " + zip + " " + city + ", " + country);
            return Task.FromResult(!string.IsNullOrWhiteSpace(street + city + zip));
        }
    }
}
