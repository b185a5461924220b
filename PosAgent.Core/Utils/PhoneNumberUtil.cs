/*
 * Checks whether trimmed text is a Korean mobile number written as bare digits.
 */
using System.Text.RegularExpressions;

namespace PosAgent.Core.Utils;

public static class PhoneNumberUtil
{
    // 한국 휴대전화 번호: 010 + 8자리, 011/016/017/018/019 + 7~8자리.
    private static readonly Regex KoreanMobileRegex = new(
        @"^01(?:0\d{8}|[16789]\d{7,8})$",
        RegexOptions.Compiled);

    public static bool IsKoreanMobile(string? phoneNo)
    {
        if (string.IsNullOrWhiteSpace(phoneNo)) return false;
        // e.g. "01012345678" matches, while "010-1234-5678" does not.
        return KoreanMobileRegex.IsMatch(phoneNo.Trim());
    }
}
