/*
 * Tests the Excel glossary round trip: Write saves department and title entries that Read gives
 * back in order. Read must find a labelled header row, even below a title line, and returns
 * nothing without one. The Workbook helper builds plain one-sheet files with ClosedXML, so Read is
 * also tested on files that Write did not produce.
 */
using ClosedXML.Excel;
using NameCardVerifier.Services;

namespace NameCardVerifier.Tests;

public class OrgExcelGlossaryTests
{
    [Fact]
    public void WriteThenReadGivesTheEntriesBack()
    {
        // Each test writes to its own temporary path, so tests never share a workbook.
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
        // A blank company and blank department come back as empty strings, not null, so an entry
        // holding only a title survives the round trip.
        Assert.Equal(("", "", "회장", "", "Chairman"),
            (read[1].CompanyName, read[1].Term.KoreanDepartment, read[1].Term.KoreanTitle, read[1].Term.EnglishDepartment, read[1].Term.EnglishTitle));
    }

    [Fact]
    public void TypicalSampleHas134PairsThatSurviveAWrite()
    {
        // The typical sample has 134 entries, and no two share a Korean department and title pair.
        // All 134 must still be there after a write and a read.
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
        // A title line and a blank row come before the header. The header mixes an English label
        // with Korean ones, and Read still maps the five columns and reads the single data row.
        var path = Workbook(
            ["2026년 부서·직급 목록"],
            [],
            ["Company", "부서명", "직급명", "영문 부서명", "영문 직급명"],
            ["샘플회사", "인사팀", "대리", "Human Resources Team", "Assistant Manager"]);

        var entry = Assert.Single(OrgExcelGlossary.Read(path));
        Assert.Equal(("샘플회사", "인사팀", "대리", "Human Resources Team", "Assistant Manager"),
            (entry.CompanyName, entry.Term.KoreanDepartment, entry.Term.KoreanTitle, entry.Term.EnglishDepartment, entry.Term.EnglishTitle));
    }

    [Fact]
    public void WorkbookWithoutAHeaderRowGivesNothing()
    {
        // These rows hold real department and title pairs but have no header labels, so Read
        // cannot map the columns and returns an empty list.
        var path = Workbook(["운영지원처", "과장"], ["General Services Division", "Manager"]);

        Assert.Empty(OrgExcelGlossary.Read(path));
    }

    /// <summary>A one-sheet workbook, each array a row from the top, cells from column A.</summary>
    private static string Workbook(params string[][] rows)
    {
        // ClosedXML numbers rows and columns from 1, hence the +1 on both zero-based indices.
        var path = CardPdf.TempPath(".xlsx");
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Sheet1");
        for (var row = 0; row < rows.Length; row++)
            for (var column = 0; column < rows[row].Length; column++)
                sheet.Cell(row + 1, column + 1).Value = rows[row][column];
        workbook.SaveAs(path);
        return path;
    }
}
