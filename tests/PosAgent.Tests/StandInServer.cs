using Microsoft.AspNetCore.Builder;
using PosAgent.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PosAgent.Tests;

internal static class TestProcess
{
    /// <summary>
    /// The registry stand-in keeps its file under LocalApplicationData: give each test run its
    /// own, so runs never share settings with each other or with the user's.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseOwnDataFolder() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"posagent-tests-{Environment.ProcessId}")).FullName);
}

/// <summary>
/// The stand-in app on a free loopback port, with the program's address settings pointed at it;
/// stopped on dispose.
/// </summary>
public sealed class StandInServer : IAsyncDisposable
{
    private readonly WebApplication _app;
    public string Url { get; }

    private StandInServer(WebApplication app, string url)
    {
        _app = app;
        Url = url;
    }

    public static async Task<StandInServer> StartAsync()
    {
        string url = $"http://127.0.0.1:{TestPorts.Free()}";
        var app = StandIn.Build(new[] { "--urls", url });
        await app.StartAsync();
        Environment.SetEnvironmentVariable("POSAGENT_API_URL", url);
        Environment.SetEnvironmentVariable("POSAGENT_WS_URL", url.Replace("http://", "ws://") + "/ws");
        Environment.SetEnvironmentVariable("POSAGENT_UPCLOUD_URL", url + "/upcloud/orders");
        Environment.SetEnvironmentVariable("POSAGENT_FIRMWARE_URL", url + "/firmware/");
        return new StandInServer(app, url);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
