/*
 * Builds the sample PDF with SampleGenerator and verifies it against the first glossary in
 * OrgGlossary.All. The test checks that each of the four sets shows one outcome.
 */
using NameCardVerifier.Models;
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class SampleGeneratorTests
{
    [Fact]
    public async Task TheSampleShowsAPassAFailAFrontOnlyItemAndAGlossaryMismatch()
    {
        var path = CardPdf.TempPath(".pdf");

        SampleGenerator.GenerateSamplePdf(path);
        var report = await new PdfCardVerifier().AnalyzePdfAsync(path, OrgGlossary.All[0]);

        // Eight pages make four sets. Set 3 passes despite the fax that is only on the front. Set
        // 4 fails on the glossary title.
        Assert.Equal((8, 4), (report.TotalPages, report.TotalSets));
        Assert.Equal([true, false, true, false], report.Sets.Select(s => s.IsPassed));
        Assert.All(report.Sets[0].Items, i => Assert.Equal(CompareStatus.Match, i.Status));
        Assert.Equal(CompareStatus.Mismatch, report.Sets[1].Items.Single(i => i.ItemName == "MOBILE").Status);
        Assert.Equal(CompareStatus.FrontOnly, report.Sets[2].Items.Single(i => i.ItemName == "FAX").Status);
        Assert.Equal("기대 영문: Manager", report.Sets[3].Items.Single(i => i.ItemName == "직급").DiffDescription);
        // The first set's front and back text give the holder's name in Korean with English in
        // brackets.
        Assert.Equal("홍길동 (Gildong Hong)", CardNameReader.Format(report.Sets[0].FrontCard.RawText, report.Sets[0].BackCard.RawText));
    }
}
