using System;

namespace PosAgent.Core.Utils;

/// <summary>
/// 펌웨어 버전 비교 유틸.
///
/// 정책 : 문자열 직접 비교는 위험 (예 : "3.10" vs "3.2" 를 문자열로 비교하면 "3.10"이 작게 나옴).
/// System.Version.TryParse 로 항상 숫자 단위로 비교한다. 숫자 + dot 형식만 지원.
///
/// 파싱 실패 시 예외 대신 IsNewer 는 false 를 돌려준다.
/// </summary>
public static class FirmwareVersionComparer
{
    /// <summary>
    /// candidate 가 current 보다 새 버전이면 true. 파싱 불가는 false.
    /// </summary>
    public static bool IsNewer(string? candidate, string? current)
    {
        // Either side failing to parse yields false, so IsSameOrOlder treats unparsable versions
        // as not newer.
        if (!TryParse(candidate, out var c) || !TryParse(current, out var cur)) return false;
        return c > cur;
    }

    /// <summary>
    /// candidate 가 current 보다 새 버전이 아니면 true. 파싱 불가도 true.
    /// </summary>
    public static bool IsSameOrOlder(string? candidate, string? current)
    {
        return !IsNewer(candidate, current);
    }

    private static bool TryParse(string? v, out Version version)
    {
        // Version needs 2 to 4 numeric parts; "3" alone or "3.1-beta" fails to parse.
        if (!string.IsNullOrWhiteSpace(v) && Version.TryParse(v.Trim(), out var parsed))
        {
            version = parsed;
            return true;
        }
        version = new Version(0, 0);
        return false;
    }
}
