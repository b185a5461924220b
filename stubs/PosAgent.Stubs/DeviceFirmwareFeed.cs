// Stand-in, not the real feed: the pickup locker's firmware feed that FirmwareDownloader reads
// (POSAGENT_FIRMWARE_URL = this app's /firmware/): latest.json, dev/latest.json and the files they name.
using System.Security.Cryptography;
using System.Text;
using PosAgent.Models.Pickup;

namespace PosAgent.Stubs;

public static class DeviceFirmwareFeed
{
    /// <summary>The latest version each manifest names; dev runs ahead of live.</summary>
    private static readonly Dictionary<string, string> Latest = new() { ["latest.json"] = "1.2.0", ["dev/latest.json"] = "1.3.0" };

    /// <summary>A version's firmware file, made in memory from the version.</summary>
    private static byte[] File(string version) =>
        Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat($"pickup-edge firmware {version}\n", 2048)));

    public static void Map(WebApplication app)
    {
        foreach (var (path, version) in Latest)
            app.MapGet("/firmware/" + path, (HttpRequest req) => DeviceStandIns.Json(new FirmwareManifest
            {
                LatestVersion = version,
                DownloadUrl = $"{req.Scheme}://{req.Host}/firmware/files/{version}",
                Sha256 = Convert.ToHexStringLower(SHA256.HashData(File(version)))
            }));

        app.MapGet("/firmware/files/{version}", (string version) => Latest.ContainsValue(version)
            ? Results.Bytes(File(version), "application/octet-stream", $"v{version}.tar.gz")
            : Results.NotFound());
    }
}
