/*
 * Reads and writes a glossary of paired Korean and English department and title names as Excel
 * workbooks through ClosedXML. Read walks every worksheet and looks for a header row among the
 * first eight rows by matching normalized header text. It maps the header columns, then turns each
 * later row that has any of the four term cells filled into an entry. Write saves one data sheet
 * with a fixed five-column header, plus a guide sheet. Its header text normalizes to names that
 * MapColumns recognizes, so Read can load a written file. CreateTypicalSample builds the entries
 * that Write can save as a starting template.
 */
using ClosedXML.Excel;

namespace NameCardVerifier.Services;

public static class OrgExcelGlossary
{
    /// <summary>
    /// Column numbers of each field, 1-based as in the sheet; -1 means that header was not found,
    /// and Text then yields an empty string for it.
    /// </summary>
    private readonly record struct Columns(
        int Company,
        int KoreanDepartment,
        int KoreanTitle,
        int EnglishDepartment,
        int EnglishTitle);

    /// <summary>
    /// Returns entries in sheet order and then row order. A sheet is skipped if it has no used
    /// range, has no Korean department or title header in its first eight rows, or maps neither
    /// Korean column.
    /// </summary>
    public static IReadOnlyList<OrgExcelEntry> Read(string path)
    {
        using var workbook = new XLWorkbook(path);
        var entries = new List<OrgExcelEntry>();
        foreach (var sheet in workbook.Worksheets)
        {
            var used = sheet.RangeUsed();
            if (used is null)
            {
                continue;
            }

            var lastRow = used.LastRow().RowNumber();
            // Headers past column 12 are never seen; for example, a used range ending at column 20
            // is scanned only through column 12.
            var lastColumn = Math.Min(used.LastColumn().ColumnNumber(), 12);
            var headerRow = FindHeaderRow(sheet, lastRow, lastColumn);
            // Zero is the not-found value from FindHeaderRow, since sheet rows start at 1.
            if (headerRow == 0)
            {
                continue;
            }

            var columns = MapColumns(sheet, headerRow, lastColumn);
            if (columns.KoreanDepartment < 0 && columns.KoreanTitle < 0)
            {
                continue;
            }

            // Data starts just below the header row, so rows above a lower header (title lines,
            // notes) are ignored.
            for (var row = headerRow + 1; row <= lastRow; row++)
            {
                var company = Text(sheet, row, columns.Company);
                var koreanDepartment = Text(sheet, row, columns.KoreanDepartment);
                var koreanTitle = Text(sheet, row, columns.KoreanTitle);
                var englishDepartment = Text(sheet, row, columns.EnglishDepartment);
                var englishTitle = Text(sheet, row, columns.EnglishTitle);
                // Company alone does not keep a row, so a row with only a company name, or a blank
                // row, is dropped; a row with only an English title is kept with empty Korean
                // fields.
                if (koreanDepartment.Length == 0 &&
                    koreanTitle.Length == 0 &&
                    englishDepartment.Length == 0 &&
                    englishTitle.Length == 0)
                {
                    continue;
                }

                entries.Add(new OrgExcelEntry
                {
                    CompanyName = company,
                    Term = new OrgTerm
                    {
                        KoreanDepartment = koreanDepartment,
                        KoreanTitle = koreanTitle,
                        EnglishDepartment = englishDepartment,
                        EnglishTitle = englishTitle
                    }
                });
            }
        }

        return entries;
    }

    /// <summary>
    /// Builds a new workbook and saves it to path, enumerating entries once; data rows start at 2
    /// in the order given.
    /// </summary>
    public static void Write(string path, IEnumerable<OrgExcelEntry> entries)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("부서직급");
        string[] headers = ["회사", "한글 부서", "한글 직급", "영문 부서", "영문 직급"];
        for (var index = 0; index < headers.Length; index++)
        {
            sheet.Cell(1, index + 1).Value = headers[index];
        }

        // After the loop, row is one past the last written row, so row - 1 is the last data row.
        var row = 2;
        foreach (var entry in entries)
        {
            var term = entry.Term;
            sheet.Cell(row, 1).Value = entry.CompanyName;
            sheet.Cell(row, 2).Value = term.KoreanDepartment;
            sheet.Cell(row, 3).Value = term.KoreanTitle;
            sheet.Cell(row, 4).Value = term.EnglishDepartment;
            sheet.Cell(row, 5).Value = term.EnglishTitle;
            row++;
        }

        // The header is styled across five columns even when no entries were written.
        var header = sheet.Range(1, 1, 1, 5);
        header.Style.Font.Bold = true;
        header.Style.Font.FontColor = XLColor.White;
        header.Style.Fill.BackgroundColor = XLColor.FromHtml("#1E3A5F");
        header.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        sheet.SheetView.FreezeRows(1);
        // row > 2 means at least one entry was written; with 3 entries row ends at 5 and the
        // filter covers A1:E4.
        if (row > 2)
        {
            sheet.Range(1, 1, row - 1, 5).SetAutoFilter();
        }
        sheet.Column(1).Width = 18;
        sheet.Column(2).Width = 22;
        sheet.Column(3).Width = 16;
        sheet.Column(4).Width = 36;
        sheet.Column(5).Width = 28;
        sheet.Style.Font.FontName = "Malgun Gothic";
        sheet.Style.Font.FontSize = 11;

        // Read also scans this sheet, but its single text column never normalizes to a recognized
        // header, so it is skipped on import.
        var guide = workbook.Worksheets.Add("작성안내");
        string[] guideLines =
        [
            "부서·직급 엑셀 작성 안내",
            "",
            "1. 부서직급 시트의 첫 줄(회사, 한글 부서, 한글 직급, 영문 부서, 영문 직급)은 그대로 둡니다.",
            "2. 한 줄이 부서와 직급의 짝입니다. 같은 직급이라도 부서마다 영문이 다르면 줄을 나눠 적습니다.",
            "3. 회사 열에 회사 이름을 적습니다. 비워 두면 목록 편집 화면에서 선택한 회사에 들어갑니다.",
            "4. 회장, 사장처럼 부서가 없는 임원은 한글 부서와 영문 부서를 비워 둡니다.",
            "5. 목록 편집에서 엑셀에서 가져오기를 누릅니다. 표에서 직접 고칠 수도 있습니다.",
            "6. 가져온 뒤 저장을 눌러야 프로그램에 남습니다. 닫기를 누르면 이번 가져오기는 버려집니다.",
            "7. 이미 있는 한글 부서·직급은 지우지 않습니다. 영문이 적혀 있으면 그 영문으로 고치고, 비어 있으면 기존 영문을 유지합니다. 명함에서 가져오기도 같습니다.",
            "8. 샘플의 영문은 국내 회사에서 많이 쓰는 표기입니다. 회사 규정에 맞게 고쳐 쓰세요."
        ];
        for (var index = 0; index < guideLines.Length; index++)
        {
            guide.Cell(index + 1, 1).Value = guideLines[index];
        }
        guide.Cell(1, 1).Style.Font.Bold = true;
        guide.Cell(1, 1).Style.Font.FontSize = 14;
        guide.Column(1).Width = 110;
        guide.Style.Font.FontName = "Malgun Gothic";
        guide.Style.Alignment.WrapText = true;

        workbook.SaveAs(path);
    }

    /// <summary>
    /// Yields 8 executive rows with empty departments, then 18 departments times 7 titles, 134
    /// entries in all, all under the same company name.
    /// </summary>
    public static IReadOnlyList<OrgExcelEntry> CreateTypicalSample()
    {
        var entries = new List<OrgExcelEntry>();
        // Local helper that appends to the captured entries list, so call order sets row order in
        // the saved sheet.
        void Add(string deptKo, string titleKo, string deptEn, string titleEn)
            => entries.Add(new OrgExcelEntry
            {
                CompanyName = "샘플회사",
                Term = new OrgTerm
                {
                    KoreanDepartment = deptKo,
                    KoreanTitle = titleKo,
                    EnglishDepartment = deptEn,
                    EnglishTitle = titleEn
                }
            });

        Add("", "회장", "", "Chairman");
        Add("", "부회장", "", "Vice Chairman");
        Add("", "대표이사", "", "Chief Executive Officer");
        Add("", "사장", "", "President");
        Add("", "부사장", "", "Executive Vice President");
        Add("", "전무", "", "Senior Managing Director");
        Add("", "상무", "", "Managing Director");
        Add("", "이사", "", "Director");

        var departments = new (string Ko, string En)[]
        {
            ("경영기획팀", "Corporate Planning Team"),
            ("경영지원팀", "Management Support Team"),
            ("인사팀", "Human Resources Team"),
            ("총무팀", "General Affairs Team"),
            ("재무팀", "Finance Team"),
            ("회계팀", "Accounting Team"),
            ("영업팀", "Sales Team"),
            ("해외영업팀", "Overseas Sales Team"),
            ("마케팅팀", "Marketing Team"),
            ("홍보팀", "Public Relations Team"),
            ("연구개발팀", "Research and Development Team"),
            ("생산팀", "Production Team"),
            ("품질관리팀", "Quality Management Team"),
            ("구매팀", "Purchasing Team"),
            ("물류팀", "Logistics Team"),
            ("고객지원팀", "Customer Support Team"),
            ("법무팀", "Legal Team"),
            ("정보시스템팀", "Information Systems Team")
        };
        var titles = new (string Ko, string En)[]
        {
            ("팀장", "Team Leader"),
            ("부장", "General Manager"),
            ("차장", "Deputy General Manager"),
            ("과장", "Manager"),
            ("대리", "Assistant Manager"),
            ("주임", "Associate"),
            ("사원", "Staff")
        };

        // Departments form the outer loop, so rows are grouped by department, with titles in the
        // fixed order of the titles array.
        foreach (var department in departments)
        {
            foreach (var title in titles)
            {
                Add(department.Ko, title.Ko, department.En, title.En);
            }
        }

        return entries;
    }

    /// <summary>
    /// Checks rows 1 through min(lastRow, 8) and returns the first row where a Korean department or
    /// title header is found; with lastRow 3 only rows 1 to 3 are tried.
    /// </summary>
    private static int FindHeaderRow(IXLWorksheet sheet, int lastRow, int lastCol)
    {
        var limit = Math.Min(lastRow, 8);
        for (var row = 1; row <= limit; row++)
        {
            var map = MapColumns(sheet, row, lastCol);
            if (map.KoreanDepartment > 0 || map.KoreanTitle > 0)
            {
                return row;
            }
        }
        return 0;
    }

    /// <summary>
    /// If a header name appears in more than one column, the rightmost one wins because later
    /// matches overwrite earlier ones.
    /// </summary>
    private static Columns MapColumns(IXLWorksheet sheet, int row, int lastCol)
    {
        var company = -1;
        var koreanDepartment = -1;
        var koreanTitle = -1;
        var englishDepartment = -1;
        var englishTitle = -1;
        for (var column = 1; column <= lastCol; column++)
        {
            // Normalizing removes spacing and case, so a header cell reading "영문 부서" matches
            // "영문부서" and "Company" matches "company".
            var normalized = NormalizeHeader(Text(sheet, row, column));
            switch (normalized)
            {
                case "회사":
                case "회사명":
                case "company":
                    company = column;
                    break;
                case "부서":
                case "부서명":
                case "한글부서":
                    koreanDepartment = column;
                    break;
                case "직급":
                case "직급명":
                case "한글직급":
                    koreanTitle = column;
                    break;
                case "영문부서":
                case "영문부서명":
                    englishDepartment = column;
                    break;
                case "영문직급":
                case "영문직급명":
                    englishTitle = column;
                    break;
            }
        }

        return new Columns(company, koreanDepartment, koreanTitle, englishDepartment, englishTitle);
    }

    /// <summary>
    /// Both ordinary and non-breaking spaces are removed everywhere in the text, not only at the
    /// ends; Trim then strips any other whitespace left at the edges.
    /// </summary>
    private static string NormalizeHeader(string text)
        => text.Replace(" ", "").Replace("\u00A0", "").Trim().ToLowerInvariant();

    private static string Text(IXLWorksheet sheet, int row, int column)
    {
        // Covers the -1 of unmapped columns, so callers can pass any mapped index without checking
        // it.
        if (column < 1)
        {
            return "";
        }
        var cell = sheet.Cell(row, column);
        if (cell.IsEmpty())
        {
            return "";
        }
        // Values are read as display strings and trimmed, so a cell holding only spaces counts as
        // empty in Read's row check.
        return cell.GetString().Trim();
    }
}
