namespace PosAgent.Stubs;

public static class UPCloudStandIn
{
    public static void Map(WebApplication app)
    {
    }
}
