/*
 * Collects PDF paths from the command line, drag and drop and a file dialog into one observable
 * list that the file list box shows. It then analyzes each file in list order with a shared
 * PdfCardVerifier and marks each row pass or fail with a data-kind badge. When the run ends, it
 * sums the reports into the dashboard and rebuilds the rich-text log. The remove button and the
 * running loop share _verifying and _verifyIndex so the list can shrink safely between awaits. The
 * log can be opened enlarged in a viewer or copied as text, and theme, menu and keyboard handlers
 * sit beside these.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Media;
using NameCardVerifier.Models;
using NameCardVerifier.Services;
using NameCardVerifierWpf.Models;
using NameCardVerifierWpf.Services;

namespace NameCardVerifierWpf
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set after the log viewer closes if F2 is still held down, and cleared on F2 key-up.
        /// While it is true, an F2 press is swallowed and does not reopen the viewer.
        /// </summary>
        private bool _suppressF2;
        /// <summary>True while a verification run is going: start and clear-all stay disabled.</summary>
        private bool _verifying;
        /// <summary>The list index the run is on; removing a file at or before it moves it back one.</summary>
        private int _verifyIndex;
        /// <summary>
        /// Bound to FileListBox, and its order is the verification order. Entries hold full paths,
        /// which are compared case-insensitively to reject duplicates.
        /// </summary>
        private readonly ObservableCollection<PdfFileItem> _fileItems = new();
        /// <summary>
        /// The page OCR routine is handed in as a delegate. This single instance serves every file
        /// of every run.
        /// </summary>
        private readonly PdfCardVerifier _verifier = new(WinRtOcrHelper.ExtractTextFromPdfPageAsync);

        public MainWindow()
        {
            // Must run first: the named controls used below are null until the XAML is loaded.
            InitializeComponent();
            ThemeManager.Attach(this);
            // Keeps the theme icons and tooltip in step with later theme changes.
            ThemeManager.Changed += (_, _) => UpdateThemeButton();
            // Called directly once so the button matches the theme already current at startup.
            UpdateThemeButton();
            FileListBox.ItemsSource = _fileItems;
            CmbCompany.ItemsSource = OrgGlossary.All;
            CmbCompany.DisplayMemberPath = "CompanyName";
            // The first company is preselected so that turning on the org check has a glossary
            // ready.
            CmbCompany.SelectedIndex = 0;
            // With an empty list this shows the empty notice and disables start and clear-all.
            UpdateFileListVisibility();
            ResetDashboard();
            // Command-line files are added only once the window is on screen, so the status bar
            // update happens on a live window.
            Loaded += MainWindow_Loaded;
        }

        // =========================================================================
        // 메인 윈도우가 화면에 올라온 뒤(Loaded) 커맨드라인 인자로 받은
        // PDF 경로를 대기 목록에 넣는다.
        // =========================================================================
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Element 0 is the program's own path, so real arguments start at index 1 and a length
            // of 1 means none were given.
            var args = Environment.GetCommandLineArgs();
            if (args.Length <= 1) return;

            var paths = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                // Strips surrounding double or single quotes, e.g. "'card.pdf'" becomes card.pdf.
                string p = args[i].Trim('"', '\'');
                // Missing files and non-PDF files are dropped here silently. Because of this,
                // AddPdfFiles never raises its unsupported-format dialog for command-line input.
                if (File.Exists(p) && Path.GetExtension(p).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    paths.Add(p);
            }
            if (paths.Count > 0) AddPdfFiles(paths);
        }

        // =========================================================================
        // 이벤트 핸들러 - 드래그 앤 드롭 (다중 파일)
        // =========================================================================
        private void Window_PreviewDragEnter(object sender, DragEventArgs e) => HandleDragOver(e);
        /// <summary>
        /// Enter and over share one handler. These are preview (tunneling) events, so the window
        /// reacts before any child control handles the drag.
        /// </summary>
        private void Window_PreviewDragOver(object sender, DragEventArgs e) => HandleDragOver(e);
        
        /// <summary>
        /// Restores the normal drop-zone colours when the drag leaves without dropping.
        /// </summary>
        private void Window_DragLeave(object sender, DragEventArgs e)
        {
            DropZone.Background = ThemeBrushes.DropZoneBackground;
            DropZone.BorderBrush = ThemeBrushes.DropZoneBorder;
        }

        private void HandleDragOver(DragEventArgs e)
        {
            // Only file drops are accepted. Any other data gets the None effect and is not marked
            // handled, and the hover colours are not applied.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
                DropZone.Background = ThemeBrushes.DropZoneHoverBackground;
                DropZone.BorderBrush = ThemeBrushes.DropZoneHoverBorder;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            // Colours are reset before the data is checked, so the hover look ends even if the
            // drop is ignored.
            DropZone.Background = ThemeBrushes.DropZoneBackground;
            DropZone.BorderBrush = ThemeBrushes.DropZoneBorder;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of full paths. Filtering by type and duplicates is
                // left to AddPdfFiles.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop)!;
                if (files != null && files.Length > 0)
                {
                    AddPdfFiles(files);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Clicking the drop zone opens the same picker as the browse button.
        /// </summary>
        private void DropZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrowseFile();
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            BrowseFile();
        }

        private void BrowseFile()
        {
            // The "all files" filter lets other types be picked. AddPdfFiles then rejects them and
            // shows the format dialog.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "검수할 양면 명함 PDF 파일 선택 (다중 선택 가능)",
                Filter = "PDF 명함 파일 (*.pdf)|*.pdf|모든 파일 (*.*)|*.*",
                Multiselect = true
            };

            // ShowDialog returns a nullable bool; only an explicit true (OK) adds the chosen
            // files.
            if (openFileDialog.ShowDialog() == true)
            {
                AddPdfFiles(openFileDialog.FileNames);
            }
        }

        /// <summary>
        /// 전달된 파일 경로 목록을 대기 목록에 추가한다.
        /// 없는 파일은 무시하고, 이미 있는 파일·PDF가 아닌 파일은 건너뛴다.
        /// </summary>
        private void AddPdfFiles(IEnumerable<string> paths)
        {
            // These three counters decide which single message is shown once the loop is done.
            int added = 0;
            int duplicates = 0;
            int unsupported = 0;

            foreach (string raw in paths)
            {
                // Normalizing to a full path lets relative and absolute spellings of one file be
                // seen as duplicates.
                string path = Path.GetFullPath(raw);
                // Files that do not exist are skipped without being counted. If every input is
                // missing, the status bar is left unchanged.
                if (!File.Exists(path)) continue;

                // Case-insensitive, so "CARD.PDF" is accepted.
                if (!Path.GetExtension(path).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    unsupported++;
                    continue;
                }

                // Each accepted file joins the list at once, so the same file given twice in one
                // batch is also counted as a duplicate.
                if (_fileItems.Any(f => f.FilePath.Equals(path, StringComparison.OrdinalIgnoreCase)))
                {
                    duplicates++;
                    continue;
                }

                // A new row starts with the waiting colour. Its status text is set only when a run
                // begins.
                _fileItems.Add(new PdfFileItem
                {
                    FilePath = path,
                    StatusBrush = ThemeBrushes.StatusWaiting
                });
                added++;
            }

            UpdateFileListVisibility();
            // Any addition takes priority over skipped files. For example, 2 added, 1 duplicate
            // and 1 .docx shows only "2 added". Duplicates alone give a status note, and any
            // unsupported file with nothing added gives the dialog.
            if (added > 0)
            {
                TxtStatusBar.Text = $"{added}개 파일이 목록에 추가되었습니다. (총 {_fileItems.Count}개)";
            }
            else if (duplicates > 0 && unsupported == 0)
            {
                TxtStatusBar.Text = "이미 목록에 등록되어 있는 파일입니다.";
            }
            else if (unsupported > 0)
            {
                AppDialogWindow.Show(this, "파일 형식", "PDF 파일만 목록에 넣을 수 있습니다.",
                    "다른 형식의 파일은 추가되지 않았습니다.");
            }
        }

        /// <summary>
        /// Switches between the empty notice and the list, and relabels the start button with the
        /// file count.
        /// </summary>
        private void UpdateFileListVisibility()
        {
            int count = _fileItems.Count;
            TxtFileCount.Text = $"{count}개";

            if (count == 0)
            {
                EmptyNoticePanel.Visibility = Visibility.Visible;
                FileListBox.Visibility = Visibility.Collapsed;
                TxtAddMoreHint.Visibility = Visibility.Collapsed;
                BtnClearAllFiles.IsEnabled = false;
                BtnStartVerify.Content = "🔍 검수 시작";
                BtnStartVerify.IsEnabled = false;
            }
            else
            {
                EmptyNoticePanel.Visibility = Visibility.Collapsed;
                FileListBox.Visibility = Visibility.Visible;
                TxtAddMoreHint.Visibility = Visibility.Visible;
                // While a run is active, removing rows refreshes this view but keeps start and
                // clear-all disabled.
                BtnClearAllFiles.IsEnabled = !_verifying;
                BtnStartVerify.Content = count == 1 ? "🔍 검수 시작 (1개 파일)" : $"🔍 전체 검수 시작 ({count}개 파일)";
                BtnStartVerify.IsEnabled = !_verifying;
            }
        }

        private void BtnRemoveFileItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is PdfFileItem item)
            {
                // The index must be read before Remove. The loop adds one to _verifyIndex after
                // each await, so removing a row at or before it shifts the next file down one
                // place. Example: the run is on index 2 and the user removes index 0, so
                // _verifyIndex becomes 1 and the loop's next step lands on 2, the file that was at
                // 3. Removing the file being analyzed works the same way; its report is written to
                // the detached item.
                if (_verifying && _fileItems.IndexOf(item) <= _verifyIndex) _verifyIndex--;
                _fileItems.Remove(item);
                UpdateFileListVisibility();
                TxtStatusBar.Text = $"'{item.FileName}' 파일이 목록에서 삭제되었습니다.";
            }
        }

        private void BtnClearAllFiles_Click(object sender, RoutedEventArgs e)
        {
            // With nothing listed, no confirmation is shown.
            if (_fileItems.Count == 0) return;

            if (AppDialogWindow.Show(this, "모든 목록 삭제", $"등록된 {_fileItems.Count}개 파일을 목록에서 모두 삭제할까요?",
                yesNo: true, confirmText: "삭제", cancelText: "취소"))
            {
                // Clearing also resets the dashboard and log, so no results remain for files that
                // are gone.
                _fileItems.Clear();
                UpdateFileListVisibility();
                ResetDashboard();
                RtbLog.Document = new FlowDocument();
                TxtStatusBar.Text = "모든 파일 목록이 삭제되었습니다.";
            }
        }

        private async void BtnStartVerify_Click(object sender, RoutedEventArgs e)
        {
            // Guards against an empty list, which can happen when the sample button calls this
            // handler.
            if (_fileItems.Count == 0)
            {
                AppDialogWindow.Show(this, "파일 없음", "검수할 PDF 파일이 목록에 없습니다.",
                    "파일을 끌어다 놓거나 파일 추가로 넣어 주세요.");
                return;
            }

            // Set before the first await, so the remove handler adjusts the index from the first
            // file on.
            _verifying = true;
            BtnStartVerify.IsEnabled = false;
            BtnClearAllFiles.IsEnabled = false;
            TxtLogStatus.Text = "검수 진행 중...";
            TxtStatusBar.Text = $"총 {_fileItems.Count}개 파일 검수를 시작합니다...";

            // One report per analyzed file, in the order processed, for the dashboard and log at
            // the end.
            List<VerificationReport> allReports = new List<VerificationReport>();

            try
            {
                // Every row is reset first so results from an earlier run do not linger.
                foreach (var item in _fileItems)
                {
                    item.StatusText = "대기 중";
                    item.StatusBrush = ThemeBrushes.StatusWaiting;
                }

                // An index loop is used instead of foreach because rows may be removed while
                // AnalyzePdfAsync is awaited. The count is re-read on each pass, and the index is
                // a field shared with the remove handler.
                for (_verifyIndex = 0; _verifyIndex < _fileItems.Count; _verifyIndex++)
                {
                    var item = _fileItems[_verifyIndex];
                    item.StatusText = "검수 중...";
                    item.StatusBrush = ThemeBrushes.StatusRunning;
                    // Hides the previous badge until this file's report is in.
                    item.DataKindVisibility = Visibility.Collapsed;
                    TxtStatusBar.Text = $"[{_verifyIndex + 1}/{_fileItems.Count}] 검수 분석 중: {item.FileName}...";

                    // The glossary is read for each file, so changing the checkbox or company
                    // during a run affects the files still to come.
                    VerificationReport report = await _verifier.AnalyzePdfAsync(item.FilePath, SelectedOrgGlossary());

                    // The report is kept on the row as well as collected below.
                    item.Report = report;

                    if (report.IsAllPassed)
                    {
                        item.StatusText = "✅ 일치 (PASS)";
                        item.StatusBrush = ThemeBrushes.StatusPass;
                    }
                    else
                    {
                        item.StatusText = "❌ 불일치 (FAIL)";
                        item.StatusBrush = ThemeBrushes.StatusFail;
                    }
                    // Set after the verdict, from the same report.
                    ApplyDataKindBadge(item, report);

                    allReports.Add(report);
                }

                // Dashboard and log are built only after every file is done; nothing is shown for
                // files part-way through.
                UpdateMultiDashboard(allReports);
                RenderMultiReportLog(allReports);

                bool allPassed = allReports.All(r => r.IsAllPassed);
                TxtLogStatus.Text = allPassed ? "검수 완료: 전체 파일 일치 (PASS)" : "검수 완료: 불일치 파일 발견 (FAIL)";
                TxtStatusBar.Text = $"검수 완료: 총 {_fileItems.Count}개 파일 중 {allReports.Count(r => r.IsAllPassed)}개 통과, {allReports.Count(r => !r.IsAllPassed)}개 실패";
            }
            catch (Exception ex)
            {
                AppDialogWindow.Show(this, "검수 오류", "검수 중 오류가 발생했습니다.", ex.Message);
                TxtLogStatus.Text = "검수 실패";
                TxtStatusBar.Text = "오류 발생: " + ex.Message;
            }
            finally
            {
                // Clearing the flag stops the remove handler from shifting the index and lets a
                // new run or clear-all begin.
                _verifying = false;
                BtnStartVerify.IsEnabled = true;
                BtnClearAllFiles.IsEnabled = true;
            }
        }

        private async void BtnSampleTest_Click(object sender, RoutedEventArgs e)
        {
            // During a run the sample would be rewritten while it may be read, and a second run
            // would start over the same list.
            if (_verifying) return;
            try
            {
                // The Samples folder sits beside the executable. CreateDirectory does nothing if
                // it already exists.
                string samplesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples");
                Directory.CreateDirectory(samplesDir);
                string samplePath = Path.Combine(samplesDir, "SampleCards_4Sets.pdf");

                // The sample PDF is written again on every click.
                SampleGenerator.GenerateSamplePdf(samplePath);

                // If the sample is already listed it counts as a duplicate, so the list keeps one
                // entry.
                AddPdfFiles(new[] { samplePath });
                // Starts a run over the whole list, not just the sample. The async handler returns
                // at its first await, and its own try block handles errors from the run.
                BtnStartVerify_Click(sender, e);
            }
            catch (Exception ex)
            {
                AppDialogWindow.Show(this, "샘플 생성", "샘플 파일을 만들지 못했습니다.", ex.Message);
            }
        }

        /// <summary>
        /// Sums set counts across all reports. For example, files with 3 sets (1 failed) and 1 set
        /// (0 failed) give 4 total, 3 passed, 1 failed, shown as "FAIL (1세트 오류)".
        /// </summary>
        private void UpdateMultiDashboard(List<VerificationReport> reports)
        {
            int totalSets = reports.Sum(r => r.TotalSets);
            int passedSets = reports.Sum(r => r.PassedSets);
            int failedSets = reports.Sum(r => r.FailedSets);

            TxtTotalSets.Text = $"{totalSets} 세트";
            TxtPassedSets.Text = $"{passedSets} 세트";
            TxtFailedSets.Text = $"{failedSets} 세트";

            // Zero sets gives the no-pages verdict. It is checked first so that an empty result is
            // not reported as ALL PASS.
            if (totalSets == 0)
            {
                TxtFinalVerdict.Text = "페이지 없음";
                TxtFinalVerdict.Foreground = ThemeBrushes.TextMuted;
            }
            else if (failedSets == 0)
            {
                TxtFinalVerdict.Text = "🎉 ALL PASS (인쇄 가능)";
                TxtFinalVerdict.Foreground = ThemeBrushes.Success;
            }
            else
            {
                TxtFinalVerdict.Text = $"🚨 FAIL ({failedSets}세트 오류)";
                TxtFinalVerdict.Foreground = ThemeBrushes.Error;
            }
        }

        /// <summary>
        /// Resets counts, verdict and log status only. Callers that also want the log text gone
        /// replace RtbLog.Document themselves.
        /// </summary>
        private void ResetDashboard()
        {
            TxtTotalSets.Text = "0 세트";
            TxtPassedSets.Text = "0 세트";
            TxtFailedSets.Text = "0 세트";
            TxtFinalVerdict.Text = "대기 중";
            TxtFinalVerdict.Foreground = ThemeBrushes.TextMuted;
            TxtLogStatus.Text = "준비 완료";
        }

        /// <summary>
        /// PDF가 글자 본문인지·아웃라인인지를 파일 목록의 종류 뱃지로 표시한다.
        /// </summary>
        private static void ApplyDataKindBadge(PdfFileItem item, VerificationReport report)
        {
            string label = DescribeDataKind(report);
            item.DataKindText = label;
            // An empty label (no card carried a data-kind label) hides the badge.
            item.DataKindVisibility = string.IsNullOrEmpty(label) ? Visibility.Collapsed : Visibility.Visible;

            // These substring tests match the labels DescribeDataKind returns: "글자+아웃라인" contains
            // both words and gets the mixed colours. An empty label falls through to the text
            // colours while staying hidden.
            bool outline = label.Contains("아웃라인");
            bool text = label.Contains("글자");
            if (outline && text)
            {
                item.DataKindBrush = ThemeBrushes.KindMixedForeground;
                item.DataKindBackground = ThemeBrushes.KindMixedBackground;
            }
            else if (outline)
            {
                item.DataKindBrush = ThemeBrushes.KindOutlineForeground;
                item.DataKindBackground = ThemeBrushes.KindOutlineBackground;
            }
            else
            {
                item.DataKindBrush = ThemeBrushes.KindTextForeground;
                item.DataKindBackground = ThemeBrushes.KindTextBackground;
            }
        }

        /// <summary>
        /// 검수 리포트에서 앞·뒷면 PDF의 데이터 종류를 요약한다 — 모두 아웃라인이면
        /// "아웃라인 PDF", 모두 글자면 "글자 PDF", 섞여 있으면 둘 다 표시.
        /// </summary>
        private static string DescribeDataKind(VerificationReport report)
        {
            var labels = new List<string>();
            foreach (var set in report.Sets)
            {
                if (!string.IsNullOrWhiteSpace(set.FrontCard.DataKindLabel))
                    labels.Add(set.FrontCard.DataKindLabel!);
                // When the set has no back page, its back card is not consulted.
                if (!set.HasMissingBackPage && !string.IsNullOrWhiteSpace(set.BackCard.DataKindLabel))
                    labels.Add(set.BackCard.DataKindLabel!);
            }
            // No labels at all returns empty, which hides the badge.
            if (labels.Count == 0) return string.Empty;

            // A single label containing 아웃라인 among others containing 글자 is enough to yield the
            // combined label.
            bool outline = labels.Any(label => label.Contains("아웃라인"));
            bool text = labels.Any(label => label.Contains("글자"));
            if (outline && text) return "글자+아웃라인";
            if (outline) return "아웃라인 PDF";
            return "글자 PDF";
        }

        /// <summary>
        /// Builds a new document that replaces any earlier log. It has a master heading, then per
        /// file a heading followed by one paragraph per set, then a footer with totals.
        /// </summary>
        private void RenderMultiReportLog(List<VerificationReport> reports)
        {
            // Document-wide font and size. Many runs set their own FontSize, which the enlarged
            // viewer later scales.
            FlowDocument flowDoc = new FlowDocument
            {
                PagePadding = new Thickness(0),
                FontFamily = new FontFamily("Consolas, Malgun Gothic"),
                FontSize = 13
            };

            Paragraph masterHeading = new Paragraph();
            masterHeading.Inlines.Add(new Run("========================================================================================\n") { Foreground = ThemeBrushes.LogRule });
            masterHeading.Inlines.Add(new Run($"  📇 다중 명함 데이터 정합성 검수 종합 보고서 (총 {reports.Count}개 파일 검수 완료)\n")
            {
                FontWeight = FontWeights.Bold,
                Foreground = ThemeBrushes.LogAccent,
                FontSize = 14
            });
            masterHeading.Inlines.Add(new Run("========================================================================================\n") { Foreground = ThemeBrushes.LogRule });
            flowDoc.Blocks.Add(masterHeading);

            for (int idx = 0; idx < reports.Count; idx++)
            {
                var report = reports[idx];

                Paragraph fileHeading = new Paragraph();
                fileHeading.Margin = new Thickness(0, 8, 0, 4);
                
                string fileStatus = report.IsAllPassed ? " [PASS: 일치]" : " [FAIL: 불일치]";
                Brush fileBrush = report.IsAllPassed ? ThemeBrushes.LogPass : ThemeBrushes.LogFail;

                fileHeading.Inlines.Add(new Run($"📁 [파일 #{idx + 1}/{reports.Count}] {report.FileName}") 
                { 
                    FontWeight = FontWeights.Bold, 
                    Foreground = ThemeBrushes.LogText,
                    FontSize = 13.5
                });
                fileHeading.Inlines.Add(new Run(fileStatus + "\n") { FontWeight = FontWeights.Bold, Foreground = fileBrush });
                fileHeading.Inlines.Add(new Run($"   • 경로: {report.PdfPath}\n") { Foreground = ThemeBrushes.LogPath, FontSize = 11.5 });
                fileHeading.Inlines.Add(new Run($"   • 페이지: {report.TotalPages}P (총 {report.TotalSets}세트: 정상 {report.PassedSets} / 오류 {report.FailedSets})\n") { Foreground = ThemeBrushes.LogDetail });
                // Shown only when the report names the glossary used for the org check.
                if (!string.IsNullOrEmpty(report.OrgCheckLabel))
                    fileHeading.Inlines.Add(new Run($"   • 부서·직급: {report.OrgCheckLabel} 목록으로 영문 확인\n")
                        { Foreground = ThemeBrushes.LogDetail });
                fileHeading.Inlines.Add(new Run("----------------------------------------------------------------------------------------\n") { Foreground = ThemeBrushes.LogRule });
                flowDoc.Blocks.Add(fileHeading);

                foreach (var set in report.Sets)
                {
                    Paragraph setPara = new Paragraph();
                    setPara.Margin = new Thickness(12, 2, 0, 6);

                    // Reads the person's name from both sides' raw text. An empty result means no
                    // name tag, and the tag is repeated on the FAIL verdict line.
                    string setPersonName = CardNameReader.Format(set.FrontCard.RawText, set.BackCard.RawText);
                    string setNameTag = setPersonName.Length > 0 ? "  · " + setPersonName : string.Empty;
                    setPara.Inlines.Add(new Run($"▶ [세트 #{set.SetNumber}] 앞면 {set.FrontPageNumber}P(한글) ↔ 뒷면 {set.BackPageNumber}P(영문){setNameTag}\n")
                    {
                        FontWeight = FontWeights.Bold,
                        Foreground = ThemeBrushes.LogWarning,
                        FontSize = 13
                    });

                    // A set with no back page shows only the warning; its items and verdict line
                    // are skipped by the continue.
                    if (set.HasMissingBackPage)
                    {
                        setPara.Inlines.Add(new Run("    ⚠️ [경고] 짝이 맞는 뒷면 페이지가 없습니다!\n")
                        {
                            Foreground = ThemeBrushes.LogAlert
                        });
                        flowDoc.Blocks.Add(setPara);
                        continue;
                    }

                    // The extraction method line takes priority: the outline notice appears only
                    // when neither side was read by OCR.
                    if (set.FrontCard.IsOcrExtracted || set.BackCard.IsOcrExtracted)
                    {
                        setPara.Inlines.Add(new Run($"    🔍 [인식 방식] 앞면: {set.FrontCard.ExtractionMethod} | 뒷면: {set.BackCard.ExtractionMethod}\n")
                        {
                            Foreground = ThemeBrushes.LogAccent,
                            FontSize = 11.5
                        });
                    }
                    else if (set.HasOutlineSuspect)
                    {
                        setPara.Inlines.Add(new Run("    ⚠️ [알림] 텍스트 레이어가 비어있거나 너무 적습니다.\n") { Foreground = ThemeBrushes.LogWarning });
                    }

                    foreach (var item in set.Items)
                    {
                        // The ",-8" format left-aligns the item name in an 8-character field so
                        // the colons line up in the monospaced font.
                        setPara.Inlines.Add(new Run($"    • {item.ItemName,-8}: ") { Foreground = ThemeBrushes.LogDetail });
                        
                        // Match shows the front value, FrontOnly and BackOnly show both sides as
                        // informational passes, and Mismatch adds the diff text plus both values.
                        // A status not listed here prints only the item name.
                        switch (item.Status)
                        {
                            case CompareStatus.Match:
                                setPara.Inlines.Add(new Run("✅ 일치 ") { Foreground = ThemeBrushes.LogPass, FontWeight = FontWeights.Bold });
                                setPara.Inlines.Add(new Run($"({item.FormattedFrontValue})\n") { Foreground = ThemeBrushes.LogText });
                                break;
                            case CompareStatus.FrontOnly:
                                setPara.Inlines.Add(new Run("ℹ️ 앞면만 기재 ") { Foreground = ThemeBrushes.LogInfo, FontWeight = FontWeights.SemiBold });
                                setPara.Inlines.Add(new Run($"(앞면: {item.FormattedFrontValue} / 뒷면: 미기재 ──> 의도적 생략 인정, 정상 PASS)\n") { Foreground = ThemeBrushes.LogDetail });
                                break;
                            case CompareStatus.BackOnly:
                                setPara.Inlines.Add(new Run("ℹ️ 뒷면만 기재 ") { Foreground = ThemeBrushes.LogInfo, FontWeight = FontWeights.SemiBold });
                                setPara.Inlines.Add(new Run($"(앞면: 미기재 / 뒷면: {item.FormattedBackValue} ──> 정상 PASS)\n") { Foreground = ThemeBrushes.LogDetail });
                                break;
                            case CompareStatus.Missing:
                                setPara.Inlines.Add(new Run("⚪ 미기재\n") { Foreground = ThemeBrushes.LogMissing });
                                break;
                            case CompareStatus.Mismatch:
                                setPara.Inlines.Add(new Run("❌ 불일치 ") { Foreground = ThemeBrushes.LogFail, FontWeight = FontWeights.Bold });
                                setPara.Inlines.Add(new Run($" {item.DiffDescription}\n") { Foreground = ThemeBrushes.LogDiff });
                                setPara.Inlines.Add(new Run($"        - 앞면(한글): {item.FormattedFrontValue}\n") { Foreground = ThemeBrushes.LogText });
                                setPara.Inlines.Add(new Run($"        - 뒷면(영문): {item.FormattedBackValue}\n") { Foreground = ThemeBrushes.LogText });
                                break;
                        }
                    }

                    if (set.IsPassed)
                        setPara.Inlines.Add(new Run("    ✨ [판정] 정상 (인쇄 진행 가능) ──> PASS\n")
                        {
                            Foreground = ThemeBrushes.LogPass,
                            FontWeight = FontWeights.Bold
                        });
                    else
                        setPara.Inlines.Add(new Run($"    🚨 [판정] 불일치 항목 발견 ──> FAIL{setNameTag}\n")
                        {
                            Foreground = ThemeBrushes.LogFail,
                            FontWeight = FontWeights.Bold
                        });
 
                    flowDoc.Blocks.Add(setPara);
                }
            }

            // Recomputed with the same sums as the dashboard, so footer and dashboard agree.
            int totalSetsAll = reports.Sum(r => r.TotalSets);
            int totalPassedSets = reports.Sum(r => r.PassedSets);
            int totalFailedSets = reports.Sum(r => r.FailedSets);

            Paragraph footer = new Paragraph();
            footer.Margin = new Thickness(0, 10, 0, 0);
            footer.Inlines.Add(new Run("========================================================================================\n") { Foreground = ThemeBrushes.LogRule });
            footer.Inlines.Add(new Run("                             최종 검수 합산 종합 판정                                   \n")
            {
                FontWeight = FontWeights.Bold,
                Foreground = ThemeBrushes.LogAccent,
                FontSize = 14
            });
            footer.Inlines.Add(new Run("========================================================================================\n") { Foreground = ThemeBrushes.LogRule });
            footer.Inlines.Add(new Run($"• 검수 완료 파일 : 총 {reports.Count}개 파일\n") { Foreground = ThemeBrushes.LogText });
            footer.Inlines.Add(new Run($"• 총 검수 세트   : 총 {totalSetsAll}개 세트\n") { Foreground = ThemeBrushes.LogText });
            footer.Inlines.Add(new Run($"• 정상 (일치)    : {totalPassedSets}개 세트\n") { Foreground = ThemeBrushes.LogPass, FontWeight = FontWeights.Bold });
            footer.Inlines.Add(new Run($"• 오류 (불일치)  : {totalFailedSets}개 세트\n") { Foreground = totalFailedSets > 0 ? ThemeBrushes.LogFail : ThemeBrushes.LogMuted, FontWeight = FontWeights.Bold });
            footer.Inlines.Add(new Run("----------------------------------------------------------------------------------------\n") { Foreground = ThemeBrushes.LogRule });

            // Success needs both zero failures and at least one set. A run with no sets gets the
            // failure message.
            if (totalFailedSets == 0 && totalSetsAll > 0)
            {
                footer.Inlines.Add(new Run("🎉 [최종 결과] 모든 파일의 명함 데이터가 완벽히 일치합니다! 안심하고 인쇄하세요.\n")
                {
                    Foreground = ThemeBrushes.LogPass,
                    FontWeight = FontWeights.Bold,
                    FontSize = 14
                });
            }
            else
            {
                footer.Inlines.Add(new Run("⛔ [최종 결과] 불일치 항목이 포함된 파일이 있습니다! 수정 후 인쇄를 진행하세요.\n")
                {
                    Foreground = ThemeBrushes.LogFail,
                    FontWeight = FontWeights.Bold,
                    FontSize = 14
                });
            }
            footer.Inlines.Add(new Run("========================================================================================\n") { Foreground = ThemeBrushes.LogRule });
            flowDoc.Blocks.Add(footer);

            // Assigning the new document drops the old one, and scrolling to the end shows the
            // footer first.
            RtbLog.Document = flowDoc;
            RtbLog.ScrollToEnd();
        }

        private void BtnClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Only the log and dashboard are cleared; the rows keep their statuses and reports.
            RtbLog.Document = new FlowDocument();
            ResetDashboard();
            TxtStatusBar.Text = "로그창이 초기화되었습니다.";
        }

        private void ChkOrgCheck_Changed(object sender, RoutedEventArgs e)
        {
            if (CmbCompany == null) return;   // InitializeComponent 중 호출 가드
            // The company list can be used only while the org check is on.
            CmbCompany.IsEnabled = ChkOrgCheck.IsChecked == true;
            // Turning the check on with nothing selected picks the first company, so
            // SelectedOrgGlossary has something to return.
            if (CmbCompany.IsEnabled && CmbCompany.SelectedIndex < 0)
                CmbCompany.SelectedIndex = 0;
        }

        private void BtnEditOrg_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, the editor opens on the first company, or on none if the
            // list is empty.
            OrgGlossary? selected = CmbCompany.SelectedItem as OrgGlossary ?? OrgGlossary.All.FirstOrDefault();
            // The id is kept so the same company can be found again after the editor saves its
            // changes.
            string? selectedId = selected?.Id;
            var dialog = new OrgGlossaryWindow(this, selected);
            // A result other than true (cancel or close) leaves the list and selection as they
            // were.
            if (dialog.ShowDialog() != true) return;

            // A new list instance is bound so the combo box picks up added, removed or renamed
            // companies.
            CmbCompany.ItemsSource = OrgGlossary.All.ToList();
            // The company saved in the dialog is chosen first, then the previously selected id,
            // then the first company.
            CmbCompany.SelectedItem = dialog.SavedCompany
                ?? OrgGlossary.All.FirstOrDefault(c => c.Id == selectedId)
                ?? OrgGlossary.All.FirstOrDefault();
            string? savedName = (CmbCompany.SelectedItem as OrgGlossary)?.CompanyName;
            TxtStatusBar.Text = string.IsNullOrEmpty(savedName)
                ? "회사 목록을 저장했습니다."
                : $"{savedName} 부서·직급 목록을 저장했습니다.";
        }

        private OrgGlossary? SelectedOrgGlossary()
        {
            // Null tells the verifier to skip the department and title check.
            if (ChkOrgCheck.IsChecked != true) return null;
            return CmbCompany.SelectedItem as OrgGlossary;
        }

        private void BtnEnlargeLog_Click(object sender, RoutedEventArgs e)
        {
            // The viewer gets a copy because a FlowDocument can be hosted by only one control at a
            // time.
            var viewer = new LogViewerWindow(this, CloneLogDocument(RtbLog.Document));
            viewer.ShowDialog();
            // If the viewer was closed while F2 was still held, that same press must not reopen
            // it.
            _suppressF2 = Keyboard.IsKeyDown(Key.F2);
        }

        // 로그 문서를 복제해 크게 보여 준다. 문서 기본 글자 크기는 18로 두고,
        // Run 단위로 직접 지정된 FontSize는 1.35배로 키운다.
        private static FlowDocument CloneLogDocument(FlowDocument source)
        {
            // Saving the whole range as XAML and loading it into a new document copies text and
            // formatting without moving the original.
            var range = new TextRange(source.ContentStart, source.ContentEnd);
            using var ms = new MemoryStream();
            range.Save(ms, DataFormats.Xaml);
            // The stream is rewound so Load reads from the start.
            ms.Position = 0;

            var clone = new FlowDocument
            {
                PagePadding = new Thickness(0),
                FontFamily = new FontFamily("Consolas, Malgun Gothic"),
                FontSize = 18
            };
            // An empty stream is not loaded, and the clone stays empty.
            if (ms.Length > 0)
            {
                var cloneRange = new TextRange(clone.ContentStart, clone.ContentEnd);
                cloneRange.Load(ms, DataFormats.Xaml);
            }
            // Only explicit sizes are scaled, e.g. a 13-point run becomes 17.55 and 11.5 becomes
            // 15.525. Runs without a local size inherit the 18-point document size.
            ScaleLocalFontSizes(clone, 1.35);
            return clone;
        }

        private static void ScaleLocalFontSizes(FlowDocument document, double factor)
        {
            // Only top-level Paragraph blocks are scanned; other block types keep their sizes.
            foreach (Block block in document.Blocks)
            {
                if (block is Paragraph paragraph)
                    ScaleInlines(paragraph.Inlines, factor);
            }
        }

        private static void ScaleInlines(InlineCollection inlines, double factor)
        {
            foreach (Inline inline in inlines)
            {
                // ReadLocalValue tells a size set on the run itself from an inherited one, so
                // inherited sizes are not scaled twice. Spans (Bold, Italic and similar) are
                // searched recursively for runs inside them.
                if (inline is Run run && run.ReadLocalValue(TextElement.FontSizeProperty) != DependencyProperty.UnsetValue)
                    run.FontSize *= factor;
                else if (inline is Span span)
                    ScaleInlines(span.Inlines, factor);
            }
        }

        private void BtnCopyLog_Click(object sender, RoutedEventArgs e)
        {
            // Copies plain text only; colours and font sizes are lost.
            var range = new TextRange(RtbLog.Document.ContentStart, RtbLog.Document.ContentEnd);
            // Whitespace-only content counts as empty, so a cleared log gives a notice rather than
            // an empty clipboard.
            if (string.IsNullOrWhiteSpace(range.Text))
            {
                AppDialogWindow.Show(this, "로그 복사", "복사할 로그 내용이 없습니다.");
                return;
            }

            try
            {
                // Any exception from the clipboard is caught and shown in the dialog below.
                Clipboard.SetText(range.Text);
                AppDialogWindow.Show(this, "로그 복사", "검수 로그를 클립보드에 복사했습니다.");
            }
            catch (Exception ex)
            {
                AppDialogWindow.Show(this, "로그 복사", "클립보드에 복사하지 못했습니다.", ex.Message);
            }
        }

        private void MenuHelp_Click(object sender, RoutedEventArgs e)
        {
            // Help opens modally, owned by this window.
            new HelpWindow { Owner = this }.ShowDialog();
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e) => ShowAboutDialog();

        /// <summary>
        /// The update check is awaited so it completes within this handler.
        /// </summary>
        private async void MenuCheckUpdate_Click(object sender, RoutedEventArgs e)
            => await UpdateChecker.CheckForUpdateAsync(this, false);

        private void ShowAboutDialog()
        {
            var win = new AboutWindow { Owner = this };
            win.ShowDialog();
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// The icon and tooltip refresh through the Changed subscription made in the constructor.
        /// </summary>
        private void BtnTheme_Click(object sender, RoutedEventArgs e) => ThemeManager.Cycle();

        private void UpdateThemeButton()
        {
            // Exactly one of the three icons is visible for the current theme kind.
            IconWhite.Visibility = ThemeManager.Current.Kind == ThemeKind.White ? Visibility.Visible : Visibility.Collapsed;
            IconIvory.Visibility = ThemeManager.Current.Kind == ThemeKind.Ivory ? Visibility.Visible : Visibility.Collapsed;
            IconDark.Visibility = ThemeManager.Current.Kind == ThemeKind.Dark ? Visibility.Visible : Visibility.Collapsed;
            // The tooltip names both the current theme and the one the next click switches to.
            BtnTheme.ToolTip = $"현재 테마: {ThemeManager.Current.DisplayName}\n클릭하면 {ThemeManager.Next.DisplayName} 테마로 바뀝니다.";
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The preview event lets F2 reach this handler before the focused control acts on it.
            if (e.Key != Key.F2) return;

            e.Handled = true;                 // 체크 토글 등 기본 F2 동작 차단
            if (_suppressF2) return;          // 로그 창에서 나오며 같은 입력을 다시 여는 것 방지
            BtnEnlargeLog_Click(sender, e);
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing F2 re-arms it, so the next press opens the viewer again.
            if (e.Key == Key.F2) _suppressF2 = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the About dialog, not Help.
            if (e.Key == Key.F1)
            {
                ShowAboutDialog();
                e.Handled = true;
            }
            else if (e.Key == Key.O && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                BtnBrowse_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
