using NameCardVerifier.Models;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace NameCardVerifier.Services;

// =====================================================================
//  양면 명함 PDF 검수
//
//  1·2쪽이 한 세트(앞면 한글, 뒷면 영문), 3·4쪽이 다음 세트다.
//  세트마다 MOBILE, TEL, FAX, EMAIL 을 앞뒤로 비교하고, 용어집이 주어지면
//  부서·직급도 비교한다. 글자가 없는 페이지(아웃라인)는 OCR 함수로 읽는다.
// =====================================================================

public class PdfCardVerifier
{
    /// <summary>A page with fewer letters and digits than this has a thin text layer.</summary>
    private const int MinTextLayerChars = 10;

    private const string TextLayerLabel = "글자 인식";
    private const string OutlineLabel = "아웃라인";
    private const string TextLayerMethod = "텍스트 레이어";
    private const string OcrMethod = "OCR";
    private const string NoReaderMethod = "읽지 못함 (OCR 없음)";

    private const string PhonePattern = @"\+?\d[\d \t().-]{5,}\d";
    private const string EmailPattern = @"[A-Za-z0-9._%+-]+@[A-Za-z0-9-]+(?:\.[A-Za-z0-9-]+)+";

    /// <summary>
    /// The labels that cards print before each value, Korean on the front and English on the back.
    /// Longer labels come first, so "Mobile" is not read as "M" followed by "obile".
    /// </summary>
    private static readonly (string Name, Regex Labelled, bool IsEmail)[] Items =
    [
        ("MOBILE", Labelled("휴대폰|Mobile|M", PhonePattern), false),
        ("TEL", Labelled("전화|Tel|T", PhonePattern), false),
        ("FAX", Labelled("팩스|Fax|F", PhonePattern), false),
        ("EMAIL", Labelled("이메일|E-mail|Email|E", EmailPattern), true),
    ];

    private readonly Func<string, int, Task<string>>? _ocr;

    /// <summary>
    /// ocr reads an outlined page: the pdf path and the one-based page number give the page's
    /// text. Without it, outlined pages are left unread.
    /// </summary>
    public PdfCardVerifier(Func<string, int, Task<string>>? ocr = null)
    {
        _ocr = ocr;
    }

    public Task<VerificationReport> AnalyzePdfAsync(string pdfPath, OrgGlossary? glossary = null)
        => Task.Run(() => AnalyzeAsync(pdfPath, glossary));

    private async Task<VerificationReport> AnalyzeAsync(string pdfPath, OrgGlossary? glossary)
    {
        var report = new VerificationReport { PdfPath = pdfPath, OrgCheckLabel = glossary?.CompanyName ?? string.Empty };
        var cards = new List<(CardResult Card, bool Thin)>();
        using (var document = PdfDocument.Open(pdfPath))
        {
            report.TotalPages = document.NumberOfPages;
            foreach (var page in document.GetPages())
                cards.Add(await ReadPageAsync(pdfPath, page));
        }
        report.OutlineDetected = cards.Any(page => page.Card.DataKindLabel == OutlineLabel);

        for (var index = 0; index < cards.Count; index += 2)
        {
            var set = new CardSetResult
            {
                SetNumber = index / 2 + 1,
                FrontPageNumber = index + 1,
                // A missing back still shows the page number it should have had.
                BackPageNumber = index + 2,
                FrontCard = cards[index].Card,
                HasOutlineSuspect = cards[index].Thin,
            };
            report.Sets.Add(set);

            if (index + 1 >= cards.Count)
            {
                set.HasMissingBackPage = true;
                set.IsPassed = false;
                continue;
            }

            set.BackCard = cards[index + 1].Card;
            set.HasOutlineSuspect |= cards[index + 1].Thin;
            var front = set.FrontCard.RawText ?? string.Empty;
            var back = set.BackCard.RawText ?? string.Empty;
            foreach (var (name, labelled, isEmail) in Items)
                set.Items.Add(isEmail
                    ? Compare(name, FindEmail(front, labelled), FindEmail(back, labelled), a => a.ToLowerInvariant())
                    : Compare(name, FindPhone(front, labelled), FindPhone(back, labelled), PhoneDigits));
            set.IsPassed = set.Items.All(item => item.Status != CompareStatus.Mismatch);

            glossary?.Apply(set);
        }

        report.TotalSets = report.Sets.Count;
        report.PassedSets = report.Sets.Count(set => set.IsPassed);
        report.FailedSets = report.TotalSets - report.PassedSets;
        return report;
    }

    /// <summary>
    /// Reads the text layer; a page without one is outlined and goes to the OCR function.
    /// Thin is true when what the page gives is empty or too short to hold a card.
    /// </summary>
    private async Task<(CardResult Card, bool Thin)> ReadPageAsync(string pdfPath, Page page)
    {
        var text = ReadTextLayer(page);
        if (text.Length > 0)
            return (new CardResult { RawText = text, DataKindLabel = TextLayerLabel, ExtractionMethod = TextLayerMethod }, IsThin(text));

        var card = new CardResult { DataKindLabel = OutlineLabel, ExtractionMethod = NoReaderMethod };
        if (_ocr != null)
        {
            card.RawText = await _ocr(pdfPath, page.Number);
            card.IsOcrExtracted = true;
            card.ExtractionMethod = OcrMethod;
        }
        return (card, true);
    }

    private static bool IsThin(string text) => text.Count(char.IsLetterOrDigit) < MinTextLayerChars;

    /// <summary>
    /// Words are grouped into rows by their baseline and the rows are read from the top; PdfPig's
    /// Y grows upward. Words of one row are joined with a space, rows with a line break.
    /// </summary>
    private static string ReadTextLayer(Page page)
    {
        var rows = new List<(double Y, List<Word> Words)>();
        foreach (var word in page.GetWords().Where(word => !string.IsNullOrWhiteSpace(word.Text)))
        {
            var y = word.Letters[0].StartBaseLine.Y;
            var row = rows.FirstOrDefault(row => Math.Abs(row.Y - y) < 2.4);
            if (row.Words == null)
                rows.Add((y, [word]));
            else
                row.Words.Add(word);
        }
        return string.Join("\n", rows
            .OrderByDescending(row => row.Y)
            .Select(row => string.Join(" ", row.Words.OrderBy(word => word.BoundingBox.Left).Select(word => word.Text))));
    }

    /// <summary>
    /// A label stands alone (no letter or digit right before it, no letter right after it) and
    /// may be followed by ":", "." or ")". Label and value stay on one line.
    /// </summary>
    private static Regex Labelled(string labels, string value)
        => new($@"(?<![A-Za-z가-힣0-9])(?:{labels})(?![A-Za-z])[ \t]*[.:)]?[ \t]*(?<value>{value})", RegexOptions.IgnoreCase);

    private static string? FindPhone(string text, Regex labelled)
    {
        var match = labelled.Match(text);
        return match.Success ? match.Groups["value"].Value.Trim() : null;
    }

    /// <summary>An address with @ is the e-mail even without a label.</summary>
    private static string? FindEmail(string text, Regex labelled)
    {
        var match = labelled.Match(text);
        if (match.Success) return match.Groups["value"].Value;
        match = Regex.Match(text, EmailPattern);
        return match.Success ? match.Value : null;
    }

    /// <summary>
    /// Only the digits count, with the international form brought home: +82 10-1234-5678 and
    /// +82 (0)2-123-4567 become 01012345678 and 021234567.
    /// </summary>
    private static string PhoneDigits(string value)
    {
        var digits = Regex.Replace(value, @"\D", "");
        if (!value.StartsWith('+') || !digits.StartsWith("82")) return digits;
        var national = digits[2..];
        return national.StartsWith('0') ? national : "0" + national;
    }

    private static CardItemCompareResult Compare(string name, string? front, string? back, Func<string, string> key)
    {
        var item = new CardItemCompareResult
        {
            ItemName = name,
            FrontValue = front ?? string.Empty,
            BackValue = back ?? string.Empty,
            FormattedFrontValue = front == null ? "(미기재)" : Regex.Replace(front, @"\s+", " "),
            FormattedBackValue = back == null ? "(미기재)" : Regex.Replace(back, @"\s+", " "),
        };
        item.Status = (front, back) switch
        {
            (null, null) => CompareStatus.Missing,
            (_, null) => CompareStatus.FrontOnly,
            (null, _) => CompareStatus.BackOnly,
            _ when key(front) == key(back) => CompareStatus.Match,
            _ => CompareStatus.Mismatch,
        };
        if (item.Status == CompareStatus.Mismatch)
            item.DiffDescription = "앞면과 뒷면의 값이 다릅니다";
        return item;
    }
}
