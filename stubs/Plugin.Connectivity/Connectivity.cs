// Stand-in for the Xam.Plugin.Connectivity package: online unless PELTANIX_OFFLINE is "1" or
// "true"; IsRemoteReachable does a real TCP connect.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port, int msTimeout);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new TcpConnectivity();
    }

    class TcpConnectivity : IConnectivity
    {
        public bool IsConnected
        {
            get
            {
                var offline = Environment.GetEnvironmentVariable("PELTANIX_OFFLINE");
                return !(offline == "1" || string.Equals(offline, "true", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// host may be a bare name or a URL; a URL's scheme is dropped, and a port written in the
        /// URL is used instead of the port argument.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
        {
            if (!IsConnected) return false;

            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && uri.Host.Length > 0)
            {
                host = uri.Host;
                if (!uri.IsDefaultPort) port = uri.Port;
            }

            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(msTimeout)) != connect) return false;
                    await connect;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
