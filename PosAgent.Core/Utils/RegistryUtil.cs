/*
 * Reads and writes string settings under one fixed per-user registry key, and adds or removes the
 * current executable in the per-user Run key. On Windows, errors are logged and swallowed instead
 * of thrown, so a caller learns of failure only from TryGetValue returning false. On other
 * platforms the value calls go to a separate implementation, and SetStartup does nothing.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace PosAgent.Core.Utils;

/// <summary>
/// 윈도우 레지스트리(HKCU\SOFTWARE\Norvovex\PosAgent) 읽고 쓰기·윈도우 로그인 시 자동 실행(Run) 등록.
/// </summary>
public static class RegistryUtil
{
    private const string RegistryPath = @"SOFTWARE\Norvovex\PosAgent";

    public static bool TryGetValue(string key, out string value)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            try
            {
                // OpenSubKey returns null when the key does not exist yet, so a first run falls
                // through to false with an empty value.
                using var posAgentKey = Registry.CurrentUser.OpenSubKey(RegistryPath);
                var readValue = posAgentKey?.GetValue(key);
                if(readValue is not null)
                {
                    // Non-string registry values come back as their ToString text.
                    value = readValue.ToString() ?? "";
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Error on Registry : " + ex.Message, "TryGetValue");
            }
        }
        else return RegistryStandIn.TryGetValue(key, out value);
        // Reached for a missing key or value and after a logged exception, so the out value is set
        // on every path.
        value = "";
        return false;
    }

    /// <summary>레지스트리에 값을 쓴다.</summary>
    public static void SetValue(string key, string value)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            try
            {
                // CreateSubKey opens the key or creates it if absent, so writing works on first
                // run.
                using var posAgentKey = Registry.CurrentUser.CreateSubKey(RegistryPath)!;
                posAgentKey.SetValue(key, value);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Error on Registry : " + ex.Message, "SetValue");
            }
        }
        else RegistryStandIn.SetValue(key, value);
    }

    /// <summary>윈도우 로그인 시 자동 실행(HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Run)을 현재 실행 파일 경로로 등록하거나 해제한다.</summary>
    public static void SetStartup(bool enable)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return;
        try
        {
            var exePath = Process.GetCurrentProcess().MainModule?.FileName ?? "";
            var appName = Path.GetFileNameWithoutExtension(exePath);
            if (string.IsNullOrEmpty(exePath)) return;
            using var runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (enable)
                runKey?.SetValue(appName, $"\"{exePath}\"");
            else
                runKey?.DeleteValue(appName, false);
        }
        catch (Exception ex) { Logger.WriteLog("[RegistryUtil.SetStartup] " + ex.Message, "SetStartup"); }
    }
}
