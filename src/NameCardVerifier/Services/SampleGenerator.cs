using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace NameCardVerifier.Services;

/// <summary>
/// Writes the sample test's PDF: four sets of a Korean front and its English back, card sized,
/// with department and title pairs from the built-in zenbevio glossary. The sets show what the
/// verifier reports: set 1 matches everywhere, set 2 has another mobile number on the back, set 3
/// has its fax on the front only and still passes, set 4's English title differs from the
/// glossary.
/// </summary>
public static class SampleGenerator
{
    /// <summary>90 mm by 50 mm in PDF points.</summary>
    private const double CardWidth = 255;
    private const double CardHeight = 142;

    private static readonly (string[] Front, string[] Back)[] Sets =
    [
        (
            ["zenbevio", "홍길동 과장", "운영지원처", "휴대폰 010-1234-5678", "전화 02-123-4567", "팩스 02-123-4568", "이메일 gildong.hong@zenbevio.example"],
            ["zenbevio", "Gildong Hong", "Manager", "General Services Division", "Mobile +82 10-1234-5678", "Tel +82 2-123-4567", "Fax +82 2-123-4568", "E-mail gildong.hong@zenbevio.example"]
        ),
        (
            ["zenbevio", "김철수 처장", "전략기획처", "M 010-2345-6789", "T 02-234-5678", "E cheolsu.kim@zenbevio.example"],
            ["zenbevio", "Cheolsu Kim", "Division Manager", "Strategic Planning Division", "M +82 10-2345-6798", "T +82 2-234-5678", "E cheolsu.kim@zenbevio.example"]
        ),
        (
            ["zenbevio", "이영희 차장", "수급지원처", "휴대폰 010-3456-7890", "전화 02-345-6789", "팩스 02-345-6790", "이메일 younghee.lee@zenbevio.example"],
            ["zenbevio", "Younghee Lee", "General Manager", "Supply & Demand Support Division", "Mobile +82 10-3456-7890", "Tel +82 2-345-6789", "E-mail younghee.lee@zenbevio.example"]
        ),
        (
            ["zenbevio", "박민수 과장", "감사실", "휴대폰 010-4567-8901", "전화 02-456-7890", "이메일 minsu.park@zenbevio.example"],
            ["zenbevio", "Minsu Park", "Senior Manager", "Audit Office", "Mobile +82 10-4567-8901", "Tel +82 2-456-7890", "E-mail minsu.park@zenbevio.example"]
        ),
    ];

    public static void GenerateSamplePdf(string path)
    {
        var fontPath = FindHangulFont() ?? throw new FileNotFoundException(
            "샘플 명함에 쓸 한글 글꼴을 찾지 못했습니다. Windows의 맑은 고딕(malgun.ttf) 또는 " +
            "NanumGothic(fonts-nanum, NanumGothic.ttf)이 필요합니다.");

        var builder = new PdfDocumentBuilder();
        var font = builder.AddTrueTypeFont(File.ReadAllBytes(fontPath));
        foreach (var (front, back) in Sets)
        {
            AddCard(builder, font, front);
            AddCard(builder, font, back);
        }
        File.WriteAllBytes(path, builder.Build());
    }

    /// <summary>Windows' Malgun Gothic first, then Debian's NanumGothic; null when neither is there.</summary>
    private static string? FindHangulFont()
    {
        var windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
        string[] candidates =
        [
            windowsFonts.Length > 0 ? Path.Combine(windowsFonts, "malgun.ttf") : string.Empty,
            "/usr/share/fonts/truetype/nanum/NanumGothic.ttf",
        ];
        return candidates.FirstOrDefault(candidate => candidate.Length > 0 && File.Exists(candidate));
    }

    /// <summary>The second line, the name, is printed larger; each line sits below the last.</summary>
    private static void AddCard(PdfDocumentBuilder builder, PdfDocumentBuilder.AddedFont font, string[] lines)
    {
        var page = builder.AddPage(CardWidth, CardHeight);
        var y = CardHeight - 18;
        for (var index = 0; index < lines.Length; index++)
        {
            var size = index == 1 ? 11 : 7;
            page.AddText(lines[index], size, new PdfPoint(16, y), font);
            y -= size + 4;
        }
    }
}
