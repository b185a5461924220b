/*
 * Lays out receipt lines on a 576-dot-wide white bitmap using installed fonts, then thresholds the
 * pixels into one-bit rows and wraps them in raster print commands. Render gives the canvas a
 * generous height, draws an optional centered logo, and then hands each line to a drawing routine
 * picked by its kind, which returns the next y. The font and the row height come from the line's
 * kind and size. Text is measured and drawn with the same typographic string format, so wrapping
 * decisions match what is painted. Only the rows actually drawn are converted, in bands of at most
 * MaxBandHeight rows.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.Versioning;

namespace PosAgent.Core.Utils;

/// <summary>영수증 줄 목록을 폰트로 비트맵에 그려 래스터 인쇄 명령으로 바꾼다.</summary>
/// <remarks>
/// 프린터의 문자 코드 표에 없는 글리프도 인쇄할 수 있도록 단말에 설치된 폰트로 직접 그린다.
/// 단말의 폰트를 쓰므로 Windows 한정이다.
/// </remarks>
[SupportedOSPlatform("windows")]
public static class ReceiptImageRenderer
{
    /// <summary>인쇄 폭(도트).</summary>
    public const int PageWidth = 576;

    /// <summary>래스터 명령 하나가 담는 최대 높이(도트).</summary>
    public const int MaxBandHeight = 512;

    /// <summary>
    /// IsFontAvailable checks both families; the second family supplies the bold body font and the
    /// large font.
    /// </summary>
    private const string BodyFontFamily = "Yu Gothic Medium";
    private const string TitleFontFamily = "Yu Gothic";
    private const float BodyFontPx = 28f;
    private const float MediumFontPx = 32f;   // Size=Medium
    private const float TitleFontPx = 44f;    // Title·Large
    /// <summary>
    /// These are vertical advances per drawn row: 32 for rules and blank lines, 38 for normal text,
    /// 44 for Medium, and 64 for Title and Large, each at least the matching font's pixel size.
    /// </summary>
    private const int LineHeight = 32;
    private const int BodyLineHeight = 38;
    private const int MediumLineHeight = 44;
    private const int TitleLineHeight = 64;
    private const int HeavyRuleThickness = 4;

    /// <summary>
    /// Item columns when a value is present: the quantity ends at dot 380, the value ends at the
    /// page edge, and the name wraps inside 0–320 (16–320 for options).
    /// </summary>
    private const int QtyRight = 380;
    private const int NameMaxRight = 320;
    private const int OptionIndent = 16;
    private const string OptionMark = ">";
    private const int LogoBottomMargin = 16;
    private const int TopMargin = 4;

    // 이진화 휘도 문턱값과, 획을 굵게 보이도록 1도트 오른쪽에 반투명하게 덧칠하는 보정 값.
    private const int LuminanceThreshold = 160;
    private const int StrokeOffset = 1;
    private const int StrokeOverlayAlpha = 128;

    /// <summary>줄 종류·크기별 폰트 묶음.</summary>
    private sealed class ReceiptFonts : IDisposable
    {
        /// <summary>
        /// Sizes are in pixels, so a font size equals dots on the printed page.
        /// </summary>
        private readonly Font _body = new(BodyFontFamily, BodyFontPx, FontStyle.Regular, GraphicsUnit.Pixel);
        private readonly Font _bodyBold = new(TitleFontFamily, BodyFontPx, FontStyle.Bold, GraphicsUnit.Pixel);
        private readonly Font _medium = new(BodyFontFamily, MediumFontPx, FontStyle.Regular, GraphicsUnit.Pixel);
        private readonly Font _large = new(TitleFontFamily, TitleFontPx, FontStyle.Bold, GraphicsUnit.Pixel);

        /// <summary>
        /// Title always gets the large font; for other kinds Medium and Large win over Bold, so
        /// Bold only switches Normal-size lines to the bold font.
        /// </summary>
        public Font For(ReceiptLine line)
        {
            if (line.Kind == ReceiptLineKind.Title) return _large;   // Title은 Size 속성과 무관하게 Large다.
            return line.Size switch
            {
                ReceiptLineSize.Medium => _medium,
                ReceiptLineSize.Large => _large,
                _ => line.Bold ? _bodyBold : _body,
            };
        }

        public void Dispose()
        {
            _body.Dispose();
            _bodyBold.Dispose();
            _medium.Dispose();
            _large.Dispose();
        }
    }

    private static readonly StringFormat Typographic = StringFormat.GenericTypographic;

    /// <summary>
    /// Shared half-transparent black used for the second, offset pass in DrawText.
    /// </summary>
    private static readonly Brush StrokeOverlay = new SolidBrush(Color.FromArgb(StrokeOverlayAlpha, Color.Black));

    /// <summary>본문·제목 폰트가 단말에 설치되어 있는지 확인한다.</summary>
    /// <returns>두 폰트 패밀리가 모두 설치되어 있는지 여부.</returns>
    public static bool IsFontAvailable()
    {
        // Family names must match exactly; any other name counts as missing.
        using var installed = new InstalledFontCollection();
        return installed.Families.Any(f => f.Name == BodyFontFamily)
               && installed.Families.Any(f => f.Name == TitleFontFamily);
    }

    /// <summary>줄 목록을 그려 래스터 명령(GS v 0)으로 바꾼다. 높이가 크면 여러 명령으로 나눈다.</summary>
    public static byte[] Render(IReadOnlyList<ReceiptLine> lines, string? logoPath)
    {
        using var fonts = new ReceiptFonts();
        using var logo = LoadLogo(logoPath);
        // The height is an upper bound that budgets four rows at the tallest row height (256 dots)
        // for every line. Example: 10 lines and no logo give 4 + 0 + 16 + 2560 = 2580 dots.
        var height = TopMargin + (logo?.Height ?? 0) + LogoBottomMargin + lines.Count * TitleLineHeight * 4;
        using var canvas = new Bitmap(PageWidth, height, PixelFormat.Format32bppArgb);
        int usedHeight;
        using (var g = Graphics.FromImage(canvas))
        {
            g.Clear(Color.White);
            // Antialiasing leaves gray glyph edges; PackDots later decides by luminance which of
            // them print.
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            var y = TopMargin;
            if (logo is not null)
            {
                // Integer division centers the logo; for example, a 400-dot logo starts at x = 88.
                g.DrawImage(logo, (PageWidth - logo.Width) / 2, y, logo.Width, logo.Height);
                y += logo.Height + LogoBottomMargin;
            }
            foreach (var line in lines)
                y = DrawLine(g, line, fonts.For(line), LineHeightFor(line), y);
            // Wrapping can push y past the canvas if lines average more than four rows. Clamping
            // keeps the pixel read inside the bitmap, and anything drawn below the bottom is lost.
            usedHeight = Math.Min(y, height);
        }
        // Only rows up to usedHeight are converted, so the unused white tail is not printed.
        return ToRasterCommands(canvas, usedHeight);
    }

    private static Image? LoadLogo(string? logoPath)
    {
        // An empty path, or a path to no file, just prints without a logo.
        if (string.IsNullOrEmpty(logoPath) || !File.Exists(logoPath)) return null;
        using var source = Image.FromFile(logoPath);
        // Wide logos are scaled down to the page width with their aspect ratio kept; narrower ones
        // keep their size. Example: 800×200 becomes 576×144 (200 × 576 / 800).
        var fittedWidth = Math.Min(source.Width, PageWidth);
        var fittedHeight = source.Height * fittedWidth / source.Width;
        // A new bitmap is returned so the file-backed source image can be disposed at once.
        return new Bitmap(source, fittedWidth, fittedHeight);
    }

    private static int DrawLine(Graphics g, ReceiptLine line, Font font, int lineHeight, int y)
    {
        switch (line.Kind)
        {
            case ReceiptLineKind.Text:
                return DrawWrapped(g, line.Text!, font, 0, PageWidth, y, lineHeight);
            case ReceiptLineKind.Center:
            case ReceiptLineKind.Title:
                return DrawCenteredWrapped(g, line.Text!, font, y, lineHeight);
            case ReceiptLineKind.Right:
                // Right-aligned text is drawn as a single row and is not wrapped.
                DrawRight(g, line.Text!, font, PageWidth, y);
                return y + lineHeight;
            case ReceiptLineKind.LabelValue:
                return DrawLabelValue(g, line, font, y, lineHeight);
            case ReceiptLineKind.Item:
                return DrawItem(g, line, font, indent: 0, y, lineHeight);
            case ReceiptLineKind.Option:
                return DrawItem(g, line, font, OptionIndent, y, lineHeight);
            case ReceiptLineKind.SingleRule:
            case ReceiptLineKind.DoubleRule:
            case ReceiptLineKind.HeavyRule:
                DrawRule(g, line.Kind, y, lineHeight);
                return y + lineHeight;
            // Blank lines land here and only advance by their row height.
            default:
                return y + lineHeight;
        }
    }

    /// <summary>종류에 맞는 줄 높이 — 큰 글씨일수록 줄 간격도 넓힌다.</summary>
    private static int LineHeightFor(ReceiptLine line)
    {
        // Title is checked before Size, as in ReceiptFonts.For, so a Title always advances 64 dots
        // per row.
        if (line.Kind == ReceiptLineKind.Title) return TitleLineHeight;
        return line.Size switch
        {
            ReceiptLineSize.Medium => MediumLineHeight,
            ReceiptLineSize.Large => TitleLineHeight,
            _ => HasText(line.Kind) ? BodyLineHeight : LineHeight,   // 구분선·빈 줄은 본문 줄 높이를 쓰지 않는다.
        };
    }

    /// <summary>
    /// Title is left out because LineHeightFor handles it before this check.
    /// </summary>
    private static bool HasText(ReceiptLineKind kind) => kind is ReceiptLineKind.Text or ReceiptLineKind.Center
                                                                or ReceiptLineKind.Right or ReceiptLineKind.LabelValue
                                                                or ReceiptLineKind.Item or ReceiptLineKind.Option;

    /// <summary>품목·옵션 줄을 그린다. 옵션은 들여쓰고 앞에 표시를 붙인다.</summary>
    private static int DrawItem(Graphics g, ReceiptLine line, Font font, int indent, int y, int lineHeight)
    {
        // Only options are drawn with indent > 0, so only they get the mark prefix.
        var name = indent > 0 ? OptionMark + line.Text : line.Text!;
        if (string.IsNullOrEmpty(line.Value))
        {
            // 값이 없으면 수량만 오른쪽 끝에 두고 이름은 그 앞까지 쓴다.
            DrawRight(g, line.Qty!, font, PageWidth, y);
            // Reserves the quantity width plus a gap of one font size. Example: a 30-dot quantity
            // in the 28 px font leaves the name room up to dot 576 − 58 = 518.
            var nameMaxRight = PageWidth - (int)Math.Ceiling(Measure(g, line.Qty!, font) + font.Size);
            return DrawWrapped(g, name, font, indent, nameMaxRight, y, lineHeight);
        }
        // 수량과 값을 각각 오른쪽 맞춤으로 두고 이름은 고정 폭 안에서 줄바꿈한다.
        DrawRight(g, line.Qty!, font, QtyRight, y);
        DrawRight(g, line.Value!, font, PageWidth, y);
        // Quantity and value sit on the first row only; the return value moves past every row the
        // name needs.
        return DrawWrapped(g, name, font, indent, NameMaxRight, y, lineHeight);
    }

    private static int DrawLabelValue(Graphics g, ReceiptLine line, Font font, int y, int lineHeight)
    {
        var labelWidth = Measure(g, line.Text!, font);
        var valueWidth = Measure(g, line.Value!, font);
        DrawText(g, line.Text!, font, 0, y);
        // If the label, a gap of one font size and the value do not fit in 576 dots, the value
        // drops to the next row and the line uses two rows; the label itself is never wrapped.
        if (labelWidth + font.Size + valueWidth > PageWidth) y += lineHeight;
        DrawRight(g, line.Value!, font, PageWidth, y);
        return y + lineHeight;
    }

    /// <summary>left–right 폭에 맞춰 lineHeight 간격으로 줄바꿈해 그리고 다음 y를 돌려준다.</summary>
    private static int DrawWrapped(Graphics g, string text, Font font, int left, int right, int y, int lineHeight)
    {
        // Each segment takes one row, so even empty text advances one row height.
        foreach (var segment in SplitByPixelWidth(g, text, font, right - left))
        {
            DrawText(g, segment, font, left, y);
            y += lineHeight;
        }
        return y;
    }

    /// <summary>그릴 폭이 maxWidth를 넘지 않도록 글자 단위로 나눈다. 폭을 넘으면 직전 글자에서 자른다.</summary>
    private static List<string> SplitByPixelWidth(Graphics g, string text, Font font, int maxWidth)
    {
        var segments = new List<string>();
        var start = 0;
        for (var end = 1; end <= text.Length; end++)
        {
            // The end - start > 1 test keeps at least one character per segment, so a glyph wider
            // than maxWidth still gets its own row. Example: with 40-dot glyphs and maxWidth 100,
            // "abc" splits into "ab" and "c".
            if (end - start > 1 && Measure(g, text[start..end], font) > maxWidth)
            {
                segments.Add(text[start..(end - 1)]);
                start = end - 1;
            }
        }
        // The remainder is always added, so empty text yields one empty segment.
        segments.Add(text[start..]);
        return segments;
    }

    private static int DrawCenteredWrapped(Graphics g, string text, Font font, int y, int lineHeight)
    {
        foreach (var segment in SplitByPixelWidth(g, text, font, PageWidth))
        {
            var width = Measure(g, segment, font);
            // Each wrapped segment is centered on its own width.
            DrawText(g, segment, font, (PageWidth - width) / 2, y);
            y += lineHeight;
        }
        return y;
    }

    /// <summary>오른쪽 끝을 right의 1도트 안쪽에 맞춰 그린다.</summary>
    private static void DrawRight(Graphics g, string text, Font font, int right, int y)
        => DrawText(g, text, font, right - 1 - Measure(g, text, font), y);

    /// <summary>글자를 그리고 오른쪽으로 조금 옮겨 반투명하게 한 번 더 그려 획을 굵게 한다.</summary>
    private static void DrawText(Graphics g, string text, Font font, float x, float y)
    {
        g.DrawString(text, font, Brushes.Black, x, y, Typographic);
        g.DrawString(text, font, StrokeOverlay, x + StrokeOffset, y, Typographic);
    }

    /// <summary>
    /// Width is measured with no layout limit; empty or null text counts as zero.
    /// </summary>
    private static float Measure(Graphics g, string text, Font font) =>
        string.IsNullOrEmpty(text) ? 0 : g.MeasureString(text, font, int.MaxValue, Typographic).Width;

    private static void DrawRule(Graphics g, ReceiptLineKind kind, int y, int lineHeight)
    {
        // Rules are drawn on the midline of their row.
        var mid = y + lineHeight / 2;
        if (kind == ReceiptLineKind.HeavyRule)
        {
            // The heavy rule is a 4-dot filled band centered on the midline.
            g.FillRectangle(Brushes.Black, 0, mid - HeavyRuleThickness / 2, PageWidth, HeavyRuleThickness);
            return;
        }
        using var pen = new Pen(Color.Black, 2);
        if (kind == ReceiptLineKind.DoubleRule)
        {
            g.DrawLine(pen, 0, mid - 3, PageWidth, mid - 3);
            g.DrawLine(pen, 0, mid + 3, PageWidth, mid + 3);
        }
        else
        {
            // GDI+ scales dash lengths by the pen width, so this draws about 8 dots on and 6 off.
            pen.DashPattern = new float[] { 4, 3 };
            g.DrawLine(pen, 0, mid, PageWidth, mid);
        }
    }

    private static byte[] ToRasterCommands(Bitmap canvas, int height)
    {
        var pixels = ReadPixels(canvas, height, out var stride);
        var commands = new List<byte>();
        // Example: 1200 rows give bands of 512, 512 and 176 rows.
        for (var start = 0; start < height; start += MaxBandHeight)
        {
            var bandHeight = Math.Min(MaxBandHeight, height - start);
            // Each band header carries the row width in bytes (576 / 8 = 72, as low and high
            // bytes) and then the band height as low and high bytes.
            commands.AddRange(new byte[] { 0x1D, 0x76, 0x30, 0,
                                           (byte)(PageWidth / 8 % 256), (byte)(PageWidth / 8 / 256),
                                           (byte)(bandHeight % 256), (byte)(bandHeight / 256) });
            // Rows follow top to bottom, each as 72 packed bytes.
            for (var y = start; y < start + bandHeight; y++)
                for (var xByte = 0; xByte < PageWidth / 8; xByte++)
                    commands.Add(PackDots(pixels, y * stride, xByte));
        }
        return commands.ToArray();
    }

    /// <summary>가로 8픽셀을 휘도로 이진화해 1바이트로 묶는다. 왼쪽 픽셀이 최상위 비트다.</summary>
    private static byte PackDots(byte[] pixels, int rowOffset, int xByte)
    {
        var dots = 0;
        for (var bit = 0; bit < 8; bit++)
        {
            // 32bpp ARGB is stored in memory as B, G, R, A, so +2 is red, +1 green and +0 blue;
            // alpha is ignored.
            var offset = rowOffset + ((xByte * 8 + bit) * 4);
            // Luminance runs from 0 to 255. Anything darker than 160 prints, including half-gray
            // antialiased edges and the 50% overlay (about 128 over white).
            var luminance = 0.299 * pixels[offset + 2] + 0.587 * pixels[offset + 1] + 0.114 * pixels[offset];
            if (luminance < LuminanceThreshold) dots |= 0x80 >> bit;
        }
        return (byte)dots;
    }

    private static byte[] ReadPixels(Bitmap canvas, int height, out int stride)
    {
        // Only the drawn rows are locked and copied.
        var rect = new Rectangle(0, 0, PageWidth, height);
        var data = canvas.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            // Stride is the byte length of one bitmap row; at 576 dots and 4 bytes per pixel it is
            // 2304, and PackDots uses it to find each row.
            stride = data.Stride;
            var pixels = new byte[stride * height];
            // Copying into a managed array lets the bits be unlocked before packing starts.
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            return pixels;
        }
        finally { canvas.UnlockBits(data); }
    }
}
