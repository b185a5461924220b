namespace PosAgent.Core.Utils;

/// <summary>영수증 한 줄의 종류.</summary>
public enum ReceiptLineKind
{
    /// <summary>왼쪽 맞춤 줄(폭을 넘으면 줄바꿈).</summary>
    Text,
    /// <summary>가운데 맞춤 줄.</summary>
    Center,
    /// <summary>오른쪽 맞춤 줄.</summary>
    Right,
    /// <summary>'라벨 … 값' 줄. 값은 오른쪽 맞춤.</summary>
    LabelValue,
    /// <summary>품목 줄(이름·수량·값).</summary>
    Item,
    /// <summary>옵션 줄(들여쓴 품목 줄).</summary>
    Option,
    /// <summary>점선 구분선.</summary>
    SingleRule,
    /// <summary>이중 구분선.</summary>
    DoubleRule,
    /// <summary>굵은 구분선.</summary>
    HeavyRule,
    /// <summary>빈 줄.</summary>
    Blank,
    /// <summary>제목 줄(가운데 맞춤, 큰 글씨).</summary>
    Title
}

/// <summary>글자 크기 — 기본(<see cref="ReceiptLineSize.Normal"/>)·Medium·Large.</summary>
public enum ReceiptLineSize { Normal, Medium, Large }

/// <summary>영수증 한 줄. 텍스트는 전각 가나로 바꿔 둔다.</summary>
public sealed class ReceiptLine
{
    public ReceiptLineKind Kind { get; }
    public string? Text { get; }
    public string? Qty { get; }
    public string? Value { get; }
    /// <summary>굵게 그릴지 여부.</summary>
    public bool Bold { get; }
    /// <summary>글자 크기 — 기본(<see cref="ReceiptLineSize.Normal"/>)·Medium·Large.</summary>
    public ReceiptLineSize Size { get; }

    private ReceiptLine(ReceiptLineKind kind, string? text = null, string? qty = null, string? value = null,
                        bool bold = false, ReceiptLineSize size = ReceiptLineSize.Normal)
    {
        Kind = kind;
        Bold = bold;
        Size = size;
        Text = FullWidthUtil.ToFullWidthKana(text);
        Qty = FullWidthUtil.ToFullWidthKana(qty);
        Value = FullWidthUtil.ToFullWidthKana(value);
    }

    /// <summary>왼쪽 맞춤 줄. 크기는 Medium·Large로 키울 수 있다.</summary>
    public static ReceiptLine Line(string text, ReceiptLineSize size = ReceiptLineSize.Normal)
        => new(ReceiptLineKind.Text, text: text, size: size);

    /// <summary>가운데 맞춤 줄. 크기는 Medium·Large로 키울 수 있다.</summary>
    public static ReceiptLine Center(string text, ReceiptLineSize size = ReceiptLineSize.Normal)
        => new(ReceiptLineKind.Center, text: text, size: size);

    /// <summary>오른쪽 맞춤 줄.</summary>
    public static ReceiptLine Right(string text)
        => new(ReceiptLineKind.Right, text: text);

    /// <summary>'라벨 … 값' 줄. <paramref name="bold"/>이면 굵게 그린다.</summary>
    public static ReceiptLine LabelValue(string label, string value, bool bold = false)
        => new(ReceiptLineKind.LabelValue, text: label, value: value, bold: bold);

    /// <summary>품목 — 이름·수량·값 줄.</summary>
    public static ReceiptLine Item(string name, string qty, string price, ReceiptLineSize size = ReceiptLineSize.Normal)
        => new(ReceiptLineKind.Item, text: name, qty: qty, value: price, size: size);

    /// <summary>옵션 — 들여쓴 품목 줄.</summary>
    public static ReceiptLine Option(string name, string qty, string price, ReceiptLineSize size = ReceiptLineSize.Normal)
        => new(ReceiptLineKind.Option, text: name, qty: qty, value: price, size: size);

    /// <summary>제목 — 가운데 맞춤에 크게 그리고 줄 간격을 넓힌다.</summary>
    public static ReceiptLine Title(string text)
        => new(ReceiptLineKind.Title, text: text);

    public static readonly ReceiptLine SingleRule = new(ReceiptLineKind.SingleRule);
    public static readonly ReceiptLine DoubleRule = new(ReceiptLineKind.DoubleRule);
    public static readonly ReceiptLine HeavyRule = new(ReceiptLineKind.HeavyRule);
    public static readonly ReceiptLine Blank = new(ReceiptLineKind.Blank);
}
