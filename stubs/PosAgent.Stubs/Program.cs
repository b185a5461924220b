// Stand-in, not the real servers: one app on loopback that plays the backend REST API and its
// notification socket, the pickup locker, the machine agent, UPCloud and the firmware feed.
namespace PosAgent.Stubs;

public static class StandIn
{
    /// <summary>The app with every stand-in mapped; args take --urls as usual.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        app.UseWebSockets();
        BackendApi.Map(app);
        DeviceStandIns.Map(app);
        UPCloudStandIn.Map(app);
        return app;
    }

    public static void Main(string[] args) => Build(args).Run();
}
