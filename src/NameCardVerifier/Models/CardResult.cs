namespace NameCardVerifier.Models;

/// <summary>
/// What was read from one side of a card.
/// </summary>
public class CardResult
{
    /// <summary>The page's text, one line per printed row from the top.</summary>
    public string? RawText { get; set; }

    /// <summary>"글자 인식" for a page with a text layer, "아웃라인" for an outlined page.</summary>
    public string? DataKindLabel { get; set; }

    public bool IsOcrExtracted { get; set; }
    public string ExtractionMethod { get; set; } = string.Empty;
}
