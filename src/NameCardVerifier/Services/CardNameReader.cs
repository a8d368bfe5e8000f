using System.Text.RegularExpressions;

namespace NameCardVerifier.Services;

/// <summary>
/// Finds the card holder's name for the log: the Korean name on the front, the English name on
/// the back. A name is a short line of its own, or a piece of a line beside a title, that is not a
/// label, number, address, department or title.
/// </summary>
public static class CardNameReader
{
    /// <summary>The importer's titles, the executives and the front's labels.</summary>
    private static readonly HashSet<string> KoreanTitles =
    [
        .. OrgTermImporter.KoreanTitles,
        "회장", "부회장", "대표", "대표이사", "사장", "부사장", "전무", "상무", "이사", "연구원",
        "휴대폰", "전화", "팩스", "이메일", "주소"
    ];

    /// <summary>Words that make an English line a title, department, company or label.</summary>
    private static readonly HashSet<string> EnglishStopWords = new(
    [
        "manager", "director", "president", "chairman", "officer", "executive", "chief", "general", "senior",
        "assistant", "vice", "leader", "staff", "associate", "head", "division", "team", "office", "department",
        "departments", "management", "planning", "services", "support", "center", "headquarters", "institute",
        "agency", "group", "company", "corp", "corporation", "inc", "ltd", "co", "korea", "mobile", "tel", "fax",
        "email", "e-mail", "www", "road", "street"
    ], StringComparer.OrdinalIgnoreCase);

    private static readonly Regex KoreanWord = new(@"^[가-힣]{2,4}$");
    private static readonly Regex EnglishName = new(@"^[A-Z][A-Za-z'-]*(?: [A-Z][A-Za-z'-]*){1,3}$");

    /// <summary>"홍길동 (Gildong Hong)", one of the two when only one is found, "" when neither is.</summary>
    public static string Format(string? front, string? back)
    {
        // A name printed beside a title ("홍길동 과장") is taken before a bare one, which may be a
        // company name at the top of the card.
        var pieces = Pieces(front).ToList();
        var korean = pieces.Where(piece => piece.Split(' ').Any(KoreanTitles.Contains)).Select(KoreanNameIn)
                         .FirstOrDefault(name => name != null)
                     ?? pieces.Select(KoreanNameIn).FirstOrDefault(name => name != null);
        var english = Pieces(back).FirstOrDefault(IsEnglishName);
        if (korean != null && english != null) return $"{korean} ({english})";
        return korean ?? english ?? string.Empty;
    }

    /// <summary>Lines, split again at "|", "," and "/", with spaces folded.</summary>
    private static IEnumerable<string> Pieces(string? text)
        => (text ?? string.Empty).Split('\n', '|', ',', '/')
            .Select(piece => Regex.Replace(piece, @"\s+", " ").Trim())
            .Where(piece => piece.Length > 0);

    /// <summary>
    /// Title words are set aside; what is left must be one Hangul word of two to four syllables,
    /// or a name spaced out one syllable at a time ("홍 길 동").
    /// </summary>
    private static string? KoreanNameIn(string piece)
    {
        var words = piece.Split(' ').Where(word => !KoreanTitles.Contains(word)).ToList();
        var name = words.Count > 1 && words.All(word => word.Length == 1) ? string.Concat(words)
            : words.Count == 1 ? words[0]
            : null;
        return name != null && KoreanWord.IsMatch(name) && !KoreanTitles.Contains(name) && !OrgTermImporter.KoreanDeptRegex.IsMatch(name)
            ? name
            : null;
    }

    private static bool IsEnglishName(string piece)
        => piece.Length <= 40 && EnglishName.IsMatch(piece) && !piece.Split(' ').Any(EnglishStopWords.Contains);
}
