using ClosedXML.Excel;
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class OrgExcelGlossaryTests
{
    [Fact]
    public void WriteThenReadGivesTheEntriesBack()
    {
        var path = CardPdf.TempPath(".xlsx");
        var entries = new[]
        {
            new OrgExcelEntry { CompanyName = "zenbevio", Term = new OrgTerm { KoreanDepartment = "운영지원처", KoreanTitle = "과장", EnglishDepartment = "General Services Division", EnglishTitle = "Manager" } },
            new OrgExcelEntry { CompanyName = "", Term = new OrgTerm { KoreanTitle = "회장", EnglishTitle = "Chairman" } },
        };

        OrgExcelGlossary.Write(path, entries);
        var read = OrgExcelGlossary.Read(path);

        Assert.Equal(2, read.Count);
        Assert.Equal(("zenbevio", "운영지원처", "과장", "General Services Division", "Manager"),
            (read[0].CompanyName, read[0].Term.KoreanDepartment, read[0].Term.KoreanTitle, read[0].Term.EnglishDepartment, read[0].Term.EnglishTitle));
        Assert.Equal(("", "", "회장", "", "Chairman"),
            (read[1].CompanyName, read[1].Term.KoreanDepartment, read[1].Term.KoreanTitle, read[1].Term.EnglishDepartment, read[1].Term.EnglishTitle));
    }

    [Fact]
    public void TypicalSampleHas134PairsThatSurviveAWrite()
    {
        var sample = OrgExcelGlossary.CreateTypicalSample();
        Assert.Equal(134, sample.Count);
        Assert.Equal(134, sample.Select(e => (e.Term.KoreanDepartment, e.Term.KoreanTitle)).Distinct().Count());

        var path = CardPdf.TempPath(".xlsx");
        OrgExcelGlossary.Write(path, sample);
        Assert.Equal(134, OrgExcelGlossary.Read(path).Count);
    }

    [Fact]
    public void HeaderUnderATitleLineWithOtherLabelsIsRead()
    {
        var path = CardPdf.TempPath(".xlsx");
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.Worksheets.Add("목록");
            sheet.Cell(1, 1).Value = "2026년 부서·직급 목록";
            sheet.Cell(3, 1).Value = "Company";
            sheet.Cell(3, 2).Value = "부서명";
            sheet.Cell(3, 3).Value = "직급명";
            sheet.Cell(3, 4).Value = "영문 부서명";
            sheet.Cell(3, 5).Value = "영문 직급명";
            sheet.Cell(4, 1).Value = "샘플회사";
            sheet.Cell(4, 2).Value = "인사팀";
            sheet.Cell(4, 3).Value = "대리";
            sheet.Cell(4, 4).Value = "Human Resources Team";
            sheet.Cell(4, 5).Value = "Assistant Manager";
            workbook.SaveAs(path);
        }

        var entry = Assert.Single(OrgExcelGlossary.Read(path));
        Assert.Equal(("샘플회사", "인사팀", "대리", "Human Resources Team", "Assistant Manager"),
            (entry.CompanyName, entry.Term.KoreanDepartment, entry.Term.KoreanTitle, entry.Term.EnglishDepartment, entry.Term.EnglishTitle));
    }

    [Fact]
    public void WorkbookWithoutAHeaderRowGivesNothing()
    {
        var path = CardPdf.TempPath(".xlsx");
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.Worksheets.Add("Sheet1");
            sheet.Cell(1, 1).Value = "운영지원처";
            sheet.Cell(1, 2).Value = "과장";
            sheet.Cell(2, 1).Value = "General Services Division";
            sheet.Cell(2, 2).Value = "Manager";
            workbook.SaveAs(path);
        }

        Assert.Empty(OrgExcelGlossary.Read(path));
    }
}
