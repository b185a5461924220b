namespace PosAgent.Stubs;

public static class BackendApi
{
    public static void Map(WebApplication app)
    {
    }
}
