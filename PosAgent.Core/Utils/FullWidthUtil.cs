using System.Text;

namespace PosAgent.Core.Utils;

public static class FullWidthUtil
{
    /// <summary>U+FF61~FF9F: 일본어 반각 KATAKANA와 반각 기호.</summary>
    private const char HalfWidthKanaFirst = '\uFF61';
    private const char HalfWidthKanaLast  = '\uFF9F';

    /// <summary>
    /// 문자열 안의 반각 KATAKANA·기호를 전각 문자로 변환한다.
    /// NormalizationForm.FormKC 를 문자열 전체에 적용하면 다른 문자까지 바뀔 수 있으므로
    /// 해당 구간만 골라 Normalize 를 호출한다 — 한글·ASCII에는 손대지 않는다.
    /// </summary>
    public static string ToFullWidthKana(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;

        var sb = new StringBuilder(text.Length);
        int i = 0;
        // Single-pass scan; only runs inside U+FF61..FF9F are normalised, so other characters keep
        // their exact code points.
        while (i < text.Length)
        {
            // 일반 문자는 그대로 누적.
            if (!IsHalfWidthKana(text[i]))
            {
                sb.Append(text[i]);
                i++;
                continue;
            }

            // 연속된 반각 KATAKANA·기호 구간을 잘라 한 번에 FormKC 변환.
            int start = i;
            while (i < text.Length && IsHalfWidthKana(text[i])) i++;
            string half = text.Substring(start, i - start);
            // FormKC also composes a voiced-sound mark with the preceding kana, so the output can
            // be shorter than the run.
            sb.Append(half.Normalize(NormalizationForm.FormKC));
        }
        return sb.ToString();
    }

    private static bool IsHalfWidthKana(char c) => c >= HalfWidthKanaFirst && c <= HalfWidthKanaLast;
}
