using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using NameCardVerifier.Models;
using NameCardVerifier.Services;
using NameCardVerifierWpf.Models;

namespace NameCardVerifierWpf
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This collection is the ListBox's ItemsSource. UpdateFileListVisibility must follow every
        /// add, remove or clear to keep the count, hint and buttons in step.
        /// </summary>
        private readonly ObservableCollection<PdfFileItem> _fileItems = new();
        /// <summary>
        /// One verifier instance serves every run and every file.
        /// </summary>
        private readonly PdfCardVerifier _verifier = new();

        public MainWindow()
        {
            InitializeComponent();
            // ItemsSource is set before the first visibility update so the empty state reflects
            // the bound collection.
            FileListBox.ItemsSource = _fileItems;
            UpdateFileListVisibility();
            ResetDashboard();

            // Command-line files are loaded on Loaded rather than in the constructor, so any
            // warning AddPdfFiles raises appears after the main window is on screen.
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs.Length > 1)
            {
                var filesToLoad = new List<string>();
                // Index 0 of GetCommandLineArgs is the executable path, so scanning starts at 1.
                for (int i = 1; i < commandLineArgs.Length; i++)
                {
                    // Strips quotes that can remain around a path passed by a shell or shortcut.
                    string arg = commandLineArgs[i].Trim('"', '\'');
                    // Non-PDF and missing arguments are dropped here without a message, so a stray
                    // argument never triggers the PDF-only warning dialog in AddPdfFiles.
                    if (File.Exists(arg) && Path.GetExtension(arg).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        filesToLoad.Add(arg);
                    }
                }
                if (filesToLoad.Count > 0)
                {
                    AddPdfFiles(filesToLoad);
                }
            }
        }

        // =========================================================================================
        // 1. Drag & Drop (파일 드래그 앤 드롭) 처리 - 윈도우 전체 어디든 드롭 가능하도록 전역화
        // =========================================================================================
        private void Window_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Both preview events must set Effects, otherwise the cursor falls back to no-drop.
            // Tunnelling preview events reach the window before child controls such as the
            // RichTextBox can claim the drag, which lets files land anywhere in the window.
            HandleDragOver(e);
        }

        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            HandleDragOver(e);
        }

        private void Window_DragLeave(object sender, DragEventArgs e)
        {
            // These values restore the XAML defaults: 248,250,252 is #F8FAFC and 59,130,246 is
            // #3B82F6. Keep them in step with DropZone in MainWindow.xaml.
            DropZone.Background = new SolidColorBrush(Color.FromRgb(248, 250, 252));
            DropZone.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));
        }

        private void HandleDragOver(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
                // 드롭 허용 시각적 피드백
                DropZone.Background = new SolidColorBrush(Color.FromRgb(219, 234, 254));
                DropZone.BorderBrush = new SolidColorBrush(Color.FromRgb(37, 99, 235));
                // Marked handled only when files are present, so other drag data still reaches
                // child controls.
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            // 드롭 영역 속성 원복
            DropZone.Background = new SolidColorBrush(Color.FromRgb(248, 250, 252));
            DropZone.BorderBrush = new SolidColorBrush(Color.FromRgb(59, 130, 246));

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[]? droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (droppedFiles != null && droppedFiles.Length > 0)
                {
                    AddPdfFiles(droppedFiles);
                    // The drop is consumed only when it carried at least one path; otherwise it
                    // continues to child controls.
                    e.Handled = true;
                }
            }
        }

        private void DropZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrowseFile();
        }

        // =========================================================================================
        // 2. 파일 찾아보기 (OpenFileDialog - 다중 선택 지원)
        // =========================================================================================
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            BrowseFile();
        }

        private void BrowseFile()
        {
            var dialog = new OpenFileDialog
            {
                Title = "검수할 양면 명함 PDF 파일 선택 (다중 선택 가능)",
                Filter = "PDF 명함 파일 (*.pdf)|*.pdf|모든 파일 (*.*)|*.*",
                Multiselect = true
            };

            // ShowDialog returns bool?, and only an explicit true means files were chosen.
            if (dialog.ShowDialog() == true)
            {
                AddPdfFiles(dialog.FileNames);
            }
        }

        private void AddPdfFiles(IEnumerable<string> paths)
        {
            int addedCount = 0;
            int duplicateCount = 0;
            int invalidCount = 0;

            foreach (string pathInput in paths)
            {
                // Paths are made absolute so that a relative command-line path and the same file
                // dropped from Explorer count as one duplicate.
                string resolvedPath = Path.GetFullPath(pathInput);

                if (!File.Exists(resolvedPath))
                {
                    // Missing files are skipped silently and counted nowhere, so a list made only
                    // of missing paths shows no message at all.
                    continue;
                }

                if (!Path.GetExtension(resolvedPath).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    invalidCount++;
                    continue;
                }

                // 중복 검사 (FilePath 기준)
                bool isDuplicate = _fileItems.Any(f => f.FilePath.Equals(resolvedPath, StringComparison.OrdinalIgnoreCase));
                if (isDuplicate)
                {
                    duplicateCount++;
                    continue;
                }

                _fileItems.Add(new PdfFileItem { FilePath = resolvedPath });
                addedCount++;
            }

            UpdateFileListVisibility();

            // Only one message is shown per batch. Any addition wins, so skipped invalid files in
            // a mixed batch go unreported. The warning dialog appears only when nothing was added
            // and at least one file was not a PDF.
            if (addedCount > 0)
            {
                TxtStatusBar.Text = $"{addedCount}개 파일이 목록에 추가되었습니다. (총 {_fileItems.Count}개)";
            }
            else if (duplicateCount > 0 && invalidCount == 0)
            {
                TxtStatusBar.Text = "이미 목록에 등록되어 있는 파일입니다.";
            }
            else if (invalidCount > 0)
            {
                MessageBox.Show("PDF 파일(*.pdf)만 추가할 수 있습니다.", "파일 형식 알림", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // =========================================================================================
        // 3. UI 조작 보조 메서드 (Empty Notice 토글 및 버튼 활성화)
        // =========================================================================================

        private void UpdateFileListVisibility()
        {
            // This is the only place the start and clear-all buttons are enabled from the item
            // count. With zero items both stay disabled.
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
                BtnClearAllFiles.IsEnabled = true;
                BtnStartVerify.Content = count == 1 ? "🔍 검수 시작 (1개 파일)" : $"🔍 전체 검수 시작 ({count}개 파일)";
                BtnStartVerify.IsEnabled = true;
            }
        }

        private void BtnRemoveFileItem_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is the PdfFileItem row the button belongs to in the item template.
            if (sender is Button btn && btn.DataContext is PdfFileItem item)
            {
                _fileItems.Remove(item);
                UpdateFileListVisibility();
                TxtStatusBar.Text = $"'{item.FileName}' 파일이 목록에서 삭제되었습니다.";
            }
        }

        private void BtnClearAllFiles_Click(object sender, RoutedEventArgs e)
        {
            if (_fileItems.Count == 0)
            {
                return;
            }

            var result = MessageBox.Show($"등록된 총 {_fileItems.Count}개의 파일을 목록에서 모두 삭제하시겠습니까?", 
                                         "모든 목록 삭제 확인", 
                                         MessageBoxButton.YesNo, 
                                         MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                _fileItems.Clear();
                UpdateFileListVisibility();
                ResetDashboard();
                RtbLog.Document = new FlowDocument();
                TxtStatusBar.Text = "모든 파일 목록이 삭제되었습니다.";
            }
        }

        /// <summary>
        /// Files are verified one at a time in list order. Each await returns to the UI thread, so
        /// status text updates between files.
        /// </summary>
        private async void BtnStartVerify_Click(object sender, RoutedEventArgs e)
        {
            if (_fileItems.Count == 0)
            {
                MessageBox.Show("검수할 PDF 파일이 목록에 없습니다. 파일을 드래그하여 추가해 주세요.", "파일 미선택", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // UI 리셋 및 시작 상태 설정
            BtnStartVerify.IsEnabled = false;
            // Both list buttons are disabled for the run and re-enabled in finally, whether the
            // run ends normally or by exception.
            BtnClearAllFiles.IsEnabled = false;
            TxtLogStatus.Text = "검수 진행 중...";
            TxtStatusBar.Text = $"총 {_fileItems.Count}개 파일 검수를 시작합니다...";

            var allReports = new List<VerificationReport>();

            try
            {
                // 상태 초기화
                foreach (var item in _fileItems)
                {
                    // Every row is reset first so results from an earlier run are not shown next
                    // to files still waiting.
                    item.StatusText = "대기 중";
                    item.StatusBrush = new SolidColorBrush(Color.FromRgb(100, 116, 139));
                }

                for (int i = 0; i < _fileItems.Count; i++)
                {
                    var item = _fileItems[i];
                    item.StatusText = "검수 중...";
                    item.StatusBrush = new SolidColorBrush(Color.FromRgb(37, 99, 235));
                    TxtStatusBar.Text = $"[{i + 1}/{_fileItems.Count}] 검수 분석 중: {item.FileName}...";

                    string pdfPath = item.FilePath;
                    VerificationReport report = await _verifier.AnalyzePdfAsync(pdfPath);
                    item.Report = report;

                    if (report.IsAllPassed)
                    {
                        item.StatusText = "✅ 일치 (PASS)";
                        item.StatusBrush = new SolidColorBrush(Color.FromRgb(22, 163, 74));
                    }
                    else
                    {
                        item.StatusText = "❌ 불일치 (FAIL)";
                        item.StatusBrush = new SolidColorBrush(Color.FromRgb(220, 38, 38));
                    }

                    allReports.Add(report);
                }

                // 최종 대시보드 및 로그 렌더링
                UpdateMultiDashboard(allReports);
                RenderMultiReportLog(allReports);

                // 종합 결과
                bool allPassed = allReports.All(r => r.IsAllPassed);
                TxtLogStatus.Text = allPassed ? "검수 완료: 전체 파일 일치 (PASS)" : "검수 완료: 불일치 파일 발견 (FAIL)";
                TxtStatusBar.Text = $"검수 완료: 총 {_fileItems.Count}개 파일 중 {allReports.Count(r => r.IsAllPassed)}개 통과, {allReports.Count(r => !r.IsAllPassed)}개 실패";
            }
            catch (Exception ex)
            {
                MessageBox.Show("검수 중 오류가 발생했습니다:\n" + ex.Message, "검수 오류", MessageBoxButton.OK, MessageBoxImage.Error);
                TxtLogStatus.Text = "검수 실패";
                TxtStatusBar.Text = "오류 발생: " + ex.Message;
            }
            finally
            {
                BtnStartVerify.IsEnabled = true;
                BtnClearAllFiles.IsEnabled = true;
            }
        }

        // =========================================================================================
        // 4. 샘플 PDF 자동 생성 후 자동 검수 시작
        // =========================================================================================
        private async void BtnSampleTest_Click(object sender, RoutedEventArgs e)
        {
            // BtnStartVerify_Click returns at its first await and handles its own errors, so this
            // catch covers only sample generation and adding.
            try
            {
                string sampleDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples");
                Directory.CreateDirectory(sampleDir);
                string samplePath = Path.Combine(sampleDir, "SampleCards_4Sets.pdf");

                // The sample path is fixed, so repeated clicks leave a single list entry. The run
                // that follows verifies every listed file, not only the sample.
                SampleGenerator.GenerateSamplePdf(samplePath);

                // 샘플 파일 자동 추가
                AddPdfFiles(new[] { samplePath });

                // 바로 검수 실행
                BtnStartVerify_Click(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"샘플 생성 중 오류가 발생했습니다: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // =========================================================================================
        // 4. 통합 대시보드 및 리치 텍스트 로그 렌더링 메서드
        // =========================================================================================

        private void UpdateMultiDashboard(List<VerificationReport> reports)
        {
            // Totals are summed across every file's report. Example: reports with 3 and 2 sets
            // give 5.
            int totalSets = reports.Sum(r => r.TotalSets);
            int passedSets = reports.Sum(r => r.PassedSets);
            int failedSets = reports.Sum(r => r.FailedSets);

            TxtTotalSets.Text = $"{totalSets} 세트";
            TxtPassedSets.Text = $"{passedSets} 세트";
            TxtFailedSets.Text = $"{failedSets} 세트";

            // Zero sets across all files gets a neutral verdict instead of ALL PASS.
            if (totalSets == 0)
            {
                TxtFinalVerdict.Text = "페이지 없음";
                TxtFinalVerdict.Foreground = new SolidColorBrush(Color.FromRgb(100, 116, 139));
            }
            else if (failedSets == 0)
            {
                TxtFinalVerdict.Text = "🎉 ALL PASS (인쇄 가능)";
                TxtFinalVerdict.Foreground = new SolidColorBrush(Color.FromRgb(22, 163, 74));
            }
            else
            {
                TxtFinalVerdict.Text = $"🚨 FAIL ({failedSets}세트 오류)";
                TxtFinalVerdict.Foreground = new SolidColorBrush(Color.FromRgb(220, 38, 38));
            }
        }

        private void ResetDashboard()
        {
            TxtTotalSets.Text = "0 세트";
            TxtPassedSets.Text = "0 세트";
            TxtFailedSets.Text = "0 세트";
            TxtFinalVerdict.Text = "대기 중";
            // 100,116,139 is #64748B, the same grey as the dashboard labels in the XAML.
            TxtFinalVerdict.Foreground = new SolidColorBrush(Color.FromRgb(100, 116, 139));
            TxtLogStatus.Text = "준비 완료";
        }

        private void RenderMultiReportLog(List<VerificationReport> reports)
        {
            // Consolas comes first for the fixed-width layout, with Malgun Gothic as the fallback
            // for Hangul glyphs Consolas lacks.
            var doc = new FlowDocument
            {
                PagePadding = new Thickness(0),
                FontFamily = new FontFamily("Consolas, Malgun Gothic"),
                FontSize = 13
            };

            // 전체 헤더
            var titleP = new Paragraph();
            titleP.Inlines.Add(new Run("========================================================================================\n") { Foreground = Brushes.SlateGray });
            titleP.Inlines.Add(new Run($"  📇 다중 명함 데이터 정합성 검수 종합 보고서 (총 {reports.Count}개 파일 검수 완료)\n") { FontWeight = FontWeights.Bold, Foreground = Brushes.Cyan, FontSize = 14 });
            titleP.Inlines.Add(new Run("========================================================================================\n") { Foreground = Brushes.SlateGray });
            doc.Blocks.Add(titleP);

            for (int fileIndex = 0; fileIndex < reports.Count; fileIndex++)
            {
                var report = reports[fileIndex];

                // 파일 요약 섹션
                var fileP = new Paragraph { Margin = new Thickness(0, 8, 0, 4) };
                string fileStatus = report.IsAllPassed ? " [PASS: 일치]" : " [FAIL: 불일치]";
                Brush fileColor = report.IsAllPassed ? Brushes.LightGreen : Brushes.IndianRed;

                fileP.Inlines.Add(new Run($"📁 [파일 #{fileIndex + 1}/{reports.Count}] {report.FileName}") { FontWeight = FontWeights.Bold, Foreground = Brushes.White, FontSize = 13.5 });
                fileP.Inlines.Add(new Run(fileStatus + "\n") { FontWeight = FontWeights.Bold, Foreground = fileColor });
                fileP.Inlines.Add(new Run($"   • 경로: {report.PdfPath}\n") { Foreground = Brushes.DarkGray, FontSize = 11.5 });
                fileP.Inlines.Add(new Run($"   • 페이지: {report.TotalPages}P (총 {report.TotalSets}세트: 정상 {report.PassedSets} / 오류 {report.FailedSets})\n") { Foreground = Brushes.LightGray });
                fileP.Inlines.Add(new Run("----------------------------------------------------------------------------------------\n") { Foreground = Brushes.DimGray });
                doc.Blocks.Add(fileP);

                foreach (var set in report.Sets)
                {
                    var p = new Paragraph { Margin = new Thickness(12, 2, 0, 6) };

                    p.Inlines.Add(new Run($"▶ [세트 #{set.SetNumber}] 앞면 {set.FrontPageNumber}P(한글) ↔ 뒷면 {set.BackPageNumber}P(영문)\n")
                    {
                        FontWeight = FontWeights.Bold,
                        Foreground = Brushes.Gold,
                        FontSize = 13
                    });

                    // A set without a back page prints only this warning. Its items and verdict
                    // line are skipped.
                    if (set.HasMissingBackPage)
                    {
                        p.Inlines.Add(new Run("    ⚠️ [경고] 짝이 맞는 뒷면 페이지가 없습니다!\n") { Foreground = Brushes.Magenta });
                        doc.Blocks.Add(p);
                        continue;
                    }

                    // The extraction-method line takes precedence, so the text-layer notice never
                    // appears for a set in which either side used OCR.
                    if (set.FrontCard.IsOcrExtracted || set.BackCard.IsOcrExtracted)
                    {
                        p.Inlines.Add(new Run($"    🔍 [인식 방식] 앞면: {set.FrontCard.ExtractionMethod} | 뒷면: {set.BackCard.ExtractionMethod}\n")
                        {
                            Foreground = Brushes.Cyan,
                            FontSize = 11.5
                        });
                    }
                    else if (set.HasOutlineSuspect)
                    {
                        p.Inlines.Add(new Run("    ⚠️ [알림] 텍스트 레이어가 비어있거나 너무 적습니다.\n") { Foreground = Brushes.Orange });
                    }

                    foreach (var item in set.Items)
                    {
                        // The ",-8" pads the item name to 8 characters, left-aligned, so the
                        // status labels start in one column.
                        p.Inlines.Add(new Run($"    • {item.ItemName,-8}: ") { Foreground = Brushes.LightGray });

                        switch (item.Status)
                        {
                            case CompareStatus.Match:
                                p.Inlines.Add(new Run("✅ 일치 ") { Foreground = Brushes.LightGreen, FontWeight = FontWeights.Bold });
                                p.Inlines.Add(new Run($"({item.FormattedFrontValue})\n") { Foreground = Brushes.White });
                                break;
                            case CompareStatus.FrontOnly:
                                p.Inlines.Add(new Run("ℹ️ 앞면만 기재 ") { Foreground = Brushes.LightSkyBlue, FontWeight = FontWeights.SemiBold });
                                p.Inlines.Add(new Run($"(앞면: {item.FormattedFrontValue} / 뒷면: 미기재 ──> 의도적 생략 인정, 정상 PASS)\n") { Foreground = Brushes.LightGray });
                                break;
                            case CompareStatus.BackOnly:
                                p.Inlines.Add(new Run("ℹ️ 뒷면만 기재 ") { Foreground = Brushes.LightSkyBlue, FontWeight = FontWeights.SemiBold });
                                p.Inlines.Add(new Run($"(앞면: 미기재 / 뒷면: {item.FormattedBackValue} ──> 정상 PASS)\n") { Foreground = Brushes.LightGray });
                                break;
                            case CompareStatus.Missing:
                                p.Inlines.Add(new Run("⚪ 미기재\n") { Foreground = Brushes.DarkGray });
                                break;
                            case CompareStatus.Mismatch:
                                p.Inlines.Add(new Run("❌ 불일치 ") { Foreground = Brushes.IndianRed, FontWeight = FontWeights.Bold });
                                p.Inlines.Add(new Run($" {item.DiffDescription}\n") { Foreground = Brushes.Yellow });
                                p.Inlines.Add(new Run($"        - 앞면(한글): {item.FormattedFrontValue}\n") { Foreground = Brushes.White });
                                p.Inlines.Add(new Run($"        - 뒷면(영문): {item.FormattedBackValue}\n") { Foreground = Brushes.White });
                                break;
                        }
                    }

                    if (set.IsPassed)
                    {
                        p.Inlines.Add(new Run("    ✨ [판정] 정상 (인쇄 진행 가능) ──> PASS\n") { Foreground = Brushes.LightGreen, FontWeight = FontWeights.Bold });
                    }
                    else
                    {
                        p.Inlines.Add(new Run("    🚨 [판정] 불일치 항목 발견 ──> FAIL\n") { Foreground = Brushes.IndianRed, FontWeight = FontWeights.Bold });
                    }

                    doc.Blocks.Add(p);
                }
            }

            // =========================================================================================
            // 5. 최종 종합 합산 판정
            // =========================================================================================
            int totalSetsSum = reports.Sum(r => r.TotalSets);
            int passedSetsSum = reports.Sum(r => r.PassedSets);
            int failedSetsSum = reports.Sum(r => r.FailedSets);

            var summaryP = new Paragraph { Margin = new Thickness(0, 10, 0, 0) };
            summaryP.Inlines.Add(new Run("========================================================================================\n") { Foreground = Brushes.SlateGray });
            summaryP.Inlines.Add(new Run("                             최종 검수 합산 종합 판정                                   \n") { FontWeight = FontWeights.Bold, Foreground = Brushes.Cyan, FontSize = 14 });
            summaryP.Inlines.Add(new Run("========================================================================================\n") { Foreground = Brushes.SlateGray });

            summaryP.Inlines.Add(new Run($"• 검수 완료 파일 : 총 {reports.Count}개 파일\n") { Foreground = Brushes.White });
            summaryP.Inlines.Add(new Run($"• 총 검수 세트   : 총 {totalSetsSum}개 세트\n") { Foreground = Brushes.White });
            summaryP.Inlines.Add(new Run($"• 정상 (일치)    : {passedSetsSum}개 세트\n") { Foreground = Brushes.LightGreen, FontWeight = FontWeights.Bold });
            summaryP.Inlines.Add(new Run($"• 오류 (불일치)  : {failedSetsSum}개 세트\n") { Foreground = failedSetsSum > 0 ? Brushes.IndianRed : Brushes.Gray, FontWeight = FontWeights.Bold });
            summaryP.Inlines.Add(new Run("----------------------------------------------------------------------------------------\n") { Foreground = Brushes.DimGray });

            // A clean result also needs at least one set. A run with zero sets falls through to
            // the failure message, just as the dashboard shows "페이지 없음" rather than ALL PASS.
            if (failedSetsSum == 0 && totalSetsSum > 0)
            {
                summaryP.Inlines.Add(new Run("🎉 [최종 결과] 모든 파일의 명함 데이터가 완벽히 일치합니다! 안심하고 인쇄하세요.\n") { Foreground = Brushes.LightGreen, FontWeight = FontWeights.Bold, FontSize = 14 });
            }
            else
            {
                summaryP.Inlines.Add(new Run("⛔ [최종 결과] 불일치 항목이 포함된 파일이 있습니다! 수정 후 인쇄를 진행하세요.\n") { Foreground = Brushes.IndianRed, FontWeight = FontWeights.Bold, FontSize = 14 });
            }
            summaryP.Inlines.Add(new Run("========================================================================================\n") { Foreground = Brushes.SlateGray });

            doc.Blocks.Add(summaryP);

            RtbLog.Document = doc;
            // Scrolls to the bottom so the combined verdict is visible without scrolling.
            RtbLog.ScrollToEnd();
        }

        // =========================================================================================
        // 6. 로그 복사 및 초기화 유틸리티
        // =========================================================================================
        private void BtnClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the log also resets the dashboard, but the list rows keep their last
            // PASS/FAIL status.
            RtbLog.Document = new FlowDocument();
            ResetDashboard();
            TxtStatusBar.Text = "로그창이 초기화되었습니다.";
        }

        private void BtnCopyLog_Click(object sender, RoutedEventArgs e)
        {
            // The range covers the whole document. Right after a reset it yields only whitespace,
            // which the check below treats as empty.
            var textRange = new TextRange(RtbLog.Document.ContentStart, RtbLog.Document.ContentEnd);
            if (string.IsNullOrWhiteSpace(textRange.Text))
            {
                MessageBox.Show("복사할 로그 내용이 없습니다.", "알림", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard open, so
                // the failure is reported rather than allowed to escape.
                Clipboard.SetText(textRange.Text);
                MessageBox.Show("검수 로그 전체가 클립보드에 복사되었습니다.", "복사 완료", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("클립보드 복사 중 오류: " + ex.Message, "오류", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutDialog();
        }

        private async void MenuCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            await Services.UpdateChecker.CheckForUpdateAsync(this, isSilent: false);
        }

        private void ShowAboutDialog()
        {
            // Owner makes the dialog modal to this window and keeps it above it.
            var aboutWindow = new AboutWindow
            {
                Owner = this
            };
            aboutWindow.ShowDialog();
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // =========================================================================================
        // 7. 단축키 및 윈도우 전역 이벤트 처리 (KeyDown)
        // =========================================================================================
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 (도움말/정보) 이벤트
            if (e.Key == Key.F1)
            {
                ShowAboutDialog();
                e.Handled = true;
            }
            // Ctrl + O (파일 찾아보기) 이벤트
            else if (e.Key == Key.O && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                BtnBrowse_Click(sender, e);
                e.Handled = true;
            }
        }
    }
}
