using System.Runtime.CompilerServices;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

// OrgGlossary's company list is one static list that some tests change.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NameCardVerifier.Tests;

/// <summary>Writes card-sized PDFs for the tests, with Debian's fonts-nanum for the Hangul.</summary>
internal static class CardPdf
{
    public const string FontPath = "/usr/share/fonts/truetype/nanum/NanumGothic.ttf";

    /// <summary>
    /// Keeps OrgGlossary away from the real user's LocalApplicationData: on Linux that folder
    /// follows XDG_DATA_HOME, which points at a fresh temporary folder before any test runs.
    /// </summary>
    [ModuleInitializer]
    internal static void IsolateUserData()
        => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("ncv-data").FullName);

    public static string TempPath(string extension)
        => Path.Combine(Directory.CreateTempSubdirectory("ncv").FullName, "cards" + extension);

    /// <summary>
    /// Each page is a list of lines, written from the top. A page with no lines has no text
    /// layer, only a drawn shape, as an outlined page.
    /// </summary>
    public static string Write(params string[][] pages)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddTrueTypeFont(File.ReadAllBytes(FontPath));
        foreach (var lines in pages)
        {
            var page = builder.AddPage(255, 142);
            if (lines.Length == 0) page.DrawRectangle(new PdfPoint(20, 40), 120, 30, 1, fill: true);
            for (var i = 0; i < lines.Length; i++)
                page.AddText(lines[i], 8, new PdfPoint(15, 122 - i * 12), font);
        }
        var path = TempPath(".pdf");
        File.WriteAllBytes(path, builder.Build());
        return path;
    }
}
