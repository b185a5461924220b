namespace PosAgent.Stubs;

public static class DeviceStandIns
{
    public static void Map(WebApplication app)
    {
    }
}
