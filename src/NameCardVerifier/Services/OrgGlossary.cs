/*
 * Holds per-organization glossaries that pair Korean department and title names with their English
 * forms, and uses them to check that a card's front and back agree. A static list starts with one
 * built-in glossary, and the static constructor then overlays what is saved in a JSON file under
 * the local application data folder; Save writes the whole list back. Apply finds the longest
 * known Korean department and title on the front and the longest known English phrases on the
 * back, adds one department item and one title item to the result, and fails the set when either
 * mismatches.
 */
using NameCardVerifier.Models;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace NameCardVerifier.Services;

// =====================================================================
//  조직명·직급 용어집
//
//  명함 앞면에서 찾은 한글 부서명·직급을 뒷면의 영문 표기와 비교한다.
//  "Manager"라는 단어가 다른 직급 영문명("General Manager", "Senior Manager")
//  속에 포함되는 일을 막으려면 단어 단위로 짝을 맞춰 검사해야 한다.
//
//  기관별 목록은 사용자 폴더의 JSON 파일에 저장하고 불러온다.
// =====================================================================

/// <summary>기관별 한영 부서명·직급 목록 전체</summary>
public sealed class OrgGlossary
{
    /// <summary>
    /// Holds trimmed, non-null copies made by the constructor or ReplaceTerms, so later edits to
    /// the caller's OrgTerm objects do not reach the glossary.
    /// </summary>
    private readonly List<OrgTerm> _terms;
    /// <summary>
    /// Starts with the built-in glossary only; Load may then remove it, replace its terms or add
    /// more entries.
    /// </summary>
    private static readonly List<OrgGlossary> Companies = [CreatePeltara()];

    public string Id { get; }
    public string CompanyName { get; }
    /// <summary>
    /// Exposes the live list, so a ReplaceTerms call is visible through references obtained
    /// earlier.
    /// </summary>
    public IReadOnlyList<OrgTerm> Terms => _terms;

    private OrgGlossary(string id, string companyName, IEnumerable<OrgTerm> terms)
    {
        Id = id;
        CompanyName = companyName;
        // Unlike ReplaceTerms, this keeps all-blank terms; only their null fields become empty
        // strings.
        _terms = terms.Select(t => t.Clone()).ToList();
    }

    /// <summary>현재 등록된 기관 목록</summary>
    public static IReadOnlyList<OrgGlossary> All => Companies;

    /// <summary>용어 목록을 주어진 항목으로 교체한다. 빈 항목은 건너뛴다.</summary>
    public void ReplaceTerms(IEnumerable<OrgTerm> terms)
    {
        // Clearing first makes the call a full replacement, so passing an empty sequence leaves
        // the glossary with no terms.
        _terms.Clear();
        foreach (var term in terms)
        {
            var clone = term.Clone();
            if (!clone.IsEmpty) _terms.Add(clone);
        }
    }

    /// <summary>
    /// With no naming policy, Save writes PascalCase keys, while the case-insensitive option lets
    /// Load accept keys in any casing.
    /// </summary>
    private static readonly JsonSerializerOptions StoreJson = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Static field initializers run before this body, so Companies already holds the built-in
    /// glossary and StoreJson is ready when Load runs once on first use of the type.
    /// </summary>
    static OrgGlossary() => Load();

    /// <summary>현재 기관 목록을 파일에 저장한다</summary>
    public static void Save()
    {
        // Terms are written as trimmed clones, so what lands in the file matches what Load would
        // rebuild.
        var store = new GlossaryStore
        {
            Companies = Companies.Select(company => new GlossaryCompany
            {
                Id = company.Id,
                Name = company.CompanyName,
                Terms = company.Terms.Select(t => t.Clone()).ToList()
            }).ToList()
        };
        // Creates the NameCardVerifier folder on first save; WriteAllText would fail if it were
        // missing.
        Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
        File.WriteAllText(StorePath, JsonSerializer.Serialize(store, StoreJson));
    }

    /// <summary>사용자가 저장한 기관 목록을 불러온다</summary>
    private static void Load()
    {
        try
        {
            if (!File.Exists(StorePath)) return;
            // Read and parse errors throw, and the catch below then leaves the list in whatever
            // state it had reached.
            var store = JsonSerializer.Deserialize<GlossaryStore>(File.ReadAllText(StorePath), StoreJson);
            if (store?.Companies == null) return;

            // Entries with a blank Id or a null Terms list are dropped here and so also count as
            // absent from the file.
            var saved = store.Companies
                .Where(s => !string.IsNullOrWhiteSpace(s.Id) && s.Terms != null).ToList();
            var savedIds = saved.Select(s => s.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // The file is authoritative: any glossary whose Id it lacks, the built-in one
            // included, is removed, compared without regard to case.
            Companies.RemoveAll(company => !savedIds.Contains(company.Id));
            foreach (var s in saved)
            {
                var company = Companies.FirstOrDefault(c => c.Id.Equals(s.Id, StringComparison.OrdinalIgnoreCase));
                if (company == null)
                {
                    // An unknown Id is only added when it carries a name; nameless new entries are
                    // skipped.
                    if (!string.IsNullOrWhiteSpace(s.Name))
                        Companies.Add(new OrgGlossary(s.Id, s.Name, s.Terms));
                    continue;
                }
                // A known Id keeps its existing name and gets the saved terms, with blank terms
                // filtered out.
                company.ReplaceTerms(s.Terms);
            }
        }
        catch
        {
            // 손상된 파일은 무시하고 기본값으로 시작한다
        }
    }

    private static string StorePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "NameCardVerifier", "org-glossary.json");

    /// <summary>사용자가 추가한 기관. 같은 이름이 있으면 그것을 돌려준다.</summary>
    public static OrgGlossary AddCompany(string name)
    {
        // Lookup by name ignores case, so "new org" returns an existing "New Org" without adding
        // anything.
        var trimmed = name.Trim();
        var existing = Companies.FirstOrDefault(c => c.CompanyName.Equals(trimmed, StringComparison.OrdinalIgnoreCase));
        if (existing != null) return existing;

        // The Id is the name with all whitespace removed, e.g. " New Org " gives "NewOrg"; if that
        // Id is taken and two glossaries exist, it becomes "NewOrg-3".
        var id = Regex.Replace(trimmed, @"\s+", "");
        // A whitespace-only name trims to empty, so it gets the Id "company" and an empty display
        // name.
        if (id.Length == 0) id = "company";
        if (Companies.Any(c => c.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
            id = $"{id}-{Companies.Count + 1}";

        var company = new OrgGlossary(id, trimmed, Array.Empty<OrgTerm>());
        Companies.Add(company);
        return company;
    }

    /// <summary>주어진 기관만 남기고 나머지는 목록에서 뺀다</summary>
    public static void RetainOnly(IEnumerable<OrgGlossary> keep)
    {
        // OrgGlossary does not override equality, so membership is by reference and only instances
        // taken from this list are kept.
        var kept = keep.ToHashSet();
        Companies.RemoveAll(company => !kept.Contains(company));
    }

    /// <summary>기본 기관까지 포함해 ID로 찾는다</summary>
    public static OrgGlossary? Find(string? id)
        => string.IsNullOrWhiteSpace(id)
            ? null
            : All.FirstOrDefault(g => g.Id.Equals(id, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// 앞면의 한글 부서·직급과 뒷면의 영문 표기를 비교해 결과에 추가한다.
    /// 불일치가 있으면 true 를 돌려준다.
    /// </summary>
    public bool Apply(CardSetResult set)
    {
        // The non-short-circuit |= makes both checks run, so the result always gets a department
        // item and a title item.
        var changed = false;
        var front = set.FrontCard.RawText ?? string.Empty;
        var back = set.BackCard.RawText ?? string.Empty;

        // Apply only ever sets IsPassed to false; a set that matches keeps whatever pass state it
        // already had.
        changed |= AddDepartment(set, front, back);
        changed |= AddTitle(set, front, back);

        // 부서·직급이 하나라도 불일치면 세트 전체도 불통과
        if (changed) set.IsPassed = false;
        return changed;
    }

    private bool AddDepartment(CardSetResult set, string front, string back)
    {
        var koreanDept = FindKoreanDepartment(front);
        // Uses the first term with this Korean department that has an English department; a term
        // with a blank one is passed over.
        var expectedEn = koreanDept == null
            ? string.Empty
            : Terms.FirstOrDefault(t => t.KoreanDepartment == koreanDept && t.EnglishDepartment.Length > 0)?.EnglishDepartment
              ?? string.Empty;
        // The whole back is searched at once, and normalization turns line breaks into spaces, so
        // a department name wrapped over two lines still matches.
        var actualEn = FindEnglishPhrase(back, Terms.Select(t => t.EnglishDepartment));

        var item = new CardItemCompareResult { ItemName = "부서" };
        // A department absent from both sides is reported as Missing and does not fail the set.
        if (string.IsNullOrEmpty(koreanDept) && string.IsNullOrEmpty(actualEn))
        {
            item.Status = CompareStatus.Missing;
            item.FormattedFrontValue = "(미기재)";
            item.FormattedBackValue = "(미기재)";
            set.Items.Add(item);
            return false;
        }

        item.FrontValue = koreanDept ?? string.Empty;
        item.BackValue = actualEn ?? string.Empty;
        item.FormattedFrontValue = string.IsNullOrEmpty(koreanDept) ? "(미기재)" : koreanDept;
        item.FormattedBackValue = string.IsNullOrEmpty(actualEn) ? "(미기재)" : actualEn;
        // Both values come from the glossary's own phrases, so a match means the same phrase was
        // found; a department found only on the back has no expected value and falls through to
        // Mismatch.
        if (!string.IsNullOrEmpty(expectedEn)
            && string.Equals(actualEn, expectedEn, StringComparison.OrdinalIgnoreCase))
        {
            item.Status = CompareStatus.Match;
            item.FormattedFrontValue = $"{koreanDept} → {expectedEn}";
            set.Items.Add(item);
            return false;
        }

        item.Status = CompareStatus.Mismatch;
        // The wording tells apart a front with no known department from a back that lacks or
        // differs from the expected English.
        item.DiffDescription = string.IsNullOrEmpty(expectedEn)
            ? "목록에 있는 부서와 맞지 않습니다"
            : $"기대 영문: {expectedEn}";
        set.Items.Add(item);
        return true;
    }

    private bool AddTitle(CardSetResult set, string front, string back)
    {
        // Recomputed so the title lookup is limited to the same department the department check
        // used.
        var dept = FindKoreanDepartment(front);
        var koreanTitle = FindKoreanTitle(front, dept);
        var expectedEn = string.Empty;
        // The key is the pair of department and title, because one title maps to different English
        // per department: 차장 is "Manager" in 운영지원처 but "Senior Manager" in 전략기획처.
        if (!string.IsNullOrEmpty(koreanTitle))
            expectedEn = Terms.FirstOrDefault(t => t.KoreanDepartment == (dept ?? string.Empty)
                                                    && t.KoreanTitle == koreanTitle)?.EnglishTitle ?? string.Empty;
        // Each line of the back is searched alone: joined, a department ending in "Division" and
        // a "Manager" line below it would read as "Division Manager".
        var actualEn = back.Split('\n').Select(line => FindEnglishPhrase(line, Terms.Select(t => t.EnglishTitle)))
            .MaxBy(title => title?.Length ?? 0);

        // Example: front "운영지원처 차장" expects "Manager"; back lines "General Services Division" and
        // "Manager" give null and "Manager", MaxBy picks "Manager", and the item matches.
        var item = new CardItemCompareResult { ItemName = "직급" };
        if (string.IsNullOrEmpty(koreanTitle) && string.IsNullOrEmpty(actualEn))
        {
            item.Status = CompareStatus.Missing;
            item.FormattedFrontValue = "(미기재)";
            item.FormattedBackValue = "(미기재)";
            set.Items.Add(item);
            return false;
        }

        item.FrontValue = koreanTitle ?? string.Empty;
        item.BackValue = actualEn ?? string.Empty;
        item.FormattedFrontValue = string.IsNullOrEmpty(koreanTitle) ? "(미기재)" : koreanTitle;
        item.FormattedBackValue = string.IsNullOrEmpty(actualEn) ? "(미기재)" : actualEn;
        if (!string.IsNullOrEmpty(expectedEn)
            && string.Equals(actualEn, expectedEn, StringComparison.OrdinalIgnoreCase))
        {
            item.Status = CompareStatus.Match;
            item.FormattedFrontValue = $"{koreanTitle} → {expectedEn}";
            set.Items.Add(item);
            return false;
        }

        item.Status = CompareStatus.Mismatch;
        item.DiffDescription = string.IsNullOrEmpty(expectedEn)
            ? "목록에 있는 직급과 맞지 않습니다"
            : $"기대 영문: {expectedEn}";
        set.Items.Add(item);
        return true;
    }

    /// <summary>앞면에 등장하는 알려진 한글 부서명. 더 긴 이름을 우선한다 ("유통정보처" > "유통정보").</summary>
    private string? FindKoreanDepartment(string front)
        => Terms.Select(t => t.KoreanDepartment).Where(name => name.Length > 0).Distinct()
            .OrderByDescending(name => name.Length)
            .FirstOrDefault(name => front.Contains(name, StringComparison.Ordinal));

    /// <summary>부서가 명확할 때는 해당 부서 안에서 직급을 찾고, 모를 때는 부서가 없는 항목만 쓴다.</summary>
    private string? FindKoreanTitle(string front, string? koreanDepartment)
    {
        // Once a department is found, department-less titles such as 부원장 are not searched, so a
        // front with both finds only that department's titles.
        var titles = string.IsNullOrEmpty(koreanDepartment)
            ? Terms.Where(t => t.KoreanDepartment.Length == 0).Select(t => t.KoreanTitle)
            : Terms.Where(t => t.KoreanDepartment == koreanDepartment).Select(t => t.KoreanTitle);
        return titles.Where(name => name.Length > 0).Distinct()
            .OrderByDescending(name => name.Length)
            .FirstOrDefault(name => front.Contains(name, StringComparison.Ordinal));
    }

    /// <summary>
    /// 뒷면에서 가장 긴 영문 구문을 찾는다. "Manager"가 "General Manager" 같은 다른 직급 안에
    /// 잘못 일치하는 일을 막으려면 글자 포함이 아니라 단어 경계를 본다.
    /// </summary>
    private static string? FindEnglishPhrase(string text, IEnumerable<string> phrases)
    {
        // Normalized once here, while each candidate is normalized again inside ContainsPhrase.
        var haystack = NormalizeLatin(text);
        return phrases
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(p => NormalizeLatin(p).Length)
            .FirstOrDefault(p => ContainsPhrase(haystack, p));
    }

    private static bool ContainsPhrase(string normalizedHaystack, string phrase)
    {
        var normalizedPhrase = NormalizeLatin(phrase);
        if (normalizedPhrase.Length == 0) return false;
        // Spaces on both sides make the match whole-word, so "Manager" does not match "Managers";
        // the boundaries are spaces only, and a trailing comma blocks a match.
        return $" {normalizedHaystack} ".Contains($" {normalizedPhrase} ", StringComparison.Ordinal);
    }

    private static string NormalizeLatin(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;

        // PDF 글리프에 합자가 들어가면 "find"가 "ﬁnd"처럼 보일 수 있으므로 먼저 풀어 쓴다.
        text = text.Replace("ﬁ", "fi").Replace("ﬂ", "fl");
        // Spacing out "&" lets "Supply&Demand" and "Supply & Demand" normalize to the same text
        // once runs of whitespace collapse.
        text = text.Replace("&", " & ");
        text = Regex.Replace(text, @"\s+", " ").Trim().ToLowerInvariant();
        return text;
    }

    /// <summary>기본 용어집, 22개 조합</summary>
    private static OrgGlossary CreatePeltara() => new(
        "peltara",
        "zenbevio",
        new[]
        {
            // 부원장은 부서 없이 등록한다.
            T(string.Empty, "부원장", string.Empty, "Vice President"),
            T("운영지원처", "처장", "General Services Division", "Division Manager"),
            T("운영지원처", "차장", "General Services Division", "Manager"),
            T("운영지원처", "과장", "General Services Division", "Manager"),
            T("전략기획처", "처장", "Strategic Planning Division", "Division Manager"),
            T("전략기획처", "과장", "Strategic Planning Division", "Manager"),
            T("전략기획처", "차장", "Strategic Planning Division", "Senior Manager"),
            T("법무팀", "과장", "Legal and Compliance Team", "Assistant Manager"),
            T("이력관리처", "처장", "Traceability Management Division", "Division Manager"),
            T("수급지원처", "처장", "Supply & Demand Support Division", "Division Manager"),
            T("수급지원처", "과장", "Supply & Demand Support Division", "Manager"),
            T("수급지원처", "차장", "Supply & Demand Support Division", "General Manager"),
            T("유통정보처", "차장", "Institution Industries Support Division", "General Manager"),
            T("스마트축산기획처", "처장", "Smartlivestock Strategic Division", "Division Manager"),
            T("스마트축산기획처", "과장", "Smartlivestock Strategic Division", "Manager"),
            T("스마트축산기획처", "차장", "Smartlivestock Strategic Division", "Manager"),
            T("스마트축산지원처", "과장", "Smart Livestock Support Division", "Assistant Manager"),
            T("AX혁신본부", "본부장", "AI Transformation Innovation Departments", "Director General"),
            T("지능정보기획처", "처장", "Intelligence Information Planning Division", "Division Manager"),
            T("지능정보기획처", "과장", "Intelligence Information Planning Division", "Manager"),
            T("감사실", "과장", "Audit Office", "Manager"),
            T("안전보건관리처", "처장", "Safety and Health Management", "Division Manager"),
        });

    private static OrgTerm T(string kDept, string kTitle, string eDept, string eTitle) => new()
    {
        KoreanDepartment = kDept,
        KoreanTitle = kTitle,
        EnglishDepartment = eDept,
        EnglishTitle = eTitle
    };
}

/// <summary>조직명·직급 한 항목</summary>
public sealed class OrgTerm
{
    /// <summary>네 항목이 모두 비어 있으면 true.</summary>
    public bool IsEmpty
        => string.IsNullOrWhiteSpace(KoreanDepartment)
        && string.IsNullOrWhiteSpace(KoreanTitle)
        && string.IsNullOrWhiteSpace(EnglishDepartment)
        && string.IsNullOrWhiteSpace(EnglishTitle);

    /// <summary>
    /// Trims each field and turns null into an empty string, since JSON with explicit nulls can
    /// leave these properties null.
    /// </summary>
    public OrgTerm Clone() => new()
    {
        KoreanDepartment = KoreanDepartment?.Trim() ?? string.Empty,
        KoreanTitle = KoreanTitle?.Trim() ?? string.Empty,
        EnglishDepartment = EnglishDepartment?.Trim() ?? string.Empty,
        EnglishTitle = EnglishTitle?.Trim() ?? string.Empty
    };

    public string KoreanDepartment { get; set; } = string.Empty;
    public string KoreanTitle { get; set; } = string.Empty;
    public string EnglishDepartment { get; set; } = string.Empty;
    public string EnglishTitle { get; set; } = string.Empty;
}

/// <summary>
/// Shape of the saved file: a list of glossaries, each with an Id, a display name and its terms.
/// </summary>
internal sealed class GlossaryStore
{
    public List<GlossaryCompany> Companies { get; set; } = new();
}

internal sealed class GlossaryCompany
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<OrgTerm> Terms { get; set; } = new();
}
