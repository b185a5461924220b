using System;
using System.Collections.Generic;

namespace PosAgent.Core.Utils;

/// <summary>
/// 동일 키의 예외가 폭주할 때 로그가 폭증하는 것을 막기 위한 throttle. 윈도우 안에 재발한
/// 동일 키는 억제.
/// </summary>
public class ExceptionLogThrottle
{
    private readonly TimeSpan _window;
    /// <summary>
    /// Keys are never removed, so the map grows with each distinct key seen.
    /// </summary>
    private readonly Dictionary<string, DateTime> _lastLoggedAtByKey = new();
    private readonly object _lock = new();

    public ExceptionLogThrottle(TimeSpan window)
    {
        _window = window;
    }

    /// <summary>키가 아직 없거나 윈도우가 지났으면 last-logged 타임스탬프를 기록하고 true.</summary>
    public bool ShouldLog(string key, DateTime now)
    {
        lock (_lock)
        {
            // The window is inclusive at its end: with 5 seconds, a repeat at exactly +5s is
            // logged.
            if (!_lastLoggedAtByKey.TryGetValue(key, out var last) || now - last >= _window)
            {
                _lastLoggedAtByKey[key] = now;
                return true;
            }
            return false;
        }
    }
}

public static class ExceptionReporter
{
    private static readonly ExceptionLogThrottle Throttle = new(TimeSpan.FromSeconds(5));

    /// <summary>source + exception type 쌍당 5초 윈도우. 억제되면 noop.</summary>
    public static void Report(string source, Exception ex)
    {
        // A null exception still forms a key, "source:", and is logged as "(null exception)".
        var key = source + ":" + ex?.GetType().FullName;
        // Local time is used; a clock change backwards can suppress logs beyond the 5-second
        // window.
        if (Throttle.ShouldLog(key, DateTime.Now))
        {
            Logger.WriteLog($"[{source}] 미처리 예외: {Format(ex)}");
        }
    }

    public static string Format(Exception? ex) => ex?.ToString() ?? "(null exception)";
}
