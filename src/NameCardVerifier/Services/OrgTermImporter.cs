/*
 * Extracts Korean and English department and job-title pairs from a PDF of name cards. PdfPig
 * supplies each page's words, and ReadPage groups them into rows and then into horizontal
 * segments. Each exact Korean title then looks for a Korean department in its own slash-separated
 * text or on nearby lines above it. It also looks for the nearest English title and the department
 * text above that title. Results from all pages are merged by Dedupe, which keeps the most
 * complete entry for each Korean department and title.
 */
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;

namespace NameCardVerifier.Services;

public static class OrgTermImporter
{
    internal static readonly string[] KoreanTitles =
    [
        "부원장", "본부장", "전문위원", "연구위원", "위원장", "센터장", "사무국장", "국장", "실장", "팀장",
        "처장", "부장", "차장", "과장", "대리", "주임", "사원", "선임", "수석", "책임", "원장"
    ];

    /// <summary>
    /// MatchEnglishTitle returns the first entry found, so longer phrases come before the shorter
    /// ones they contain. For example, "Senior Manager" is listed before "Manager" and wins on
    /// "Senior Manager".
    /// </summary>
    private static readonly string[] EnglishTitles =
    [
        "Vice & President", "Vice President", "Director General", "Assistant Manager", "General Manager",
        "Senior Manager", "Division Manager", "Manager", "Director", "President"
    ];

    /// <summary>
    /// A unit name, or an institute ending in 원 of four syllables or more, so that a person's name
    /// such as 김지원 is not taken for an institute.
    /// </summary>
    internal static readonly Regex KoreanDeptRegex = new(@"^(?:[A-Za-z]{1,8})?(?:[가-힣]{1,20}(?:처|팀|실|본부|센터|국|단)|[가-힣]{3,20}원)$", RegexOptions.Compiled);
    /// <summary>
    /// Used both to admit a candidate line in FindEnglishDepartment and to accept the final joined
    /// department.
    /// </summary>
    private static readonly Regex EnglishDeptHint = new(@"\b(division|team|office|departments?|management|planning|information|services|support|strategic|safety|health|legal|compliance|traceability|supply|demand|institution|transformation|innovation|livestock)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static List<OrgTerm> Import(string pdfPath)
    {
        var result = new List<OrgTerm>();
        using var document = PdfDocument.Open(pdfPath);
        foreach (var page in document.GetPages())
        {
            // Y is the bottom of the word box. In PDF coordinates Y grows upward, so sorting by
            // descending Y reads a page from top to bottom.
            var tokens = page.GetWords()
                .Select(word => new Token(word.Text, word.BoundingBox.Left, word.BoundingBox.Right, word.BoundingBox.Bottom))
                .Where(token => !string.IsNullOrWhiteSpace(token.Text))
                .ToList();
            result.AddRange(ReadPage(tokens));
        }
        // Pages are read independently, and duplicates across pages are merged only here.
        return Dedupe(result);
    }

    private static List<OrgTerm> Dedupe(List<OrgTerm> terms)
    {
        // The key holds the trimmed Korean department and title joined by a newline. Entries with
        // a blank Korean title are dropped.
        var lookup = new Dictionary<string, OrgTerm>(StringComparer.Ordinal);
        foreach (var term in terms)
        {
            if (string.IsNullOrWhiteSpace(term.KoreanTitle)) continue;
            string key = term.KoreanDepartment.Trim() + "\n" + term.KoreanTitle.Trim();
            // A later entry replaces an earlier one only with a strictly higher score, so the
            // first one seen wins ties.
            if (!lookup.TryGetValue(key, out var existing) || Score(term) > Score(existing))
                lookup[key] = term.Clone();
        }
        return lookup.Values.ToList();
    }

    /// <summary>
    /// The key already fixes the Korean department, so its one point never separates two entries
    /// for the same key. Only the English fields decide, for example 4 for both English fields
    /// against 2 for one.
    /// </summary>
    private static int Score(OrgTerm term)
    {
        int score = 0;
        if (!string.IsNullOrWhiteSpace(term.EnglishTitle)) score += 2;
        if (!string.IsNullOrWhiteSpace(term.EnglishDepartment)) score += 2;
        if (!string.IsNullOrWhiteSpace(term.KoreanDepartment)) score++;
        return score;
    }

    private static List<OrgTerm> ReadPage(List<Token> tokens)
    {
        var groups = new List<List<Token>>();
        foreach (var token in tokens.OrderByDescending(token => token.Y))
        {
            // A token joins the first row whose first, topmost token lies within 2.4 units
            // vertically.
            var existing = groups.FirstOrDefault(existing => Math.Abs(existing[0].Y - token.Y) < 2.4);
            if (existing is null)
            {
                existing = [];
                groups.Add(existing);
            }
            existing.Add(token);
        }

        var lines = new List<Line>();
        foreach (var group in groups)
        {
            var current = new List<Token>();
            foreach (var item in group.OrderBy(token => token.X))
            {
                // A horizontal gap over 16 units starts a new segment. For example, a token ending
                // at X 40 followed by one at X 60 (gap 20) splits side-by-side card columns into
                // separate lines.
                if (current.Count > 0 && item.X - current[^1].Right > 16)
                {
                    lines.Add(new Line(current.Average(item => item.Y), current.ToList()));
                    current.Clear();
                }
                current.Add(item);
            }
            if (current.Count > 0) lines.Add(new Line(current.Average(item => item.Y), current.ToList()));
        }

        lines = lines.OrderByDescending(line => line.Y).ToList();
        var result = new List<OrgTerm>();

        foreach (var line in lines)
        {
            foreach (var token in line.Tokens)
            {
                var pieces = token.Text.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                for (int i = 0; i < pieces.Length; i++)
                {
                    // Titles match whole slash pieces exactly, so "경영지원팀/팀장" yields title 팀장. Its
                    // preceding piece 경영지원팀 passes KoreanDeptRegex and is used directly.
                    string title = KoreanTitles.FirstOrDefault(name => pieces[i] == name) ?? string.Empty;
                    if (title.Length == 0) continue;
                    string koreanDepartment = i > 0 && KoreanDeptRegex.IsMatch(pieces[i - 1])
                        ? pieces[i - 1]
                        : FindKoreanDepartment(lines, line, token.X, title);

                    // The search includes the title's own line and any line within 20 units. The
                    // nearest line is preferred, then the longer matched title.
                    var nearEnglish = lines
                        .Where(other => Math.Abs(other.Y - line.Y) <= 20)
                        .Select(other => (line: other, text: MatchEnglishTitle(Join(other.Tokens))))
                        .Where(other => other.text.Length > 0)
                        .OrderBy(other => Math.Abs(other.line.Y - line.Y))
                        .ThenByDescending(other => other.text.Length)
                        .FirstOrDefault();
                    // With no match, FirstOrDefault yields a default tuple whose text and line are
                    // both null. Both English fields then stay empty.
                    string englishTitle = nearEnglish.text ?? string.Empty;
                    string englishDepartment = nearEnglish.line is null
                        ? string.Empty
                        : FindEnglishDepartment(lines, nearEnglish.line, englishTitle);

                    result.Add(new OrgTerm
                    {
                        KoreanDepartment = koreanDepartment,
                        KoreanTitle = title,
                        EnglishDepartment = englishDepartment,
                        EnglishTitle = englishTitle
                    });
                }
            }
        }
        return result;
    }

    private static string FindKoreanDepartment(List<Line> lines, Line titleLine, double titleX, string title)
    {
        List<string> candidates = new();
        // The window runs from 1 unit below to 18 units above the title line. On the title's own
        // row, only tokens no further right than the title (plus 4) count.
        foreach (var line in lines.Where(line => line.Y >= titleLine.Y - 1 && line.Y <= titleLine.Y + 18))
        {
            bool sameLine = Math.Abs(line.Y - titleLine.Y) < 2.4;
            foreach (var token in line.Tokens.Where(token => !sameLine || token.X <= titleX + 4))
            {
                foreach (var piece in token.Text.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    // The check against the title matters for 전문위원 and 연구위원, which themselves
                    // match the four-syllable 원 branch of the regex.
                    if (KoreanDeptRegex.IsMatch(piece) && piece != title)
                        candidates.Add(piece);
                }
            }
        }
        if (candidates.Count == 0) return string.Empty;

        // Lines arrive top to bottom, so the last candidate is the one lowest on the page, nearest
        // the title.
        if (title is "본부장" or "부원장" or "원장")
            return candidates.LastOrDefault(name => name.EndsWith("본부", StringComparison.Ordinal)
                                                    || name.EndsWith("원", StringComparison.Ordinal))
                   ?? candidates[^1];
        // Every candidate already ends in a regex suffix, so this filter only passes over names
        // ending in 본부 or 원.
        return candidates.LastOrDefault(name =>
            name.EndsWith("처") || name.EndsWith("팀") || name.EndsWith("실") || name.EndsWith("센터") ||
            name.EndsWith("국") || name.EndsWith("단")) ?? candidates[^1];
    }

    private static string FindEnglishDepartment(List<Line> lines, Line titleLine, string englishTitle)
    {
        List<string> pieces = new();
        // FindEnglishDepartment is only called when a title was matched, so englishTitle is never
        // empty here.
        string inline = CleanEnglish(DepartmentBeforeTitle(Join(titleLine.Tokens), englishTitle));
        if (inline.Length >= 3) pieces.Add(inline);

        double titleX = titleLine.Tokens.Count == 0 ? 0 : titleLine.Tokens[0].X;
        foreach (var line in lines
                     .Where(line => line.Y > titleLine.Y + 2 && line.Y <= titleLine.Y + 32 && Aligned(line, titleX))
                     .OrderBy(line => line.Y))
        {
            string text = Join(line.Tokens);
            if (IsNoise(text)) continue;
            string clean = CleanEnglish(text);
            if (clean.Length < 3 || !EnglishDeptHint.IsMatch(clean)) continue;
            // A line carrying its own title likely belongs to another person's block, so it is
            // skipped.
            if (MatchEnglishTitle(clean).Length > 0) continue;
            pieces.Insert(0, clean);
        }

        string result = CleanEnglish(string.Join(" ", pieces));
        return IsWeakDepartment(result) || !EnglishDeptHint.IsMatch(result)
            ? string.Empty
            : result;
    }

    /// <summary>
    /// Keeps only lines whose first token starts within 80 units of the title line's first token.
    /// </summary>
    private static bool Aligned(Line line, double titleX)
        => line.Tokens.Count > 0 && Math.Abs(line.Tokens[0].X - titleX) <= 80;

    /// <summary>
    /// Drops lines holding contact details, web addresses, "Korea", or the listed Korean
    /// substrings. Any line containing one of these anywhere is rejected.
    /// </summary>
    private static bool IsNoise(string text)
        => text.Contains('@') || text.Contains("www.", StringComparison.OrdinalIgnoreCase) ||
           text.Contains("세종", StringComparison.Ordinal) || text.Contains("길", StringComparison.Ordinal) ||
           text.Contains("Korea", StringComparison.OrdinalIgnoreCase) ||
           Regex.IsMatch(text, @"\b(tel|fax|mobile|e-?mail)\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// These are whole-string comparisons, so "Planning Division" passes while a bare "Division" is
    /// rejected.
    /// </summary>
    private static bool IsWeakDepartment(string text)
        => text.Equals("division", StringComparison.OrdinalIgnoreCase) ||
           text.Equals("team", StringComparison.OrdinalIgnoreCase) ||
           text.Equals("office", StringComparison.OrdinalIgnoreCase) ||
           text.Equals("department", StringComparison.OrdinalIgnoreCase) ||
           text.Equals("departments", StringComparison.OrdinalIgnoreCase) ||
           text.Equals("management", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// For "Finance Team / Manager", the title piece is at index 1 and "Finance Team" is returned.
    /// If the title is first or not found, the title phrase is removed from the whole line instead.
    /// </summary>
    private static string DepartmentBeforeTitle(string line, string englishTitle)
    {
        var pieces = line.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (pieces.Length >= 2)
        {
            int titleIndex = Array.FindIndex(pieces, piece =>
                MatchEnglishTitle(piece).Length > 0 ||
                CleanEnglish(piece).Equals(CleanEnglish(englishTitle), StringComparison.OrdinalIgnoreCase));
            if (titleIndex > 0)
                return string.Join(" ", pieces.Take(titleIndex));
        }
        return RemovePhrase(line, englishTitle);
    }

    /// <summary>
    /// Slash-separated text is scanned from the last piece backwards. When no piece matches, it
    /// falls through to the whole-text check.
    /// </summary>
    private static string MatchEnglishTitle(string text)
    {
        var pieces = text.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (pieces.Length >= 2)
        {
            for (int i = pieces.Length - 1; i >= 0; i--)
            {
                string piece = MatchEnglishTitle(pieces[i]);
                if (piece.Length > 0) return piece;
            }
        }
        // Padding with spaces makes matches whole words. For example, "Managers" does not contain
        // " manager ".
        string padded = " " + CleanEnglish(text).ToLowerInvariant() + " ";
        return EnglishTitles.FirstOrDefault(title => padded.Contains(" " + CleanEnglish(title).ToLowerInvariant() + " ", StringComparison.Ordinal))
               ?? string.Empty;
    }

    private static string RemovePhrase(string text, string phrase)
        => Regex.Replace(text, Regex.Escape(phrase), " ", RegexOptions.IgnoreCase);

    /// <summary>
    /// Digits, Korean text and punctuation all become spaces, and the contact labels are blanked
    /// first. For example, "R&amp;D/Team" becomes "R &amp; D Team".
    /// </summary>
    private static string CleanEnglish(string text)
    {
        text = text.Replace("ﬁ", "fi").Replace("ﬂ", "fl");
        text = text.Replace("&", " & ");
        text = Regex.Replace(text, @"\b(tel|fax|mobile|e-?mail|www)\b", " ", RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"[^A-Za-z& ]", " ");
        text = Regex.Replace(text, @"\s+", " ").Trim(' ', '/', '-', '&');
        return text;
    }

    private static string Join(IReadOnlyList<Token> tokens)
    {
        if (tokens.Count == 0) return string.Empty;
        var builder = new StringBuilder(tokens[0].Text);
        for (int i = 1; i < tokens.Count; i++)
            builder.Append(' ').Append(tokens[i].Text);
        return builder.ToString();
    }

    /// <summary>
    /// Y is the bottom of the word box, and Right is used for the horizontal gap test.
    /// </summary>
    private sealed record Token(string Text, double X, double Right, double Y);

    /// <summary>
    /// Y is the average of its tokens' Y values, and the tokens are in left-to-right order.
    /// </summary>
    private sealed class Line
    {
        public Line(double y, List<Token> tokens)
        {
            Y = y;
            Tokens = tokens;
        }
        public double Y { get; }
        public List<Token> Tokens { get; }
    }
}
