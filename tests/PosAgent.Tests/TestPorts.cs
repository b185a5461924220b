using System.Net;
using System.Net.Sockets;

namespace PosAgent.Tests;

internal static class TestPorts
{
    /// <summary>A loopback port that nothing listens on right now.</summary>
    public static int Free()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
