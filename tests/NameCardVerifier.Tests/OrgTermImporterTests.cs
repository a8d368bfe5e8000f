/*
 * Tests that OrgTermImporter.Import reads department and title terms from the text lines of a PDF.
 * A Korean "department/title" line is paired with the English line below it.
 */
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class OrgTermImporterTests
{
    [Fact]
    public void ImportReadsTheKoreanPairWithTheEnglishBelowIt()
    {
        // The company name line and the phone line yield no term. The slash splits each side into
        // department and title.
        var pdf = CardPdf.Write(["zenbevio", "운영지원처/과장", "General Services Division / Manager", "T 02-123-4567"]);

        var term = Assert.Single(OrgTermImporter.Import(pdf));

        Assert.Equal(("운영지원처", "과장", "General Services Division", "Manager"),
            (term.KoreanDepartment, term.KoreanTitle, term.EnglishDepartment, term.EnglishTitle));
    }

    [Fact]
    public void SamePairOnTwoPagesKeepsTheOneWithEnglish()
    {
        // The same Korean pair appears on two pages, once without English. Only one term is kept,
        // and it is the one that has English.
        var pdf = CardPdf.Write(["전략기획처/차장"], ["전략기획처/차장", "Strategic Planning Division / Senior Manager"]);

        var term = Assert.Single(OrgTermImporter.Import(pdf));

        Assert.Equal(("Strategic Planning Division", "Senior Manager"), (term.EnglishDepartment, term.EnglishTitle));
    }

    [Fact]
    public void InstituteAboveADirectorIsItsDepartment()
    {
        // With no slash, an institute name on the line above a director title becomes that title's
        // department.
        var pdf = CardPdf.Write(["축산물품질평가원", "원장"]);

        var term = Assert.Single(OrgTermImporter.Import(pdf));

        Assert.Equal(("축산물품질평가원", "원장"), (term.KoreanDepartment, term.KoreanTitle));
    }
}
