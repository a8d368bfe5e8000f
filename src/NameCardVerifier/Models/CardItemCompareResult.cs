namespace NameCardVerifier.Models;

/// <summary>
/// One compared item of a set, such as MOBILE or 부서.
/// </summary>
public class CardItemCompareResult
{
    public string ItemName { get; set; } = string.Empty;
    public CompareStatus Status { get; set; }

    public string FrontValue { get; set; } = string.Empty;
    public string BackValue { get; set; } = string.Empty;

    /// <summary>The values as the log shows them.</summary>
    public string FormattedFrontValue { get; set; } = string.Empty;
    public string FormattedBackValue { get; set; } = string.Empty;

    public string DiffDescription { get; set; } = string.Empty;
}
