/*
 * Reads text from one page of a PDF with Windows OCR and tries to make sure an email address
 * survives in the result. ExtractTextFromPdfPageAsync renders the whole page, joins the recognized
 * lines and repairs misread '@' signs. If no address with a dotted domain appears, it re-renders
 * padded crops around words that look like broken addresses, and then bottom bands of the page,
 * and splices the first address found back into the text. Each rendering helper reopens the page
 * from the same PdfDocument and uses the one engine cached by GetOcrEngine under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Data.Pdf;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;

namespace NameCardVerifierWpf.Services
{
    public static class WinRtOcrHelper
    {
        /// <summary>
        /// Shared by every call once created. It stays null when no engine could be made, so each
        /// later call tries creation again.
        /// </summary>
        private static OcrEngine _cachedEngine;
        private static readonly object _lock = new object();
        /// <summary>
        /// Accepts an address from a crop or band and marks words that already look whole. Its
        /// local part may begin with '.', '_', '+' or '-'.
        /// </summary>
        private static readonly Regex EmailRegex = new Regex(
            @"[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\.[a-zA-Z0-9-.]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Stricter test for whether the full-page text already holds an address: the first
        /// character must be a letter or digit, and the domain still needs a dot.
        /// </summary>
        private static readonly Regex RecognizedAddressRegex = new Regex(
            @"[A-Za-z0-9][A-Za-z0-9._+-]*@[A-Za-z0-9-]+\.[A-Za-z0-9.-]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Tried in order for each suspect word until one crop yields an address. Padding is added
        /// on each side of the word's box, in page units, and Width is the rendered pixel width of
        /// the crop.
        /// </summary>
        private static readonly (double Padding, uint Width)[] EmailCropAttempts =
        {
            (4, 800), (4, 1200), (6, 800), (6, 700), (2, 900), (3, 760)
        };

        /// <summary>
        /// Holding the lock for the whole check-and-create means concurrent first calls build only
        /// one engine.
        /// </summary>
        public static OcrEngine GetOcrEngine()
        {
            lock (_lock)
            {
                if (_cachedEngine != null) return _cachedEngine;

                var engine = OcrEngine.TryCreateFromUserProfileLanguages();
                // A user-profile engine whose language tag does not start with "ko" is replaced by
                // a Korean engine when Korean is supported. If Korean is not supported, the
                // profile engine is kept as it is.
                if (engine == null || !engine.RecognizerLanguage.LanguageTag.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
                {
                    var koLang = new Language("ko");
                    if (OcrEngine.IsLanguageSupported(koLang))
                        engine = OcrEngine.TryCreateFromLanguage(koLang);
                }

                // en-US is tried only when neither the profile languages nor Korean gave an
                // engine.
                if (engine == null)
                {
                    var enLang = new Language("en-US");
                    if (OcrEngine.IsLanguageSupported(enLang))
                        engine = OcrEngine.TryCreateFromLanguage(enLang);
                }

                _cachedEngine = engine;
                return _cachedEngine;
            }
        }

        /// <summary>
        /// Renders a PDF page and extracts text using WinRT OCR.
        /// </summary>
        public static async Task<string> ExtractTextFromPdfPageAsync(string pdfPath, int pageNumberOneBased)
        {
            try
            {
                var fullPath = Path.GetFullPath(pdfPath);
                if (!File.Exists(fullPath))
                    return string.Empty;

                var engine = GetOcrEngine();
                // A null engine raises the one exception type that the catch below lets through.
                if (engine == null)
                    throw new InvalidOperationException("Windows OCR 엔진을 초기화할 수 없습니다. Windows 설정의 언어 팩(한국어/영어)을 확인하세요.");

                var file = await StorageFile.GetFileFromPathAsync(fullPath);
                var pdfDoc = await PdfDocument.LoadFromFileAsync(file);
                // A page number of 0 or less wraps to a large uint in the default unchecked
                // context, so the range check below also returns an empty string for it.
                var pageIndex = (uint)(pageNumberOneBased - 1);
                if (pageIndex >= pdfDoc.PageCount)
                    return string.Empty;

                using var page = pdfDoc.GetPage(pageIndex);
                // Each page unit becomes 6.25 pixels, so a page 100 wide renders 625 pixels wide.
                // RecoverBrokenEmailAsync later uses this pixel size to map word boxes back to
                // page units.
                var renderScale = 6.25;
                var renderOptions = new PdfPageRenderOptions
                {
                    DestinationWidth = (uint)Math.Round(page.Size.Width * renderScale),
                    DestinationHeight = (uint)Math.Round(page.Size.Height * renderScale)
                };

                using var stream = new InMemoryRandomAccessStream();
                await page.RenderToStreamAsync(stream, renderOptions);

                var decoder = await BitmapDecoder.CreateAsync(stream);
                var bitmap = await decoder.GetSoftwareBitmapAsync();

                // The decoded bitmap is brought to Bgra8 with premultiplied alpha before
                // recognition, and each render helper repeats this step.
                if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || bitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
                {
                    bitmap = SoftwareBitmap.Convert(bitmap,
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Premultiplied);
                }
                var result = await engine.RecognizeAsync(bitmap);
                if (result is null || result.Lines is null || result.Lines.Count == 0)
                    return string.Empty;

                var sb = new StringBuilder();
                foreach (var line in result.Lines)
                {
                    // AppendLine ends each line with Environment.NewLine, while the later splice
                    // steps add or rejoin lines with "\n", so the returned text may mix both
                    // endings.
                    sb.AppendLine(line.Text);
                }

                var fullText = RepairOcrEmails(sb.ToString());
                // An address counts only with a dot in its domain, so one whose ending was cut off
                // or whose dot was dropped goes on to both recovery steps.
                if (!HasRecognizedAddress(fullText))
                {
                    // Passes the full-page result so crops can be aimed at the words OCR already
                    // found, with the bitmap size used to convert their pixel boxes.
                    var brokenEmail = await RecoverBrokenEmailAsync(engine, pdfDoc, pageIndex, page.Size.Width, page.Size.Height,
                        bitmap.PixelWidth, bitmap.PixelHeight, result);
                    if (brokenEmail is { } recovered)
                        fullText = ReplaceBrokenEmailToken(fullText, recovered.Word, recovered.Email);
                }

                if (HasRecognizedAddress(fullText)) return fullText;

                // Render the lower band of the page separately to recover the email line.
                foreach (var topRatio in new[] { 0.80, 0.86 })
                {
                    // 0.80 renders the bottom 20 percent of the page and 0.86 the bottom 14
                    // percent. The second band is tried only when the first gives no address.
                    var bandText = await RecognizeBandAsync(engine, pdfDoc, pageIndex, topRatio);
                    if (!string.IsNullOrWhiteSpace(bandText))
                    {
                        var repairedBand = RepairOcrEmails(bandText);
                        // The band is judged by the looser EmailRegex, unlike the full-page check
                        // above.
                        if (EmailRegex.IsMatch(repairedBand))
                        {
                            fullText = ReplaceEmailLine(fullText, repairedBand);
                            break;
                        }
                    }
                }

                return fullText;
            }
            catch (Exception ex) when (ex is not InvalidOperationException)
            {
                // Any other failure ends here as an empty string. The missing-engine exception
                // above goes on to the caller, which shows its message.
                return string.Empty;
            }
        }

        private static bool HasRecognizedAddress(string text) => RecognizedAddressRegex.IsMatch(text);

        private static string RepairOcrEmails(string text)
        {
            // Replace a misread '@' between an email-like local part and a valid-looking domain.
            return Regex.Replace(text,
                @"([A-Za-z0-9._+-]{2,})([^\sA-Za-z0-9@._+-])([A-Za-z][A-Za-z0-9.-]*\.[A-Za-z]{2,})",
                "$1@$3");
        }

        /// <summary>The first address read from a crop, with the OCR word it was read for.</summary>
        private static async Task<(string Email, string Word)?> RecoverBrokenEmailAsync(
            OcrEngine engine,
            PdfDocument pdfDoc,
            uint pageIndex,
            double pageWidth,
            double pageHeight,
            int bitmapWidth,
            int bitmapHeight,
            OcrResult ocrResult)
        {
            // Zero bitmap dimensions would make the scale division meaningless, so recovery gives
            // up at once.
            if (ocrResult.Lines is null || bitmapWidth <= 0 || bitmapHeight <= 0) return null;
            // Converts bitmap pixels back to page units. With a page 100 wide rendered at 625
            // pixels, scaleX is 0.16, so a word at X=500 starts at 80 units, and with padding 4
            // the crop starts at 76.
            var scaleX = pageWidth / bitmapWidth;
            var scaleY = pageHeight / bitmapHeight;

            foreach (var line in ocrResult.Lines)
            {
                foreach (var word in line.Words)
                {
                    if (!LooksLikeBrokenEmail(word.Text)) continue;

                    var wordPx = word.BoundingRect;
                    foreach (var attempt in EmailCropAttempts)
                    {
                        var padding = attempt.Padding;
                        var x = Math.Max(0, wordPx.X * scaleX - padding);
                        var y = Math.Max(0, wordPx.Y * scaleY - padding);
                        var width = wordPx.Width * scaleX + padding * 2;
                        var height = wordPx.Height * scaleY + padding * 2;
                        // A crop that begins past the page edge is skipped, and one that runs over
                        // the edge is clipped to the page below.
                        if (x >= pageWidth || y >= pageHeight) continue;

                        width = Math.Min(width, pageWidth - x);
                        height = Math.Min(height, pageHeight - y);
                        if (width < 1 || height < 1) continue;

                        var crop = await RecognizeSourceRectAsync(engine, pdfDoc, pageIndex, x, y, width, height, attempt.Width);
                        var match = EmailRegex.Match(RepairOcrEmails(crop));
                        // The word text is returned with the address so the caller can find and
                        // replace that exact token.
                        if (match.Success) return (match.Value, word.Text);
                    }
                }
            }

            return null;
        }

        private static bool LooksLikeBrokenEmail(string word)
        {
            // Blank words and words that already match EmailRegex are not treated as broken.
            if (string.IsNullOrWhiteSpace(word) || EmailRegex.IsMatch(word)) return false;
            // A word qualifies if it holds '@' or has one of the listed suffixes followed by a
            // word boundary. The \b means ".com" matches in "host.com" but not in "host.commerce".
            return word.Contains('@') || Regex.IsMatch(word, @"\.(edu|com|net|org|kr|ac)\b", RegexOptions.IgnoreCase);
        }

        private static string ReplaceBrokenEmailToken(string fullText, string brokenWord, string email)
        {
            // The recovered word's first ordinal occurrence anywhere in the text is replaced. The
            // text has already been through the '@' repair, so the word may no longer appear
            // verbatim; the address is then appended as its own E line.
            var index = fullText.IndexOf(brokenWord, StringComparison.Ordinal);
            // Remove followed by Insert at the same index replaces just that one occurrence.
            if (index >= 0) return fullText.Remove(index, brokenWord.Length).Insert(index, email);

            return fullText + "\nE " + email;
        }

        private static async Task<string> RecognizeSourceRectAsync(
            OcrEngine engine,
            PdfDocument pdfDoc,
            uint pageIndex,
            double x,
            double y,
            double width,
            double height,
            uint destinationWidth)
        {
            // Each call opens and disposes its own page object, so crops can be rendered while the
            // caller still holds the full-page one.
            using var page = pdfDoc.GetPage(pageIndex);
            // Only the width is fixed, so the rendered height follows the crop's own aspect ratio.
            var renderOptions = new PdfPageRenderOptions
            {
                SourceRect = new Rect(x, y, width, height),
                DestinationWidth = destinationWidth
            };

            using var stream = new InMemoryRandomAccessStream();
            await page.RenderToStreamAsync(stream, renderOptions);

            var decoder = await BitmapDecoder.CreateAsync(stream);
            var bitmap = await decoder.GetSoftwareBitmapAsync();
            if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || bitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
            {
                bitmap = SoftwareBitmap.Convert(bitmap,
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Premultiplied);
            }
            var result = await engine.RecognizeAsync(bitmap);
            if (result?.Lines is null || result.Lines.Count == 0) return string.Empty;

            var sb = new StringBuilder();
            foreach (var line in result.Lines) sb.AppendLine(line.Text);
            return sb.ToString();
        }

        private static string ReplaceEmailLine(string fullText, string bandText)
        {
            // Only the first address in the band is used.
            var match = EmailRegex.Match(bandText);
            if (!match.Success) return fullText;

            // Splitting on both "\r\n" and "\n" handles text built with AppendLine as well as
            // lines appended with "\n", and the rejoin below uses "\n" throughout.
            var lines = new List<string>(fullText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
            var replaced = false;
            for (var i = 0; i < lines.Count; i++)
            {
                var trimmed = lines[i].TrimStart();
                // The first line starting with "E ", "E-mail" or "Email", in any case, is taken as
                // the email line and is replaced whole by "E " and the address. Without such a
                // line, the address is added as a new last line.
                if (trimmed.StartsWith("E ", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.StartsWith("E-mail", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.StartsWith("Email", StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = "E " + match.Value;
                    replaced = true;
                    break;
                }
            }
            if (!replaced) lines.Add("E " + match.Value);
            return string.Join("\n", lines);
        }

        private static async Task<string> RecognizeBandAsync(OcrEngine engine, PdfDocument pdfDoc, uint pageIndex, double topRatio)
        {
            using var page = pdfDoc.GetPage(pageIndex);
            var width = page.Size.Width;
            var height = page.Size.Height;
            // With a page 800 high and topRatio 0.80, clipY is 640 and the band covers the last
            // 160 units. Math.Max keeps the source height at least 1.
            var clipY = height * topRatio;
            // The band is rendered at the full page width with a larger factor than the full-page
            // render, so a page 100 wide gives 972 pixels and the band's text gets more pixels per
            // page unit.
            var renderOptions = new PdfPageRenderOptions
            {
                SourceRect = new Rect(0, clipY, width, Math.Max(1, height - clipY)),
                DestinationWidth = (uint)Math.Round(width * 9.722222222222221)
            };

            using var stream = new InMemoryRandomAccessStream();
            await page.RenderToStreamAsync(stream, renderOptions);

            var decoder = await BitmapDecoder.CreateAsync(stream);
            var bitmap = await decoder.GetSoftwareBitmapAsync();

            if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || bitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
            {
                bitmap = SoftwareBitmap.Convert(bitmap,
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Premultiplied);
            }

            var result = await engine.RecognizeAsync(bitmap);
            if (result?.Lines is null || result.Lines.Count == 0) return string.Empty;
            var sb = new StringBuilder();
            foreach (var line in result.Lines) sb.AppendLine(line.Text);
            return sb.ToString();
        }
    }
}
