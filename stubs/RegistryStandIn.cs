// Stand-in for the Windows registry (HKCU\SOFTWARE\Norvovex\PosAgent) off Windows: a name to string
// map kept in LocalApplicationData/PosAgent/registry.json. Only RegistryUtil's non-Windows branches call it.
using Newtonsoft.Json;

namespace PosAgent.Core.Utils;

internal static class RegistryStandIn
{
    private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PosAgent", "registry.json");
    private static readonly object Gate = new();

    /// <summary>
    /// Keys match case-sensitively here, unlike Windows registry value names, which ignore case.
    /// </summary>
    private static Dictionary<string, string> Load() => File.Exists(FilePath)
        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new() : new();

    public static bool TryGetValue(string key, out string value)
    {
        lock (Gate) { var found = Load().TryGetValue(key, out var read); value = read ?? ""; return found; }
    }

    public static void SetValue(string key, string value)
    {
        lock (Gate)
        {
            var values = Load();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
