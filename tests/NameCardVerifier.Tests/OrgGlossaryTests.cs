/*
 * Tests OrgGlossary, which checks department and title on a card set against a company's terms.
 * Apply adds the items to the set and returns true only when it finds a mismatch. A mismatch also
 * clears IsPassed. Companies live in static shared state, so AddCompany, RetainOnly and Save
 * affect the other tests. Save writes a real JSON store under local application data.
 */
using System.Text.Json;
using NameCardVerifier.Models;
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class OrgGlossaryTests
{
    /// <summary>
    /// Finds the built-in glossary by its id. The null-forgiving operator assumes it is always
    /// present.
    /// </summary>
    private static readonly OrgGlossary BuiltIn = OrgGlossary.Find("peltara")!;

    /// <summary>
    /// Sets start as passed, so the tests can see whether Apply turns IsPassed to false.
    /// </summary>
    private static CardSetResult Set(string front, string back) => new()
    {
        FrontCard = new CardResult { RawText = front },
        BackCard = new CardResult { RawText = back },
        IsPassed = true,
    };

    [Fact]
    public void DepartmentAndTitleMatchTheGlossary()
    {
        var set = Set("홍길동\n운영지원처\n과장", "Gildong Hong\nManager\nGeneral Services Division");

        // False here means no mismatch. The department item comes before the title item.
        Assert.False(BuiltIn.Apply(set));

        Assert.Equal(["부서", "직급"], set.Items.Select(i => i.ItemName));
        Assert.All(set.Items, i => Assert.Equal(CompareStatus.Match, i.Status));
        // The formatted front value pairs the Korean title with the English the glossary expects.
        Assert.Equal("과장 → Manager", set.Items[1].FormattedFrontValue);
        Assert.True(set.IsPassed);
    }

    [Fact]
    public void ManagerIsNotFoundInsideGeneralManager()
    {
        // The English title must match as a whole. "Manager" inside "General Manager" does not
        // count, so the title fails while the department still matches.
        var set = Set("운영지원처\n과장", "General Manager\nGeneral Services Division");

        Assert.True(BuiltIn.Apply(set));

        var title = set.Items.Single(i => i.ItemName == "직급");
        Assert.Equal(CompareStatus.Mismatch, title.Status);
        Assert.Equal("General Manager", title.BackValue);
        // On a mismatch, the description gives the English that the glossary expects.
        Assert.Equal("기대 영문: Manager", title.DiffDescription);
        Assert.Equal(CompareStatus.Match, set.Items.Single(i => i.ItemName == "부서").Status);
        Assert.False(set.IsPassed);
    }

    [Theory]
    [InlineData("홍길동\n부원장", "Gildong Hong\nVice President")]
    [InlineData("운영지원처\n과장", "General Services Division\nManager")]
    public void TitleOnItsOwnLineMatches(string front, string back)
    {
        var set = Set(front, back);

        Assert.False(BuiltIn.Apply(set));

        Assert.Equal(CompareStatus.Match, set.Items.Single(i => i.ItemName == "직급").Status);
    }

    /// <summary>
    /// When neither side holds a department or title, both items are Missing and the set keeps its
    /// pass.
    /// </summary>
    [Fact]
    public void NeitherSideWithTheItemIsMissingAndPasses()
    {
        var set = Set("홍길동\n휴대폰 010-1234-5678", "Gildong Hong\nMobile +82 10-1234-5678");

        Assert.False(BuiltIn.Apply(set));

        Assert.All(set.Items, i => Assert.Equal(CompareStatus.Missing, i.Status));
        Assert.True(set.IsPassed);
    }

    [Fact]
    public void AddCompanyReturnsTheExistingCompanyForTheSameNameInAnotherCase()
    {
        // AddCompany trims the name and compares it without regard to case, so the second call
        // returns the same instance. The Id drops the spaces. A name that differs only in case
        // from the built-in's returns the built-in.
        var added = OrgGlossary.AddCompany("  Tentative Test Co ");

        Assert.Same(added, OrgGlossary.AddCompany("tentative test co"));
        Assert.Equal("TentativeTestCo", added.Id);
        Assert.Same(BuiltIn, OrgGlossary.AddCompany("ZENBEVIO"));
    }

    [Fact]
    public void SaveWritesEveryRetainedCompanyToTheStore()
    {
        // This is the same file Save writes, so the test reads back the real store.
        var store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NameCardVerifier", "org-glossary.json");
        string[] SavedNames()
        {
            OrgGlossary.Save();
            using var json = JsonDocument.Parse(File.ReadAllText(store));
            return json.RootElement.GetProperty("Companies").EnumerateArray().Select(c => c.GetProperty("Name").GetString()!).ToArray();
        }
        var company = OrgGlossary.AddCompany("Saved Test Co");
        // ReplaceTerms trims the Korean title and drops the term that has no values, leaving one
        // term.
        company.ReplaceTerms([new OrgTerm { KoreanTitle = " 팀장 ", EnglishTitle = "Team Leader" }, new OrgTerm()]);

        Assert.Contains("Saved Test Co", SavedNames());
        Assert.Equal(("팀장", "Team Leader"), (Assert.Single(company.Terms).KoreanTitle, company.Terms[0].EnglishTitle));

        // RetainOnly keeps every company except the test one. The next save leaves it out, and the
        // built-in company stays.
        OrgGlossary.RetainOnly(OrgGlossary.All.Where(c => c != company).ToList());
        Assert.DoesNotContain("Saved Test Co", SavedNames());
        Assert.Contains("zenbevio", SavedNames());
    }
}
