/*
 * Tests PdfCardVerifier.AnalyzePdfAsync end to end on generated PDFs. Pages pair up in order as
 * front and back. Each complete set compares mobile, phone, fax and e-mail, and a passed glossary
 * adds department and title. Pages with no text count as outlined. They are read through the OCR
 * function given to the constructor, or stay unread without one. A report counts passed and failed
 * sets.
 */
using NameCardVerifier.Models;
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class PdfCardVerifierTests
{
    /// <summary>Set 1 passes, set 2 has another mobile on the back, page 5 is a front with no back.</summary>
    private static string ThreeSetFile() => CardPdf.Write(
        ["홍길동 과장", "운영지원처", "휴대폰 010-1234-5678", "전화 02-123-4567", "팩스 02-123-4568", "이메일 gildong@zenbevio.example"],
        ["Gildong Hong", "Manager", "General Services Division", "Mobile 010-1234-5678", "Tel 02-123-4567", "Fax 02-123-4568", "E-mail gildong@zenbevio.example"],
        ["김철수 처장", "전략기획처", "M 010-2345-6789", "E cs.kim@zenbevio.example"],
        ["Cheolsu Kim", "Division Manager", "Strategic Planning Division", "M 010-2345-6798", "E cs.kim@zenbevio.example"],
        ["이영희 과장", "감사실", "휴대폰 010-3456-7890"]);

    /// <summary>
    /// Single fails the test if the item is absent or appears twice.
    /// </summary>
    private static CardItemCompareResult Item(CardSetResult set, string name) => set.Items.Single(i => i.ItemName == name);

    [Fact]
    public async Task VerificationPairsPagesAndComparesTheFourItems()
    {
        var pdf = ThreeSetFile();

        var report = await new PdfCardVerifier().AnalyzePdfAsync(pdf);

        // Five pages make three sets: pages 1–2, 3–4, and page 5 alone. Only set 1 passes.
        Assert.Equal((pdf, 5, 3, 1, 2), (report.PdfPath, report.TotalPages, report.TotalSets, report.PassedSets, report.FailedSets));
        Assert.False(report.IsAllPassed);
        // Without a glossary the label is empty, and only the four contact items are compared.
        Assert.Equal("", report.OrgCheckLabel);
        Assert.False(report.OutlineDetected);

        var first = report.Sets[0];
        Assert.Equal((1, 1, 2), (first.SetNumber, first.FrontPageNumber, first.BackPageNumber));
        Assert.Equal(["MOBILE", "TEL", "FAX", "EMAIL"], first.Items.Select(i => i.ItemName));
        Assert.All(first.Items, i => Assert.Equal(CompareStatus.Match, i.Status));
        Assert.True(first.IsPassed);
        // A page with real text gets a label that names letters, not outline.
        Assert.Contains("글자", first.FrontCard.DataKindLabel);
        Assert.False(first.HasOutlineSuspect);
        // RawText keeps the page's lines in order, starting with the name line and the department
        // line.
        Assert.Equal("홍길동 과장\n운영지원처", string.Join("\n", first.FrontCard.RawText!.Split('\n').Take(2)));

        var second = report.Sets[1];
        var mobile = Item(second, "MOBILE");
        Assert.Equal(CompareStatus.Mismatch, mobile.Status);
        // The back mobile swaps the last two digits. The formatted values show both numbers as
        // printed.
        Assert.Equal(("010-2345-6789", "010-2345-6798"), (mobile.FormattedFrontValue, mobile.FormattedBackValue));
        Assert.NotEmpty(mobile.DiffDescription);
        Assert.Equal(CompareStatus.Match, Item(second, "EMAIL").Status);
        Assert.False(second.IsPassed);

        var last = report.Sets[2];
        Assert.Equal((3, 5), (last.SetNumber, last.FrontPageNumber));
        Assert.True(last.HasMissingBackPage);
        // A front with no back gets no items and fails the set.
        Assert.Empty(last.Items);
        Assert.False(last.IsPassed);
    }

    [Fact]
    public async Task GlossaryAddsDepartmentAndTitleToEachCompleteSet()
    {
        // With a glossary, the report label becomes the company name. Department and title items
        // follow the four contact items.
        var report = await new PdfCardVerifier().AnalyzePdfAsync(ThreeSetFile(), OrgGlossary.Find("peltara"));

        Assert.Equal("zenbevio", report.OrgCheckLabel);
        Assert.Equal(["MOBILE", "TEL", "FAX", "EMAIL", "부서", "직급"], report.Sets[0].Items.Select(i => i.ItemName));
        Assert.Equal(("운영지원처 → General Services Division", "과장 → Manager"),
            (Item(report.Sets[0], "부서").FormattedFrontValue, Item(report.Sets[0], "직급").FormattedFrontValue));
        Assert.Equal(CompareStatus.Match, Item(report.Sets[1], "직급").Status);
        // The set with no back still gets no items.
        Assert.Empty(report.Sets[2].Items);
        // The counts are the same as without the glossary, because every glossary item on the
        // complete sets matches.
        Assert.Equal((1, 2), (report.PassedSets, report.FailedSets));
    }

    [Fact]
    public async Task InternationalNumbersEqualTheirNationalFormAndAddressesIgnoreCase()
    {
        // +82 followed by the number without its leading 0 equals the national form, and so does
        // the "(0)" form. E-mail addresses compare without regard to case.
        var pdf = CardPdf.Write(
            ["M 010-1234-5678", "T 02-123-4567", "F 02-123-4568", "gildong@zenbevio.example"],
            ["M +82 10-1234-5678", "T +82 2-123-4567", "F +82 (0)2-123-4568", "Gildong@Zenbevio.example"]);

        var set = (await new PdfCardVerifier().AnalyzePdfAsync(pdf)).Sets.Single();

        Assert.All(set.Items, i => Assert.Equal(CompareStatus.Match, i.Status));
        // The formatted back value keeps the international form that was printed.
        Assert.Equal("+82 10-1234-5678", Item(set, "MOBILE").FormattedBackValue);
    }

    [Fact]
    public async Task AnItemOnOneSideOnlyOrOnNeitherDoesNotFailTheSet()
    {
        // Mobile is on neither side, phone only on the back and fax only on the front. Only e-mail
        // is on both.
        var pdf = CardPdf.Write(
            ["홍길동", "팩스 02-123-4568", "이메일 gildong@zenbevio.example"],
            ["Gildong Hong", "Tel 02-123-4567", "E-mail gildong@zenbevio.example"]);

        var set = (await new PdfCardVerifier().AnalyzePdfAsync(pdf)).Sets.Single();

        Assert.Equal(CompareStatus.Missing, Item(set, "MOBILE").Status);
        Assert.Equal(CompareStatus.BackOnly, Item(set, "TEL").Status);
        Assert.Equal(CompareStatus.FrontOnly, Item(set, "FAX").Status);
        Assert.Equal(CompareStatus.Match, Item(set, "EMAIL").Status);
        // None of Missing, BackOnly or FrontOnly fails a set.
        Assert.True(set.IsPassed);
    }

    [Fact]
    public async Task OutlinedPagesAreReadThroughTheOcrFunction()
    {
        // Blank pages have no text layer, so they count as outlined. The OCR function receives the
        // path and a 1-based page number.
        var pdf = CardPdf.Write([], []);
        var asked = new List<(string, int)>();
        var verifier = new PdfCardVerifier((path, page) =>
        {
            asked.Add((path, page));
            return Task.FromResult(page == 1 ? "홍길동\nM 010-1234-5678" : "Gildong Hong\nM +82 10-1234-9999");
        });

        var report = await verifier.AnalyzePdfAsync(pdf);

        // The function is called once per outlined page, in page order.
        Assert.Equal([(pdf, 1), (pdf, 2)], asked);
        Assert.True(report.OutlineDetected);
        var set = report.Sets.Single();
        Assert.True(set.FrontCard.IsOcrExtracted && set.BackCard.IsOcrExtracted);
        Assert.Contains("아웃라인", set.BackCard.DataKindLabel);
        Assert.True(set.HasOutlineSuspect);
        // Text read by OCR is compared like ordinary text, so the differing mobile fails the set.
        Assert.Equal(CompareStatus.Mismatch, Item(set, "MOBILE").Status);
        Assert.False(set.IsPassed);
    }

    [Fact]
    public async Task WithoutOcrOutlinedPagesStayUnreadAndThinPagesAreMarked()
    {
        // Pages 1–2 are blank. Pages 3–4 hold only one short word.
        var pdf = CardPdf.Write([], [], ["zenbevio"], ["zenbevio"]);

        var report = await new PdfCardVerifier().AnalyzePdfAsync(pdf);

        Assert.True(report.OutlineDetected);
        var outlined = report.Sets[0];
        // With no OCR function an outlined page has null RawText, so all its items are Missing.
        Assert.Null(outlined.FrontCard.RawText);
        Assert.False(outlined.FrontCard.IsOcrExtracted);
        Assert.Contains("아웃라인", outlined.FrontCard.DataKindLabel);
        Assert.All(outlined.Items, i => Assert.Equal(CompareStatus.Missing, i.Status));
        Assert.True(outlined.HasOutlineSuspect);
        var thin = report.Sets[1];
        Assert.Contains("글자", thin.FrontCard.DataKindLabel);
        // A thin text page still counts as text, but the set is flagged as an outline suspect.
        Assert.True(thin.HasOutlineSuspect);
    }
}
