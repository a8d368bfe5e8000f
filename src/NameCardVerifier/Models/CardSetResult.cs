using System.Collections.Generic;

namespace NameCardVerifier.Models;

/// <summary>
/// One front page and the back page that follows it. A last front page without a back has
/// HasMissingBackPage set, an empty BackCard and no items.
/// </summary>
public class CardSetResult
{
    public int SetNumber { get; set; }
    public int FrontPageNumber { get; set; }
    public int BackPageNumber { get; set; }

    public CardResult FrontCard { get; set; } = new();
    public CardResult BackCard { get; set; } = new();

    public List<CardItemCompareResult> Items { get; set; } = new();

    public bool IsPassed { get; set; }
    public bool HasMissingBackPage { get; set; }

    /// <summary>A page of the set has an empty or too thin text layer.</summary>
    public bool HasOutlineSuspect { get; set; }
}
