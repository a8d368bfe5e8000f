/*
 * Runs a modal editor for per-company department and title lists, working on in-memory copies of
 * every stored glossary until the user saves. Companies live in _companies as CompanyEdit objects,
 * and the combo box selects which one's Rows the DataGrid shows. Rows can be merged in from a
 * business-card file or an Excel sheet through MergeTerm, exported to Excel, or reordered by
 * dragging selected rows. A drag is a chain of handlers (press, move, timer, release, lost
 * capture, Escape) that share the _rowDrag fields and all finish in EndRowDrag. Saving writes
 * every CompanyEdit back to OrgGlossary, keeps only those companies and persists them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using NameCardVerifier.Services;

namespace NameCardVerifierWpf
{
    // 회사마다 부서·직급 표를 따로 관리하는 화면입니다.
    public partial class OrgGlossaryWindow : Window
    {
        /// <summary>
        /// Pixels the pointer must move on either axis, after pressing a selected row, before the
        /// press becomes a drag; shorter moves count as a click.
        /// </summary>
        private const double RowDragThreshold = 6;

        /// <summary>
        /// Working copies of all companies shown in the combo box; deleting or adding here changes
        /// nothing stored until BtnSave_Click.
        /// </summary>
        private readonly ObservableCollection<CompanyEdit> _companies = new();
        /// <summary>
        /// Ticks while a drag is active to scroll the grid when the pointer sits near its top or
        /// bottom edge.
        /// </summary>
        private readonly DispatcherTimer _rowDragScrollTimer;
        /// <summary>
        /// Set when a press lands on an already selected row and the grid captures the mouse; a
        /// release then either moves rows or is replayed as a click.
        /// </summary>
        private bool _rowDragArmed;
        /// <summary>
        /// Set only after the pointer passes RowDragThreshold, so a release with this false is
        /// treated as a plain click.
        /// </summary>
        private bool _rowDragging;
        /// <summary>
        /// Guards EndRowDrag against running again while it is still moving rows or finishing a
        /// click.
        /// </summary>
        private bool _rowDragEnding;
        private Point _rowDragStart;
        private Point _rowDragPoint;
        private OrgTerm? _rowDragAnchor;
        /// <summary>
        /// Snapshot of the selection taken at press time, so later selection changes during the
        /// drag do not change what moves.
        /// </summary>
        private List<OrgTerm>? _rowDragItems;
        private DependencyObject? _rowDragSource;
        /// <summary>
        /// Insertion index in the current company's Rows where dropped rows go, from 0 to
        /// Rows.Count; -1 means no valid target and blocks the move.
        /// </summary>
        private int _rowDropIndex = -1;

        // 저장이 끝나면 마지막으로 고른 회사를 남겨 둡니다.
        public OrgGlossary? SavedCompany { get; private set; }

        /// <summary>
        /// Sizes the window from the owner, loads every stored glossary as an editable copy and
        /// preselects the requested company.
        /// </summary>
        public OrgGlossaryWindow(Window owner, OrgGlossary? glossary)
        {
            InitializeComponent();

            _rowDragScrollTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(40),
            };
            _rowDragScrollTimer.Tick += RowDragScrollTimer_Tick;

            ThemeManager.Attach(this);
            Owner = owner;
            // ActualWidth is 0 before the owner has been laid out, so the declared Width is used
            // then.
            double ownerWidth = owner.ActualWidth > 0 ? owner.ActualWidth : owner.Width;
            double ownerHeight = owner.ActualHeight > 0 ? owner.ActualHeight : owner.Height;
            // Scales to the owner with a floor: an owner 1400 wide gives 1204, while one 1000 wide
            // gives 860, raised to 980.
            Width = Math.Max(980, ownerWidth * 0.86);
            Height = Math.Max(560, ownerHeight * 0.82);

            foreach (OrgGlossary company in OrgGlossary.All)
            {
                _companies.Add(CompanyEdit.From(company));
            }
            CmbEditorCompany.ItemsSource = _companies;
            CompanyEdit? selected = null;
            if (glossary != null)
            {
                // Matches by Id rather than by object, since the combo holds CompanyEdit wrappers;
                // with no match or no glossary the first company is used, or null when there are
                // none.
                selected = _companies.FirstOrDefault(company => company.Source?.Id == glossary.Id);
            }
            if (selected == null)
            {
                selected = _companies.FirstOrDefault();
            }
            CmbEditorCompany.SelectedItem = selected;
            ShowCompany(selected);
        }

        private void CmbEditorCompany_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 바꾸기 전 회사의 수정 중인 칸을 먼저 반영합니다.
            CommitGrid();
            ShowCompany(CmbEditorCompany.SelectedItem as CompanyEdit);
        }

        /// <summary>
        /// Binds the grid straight to the company's Rows collection, so edits, merges and moves all
        /// change that collection; with null the grid empties and a generic title is shown.
        /// </summary>
        private void ShowCompany(CompanyEdit? company)
        {
            TermGrid.ItemsSource = company?.Rows;
            string companyName = company?.Name ?? "부서·직급";
            Title = companyName + " 부서·직급 목록";
            TxtTitle.Text = companyName + " 부서·직급";
        }

        private void BtnAddCompany_Click(object sender, RoutedEventArgs e)
        {
            // A name matching an existing company, ignoring case, only selects that company
            // instead of adding a duplicate.
            string name = TxtNewCompany.Text.Trim();
            if (name.Length == 0)
            {
                AppDialogWindow.Show(this, "회사 추가", "추가할 회사 이름을 입력해 주세요.",
                    null, false, "확인", "닫기");
                return;
            }

            CompanyEdit? existing = _companies.FirstOrDefault(
                company => company.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                CmbEditorCompany.SelectedItem = existing;
                return;
            }

            // A new company has no Source, so BtnSave_Click creates its stored glossary with
            // AddCompany.
            var editor = new CompanyEdit { Name = name };
            _companies.Add(editor);
            TxtNewCompany.Clear();
            CmbEditorCompany.SelectedItem = editor;
        }

        private void BtnDeleteCompany_Click(object sender, RoutedEventArgs e)
        {
            if (CmbEditorCompany.SelectedItem is not CompanyEdit editor)
            {
                AppDialogWindow.Show(this, "회사 삭제", "삭제할 회사를 선택해 주세요.", null, false, "확인", "닫기");
                return;
            }
            // Goes on only when the confirmation dialog returns true.
            bool ok = AppDialogWindow.Show(this, "회사 삭제",
                editor.Name + " 회사를 목록에서 삭제할까요?",
                "이 회사의 부서·직급도 함께 지워지며, 저장을 눌러야 반영됩니다.",
                true, "삭제", "취소");
            if (!ok)
            {
                return;
            }

            int index = _companies.IndexOf(editor);
            _companies.Remove(editor);
            if (_companies.Count == 0)
            {
                CmbEditorCompany.SelectedItem = null;
                ShowCompany(null);
                return;
            }
            // Selects the company that moved into the deleted slot, or the new last one: deleting
            // index 2 of 3 leaves 2 companies and selects index 1.
            CmbEditorCompany.SelectedIndex = Math.Min(index, _companies.Count - 1);
        }

        /// <summary>
        /// Reads terms from a chosen card file and merges them into the selected company only.
        /// </summary>
        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            if (CmbEditorCompany.SelectedItem is not CompanyEdit editor)
            {
                AppDialogWindow.Show(this, "회사 선택", "회사를 먼저 선택하거나 추가해 주세요.", null, false, "확인", "닫기");
                return;
            }

            var dialog = new OpenFileDialog
            {
                Title = editor.Name + " 명함 파일 선택",
                Filter = "명함 PDF (*.pdf;*.ai)|*.pdf;*.ai|모든 파일 (*.*)|*.*",
                CheckFileExists = true,
            };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            List<OrgTerm> terms;
            try
            {
                terms = OrgTermImporter.Import(dialog.FileName);
            }
            catch (Exception exception)
            {
                AppDialogWindow.Show(this, "명함에서 가져오기", "파일을 읽지 못했습니다.",
                    exception.Message, false, "확인", "닫기");
                return;
            }

            // Commits any pending cell edit before merging so MergeTerm compares against what the
            // user has typed.
            CommitGrid();
            if (terms.Count == 0)
            {
                AppDialogWindow.Show(this, "명함에서 가져오기", "부서·직급을 찾지 못했습니다.",
                    "글자가 살아있는 PDF인지 확인해 주세요.", false, "확인", "닫기");
                return;
            }

            (string summary, string detail) = FormatMergeMessage(MergeTerms(editor, terms));
            AppDialogWindow.Show(this, "명함에서 가져오기", summary, detail, false, "확인", "닫기");
        }

        /// <summary>
        /// Merges Excel rows into several companies at once, creating companies the sheet names
        /// that do not exist yet.
        /// </summary>
        private void BtnImportExcel_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "부서·직급 엑셀 선택",
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                CheckFileExists = true,
            };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            IReadOnlyList<OrgExcelEntry> entries;
            try
            {
                entries = OrgExcelGlossary.Read(dialog.FileName);
            }
            catch (Exception exception)
            {
                AppDialogWindow.Show(this, "엑셀에서 가져오기", "엑셀을 읽지 못했습니다.",
                    exception.Message, false, "확인", "닫기");
                return;
            }

            CommitGrid();
            // Rows with a blank company column go to the selected company; with no selection they
            // are counted as skipped.
            string selectedName = (CmbEditorCompany.SelectedItem as CompanyEdit)?.Name ?? string.Empty;
            int added = 0;
            int updated = 0;
            int skipped = 0;
            CompanyEdit? firstChanged = null;
            foreach (OrgExcelEntry entry in entries)
            {
                string companyName = string.IsNullOrWhiteSpace(entry.CompanyName)
                    ? selectedName
                    : entry.CompanyName.Trim();
                if (companyName.Length == 0)
                {
                    skipped++;
                    continue;
                }

                OrgTerm term = entry.Term.Clone();
                // A row with neither a Korean department nor a Korean title cannot be matched, so
                // it is skipped before any company is created for it.
                if (term.KoreanDepartment.Length == 0 && term.KoreanTitle.Length == 0)
                {
                    skipped++;
                    continue;
                }

                // Company names match ignoring case, the same rule as BtnAddCompany_Click.
                CompanyEdit? editor = _companies.FirstOrDefault(
                    item => item.Name.Equals(companyName, StringComparison.OrdinalIgnoreCase));
                if (editor == null)
                {
                    editor = new CompanyEdit { Name = companyName };
                    _companies.Add(editor);
                }
                // Remembers the first company any usable row targeted, even if its merge left it
                // unchanged, so the grid switches to it afterwards.
                firstChanged ??= editor;

                TermMerge merge = MergeTerm(editor, term);
                switch (merge)
                {
                    case TermMerge.Added:
                        added++;
                        break;
                    case TermMerge.Updated:
                        updated++;
                        break;
                    default:
                        skipped++;
                        break;
                }
            }

            // Selecting it raises SelectionChanged, which commits the grid and rebinds the rows.
            if (firstChanged != null && !ReferenceEquals(CmbEditorCompany.SelectedItem, firstChanged))
            {
                CmbEditorCompany.SelectedItem = firstChanged;
            }

            if (entries.Count == 0)
            {
                AppDialogWindow.Show(this, "엑셀에서 가져오기", "부서·직급 열을 찾지 못했습니다.",
                    "첫 줄에 회사, 한글 부서, 한글 직급, 영문 부서, 영문 직급이 있는지 확인해 주세요.",
                    false, "확인", "닫기");
                return;
            }

            (string summary, string detail) = FormatMergeMessage(added, updated, skipped);
            AppDialogWindow.Show(this, "엑셀에서 가져오기", summary, detail, false, "확인", "닫기");
        }

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            // 수정 중인 칸을 먼저 반영해 보이는 값과 엑셀 값을 맞춥니다.
            CommitGrid();

            var dialog = new SaveFileDialog
            {
                Title = "부서·직급 엑셀 저장",
                Filter = "Excel 파일 (*.xlsx)|*.xlsx",
                FileName = "부서직급.xlsx",
                AddExtension = true,
                DefaultExt = ".xlsx",
            };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            // Exports every company, not just the selected one; blank rows are dropped and each
            // term is cloned so the list does not share objects with the grid.
            var entries = new List<OrgExcelEntry>();
            foreach (CompanyEdit editor in _companies)
            {
                foreach (OrgTerm term in editor.Rows)
                {
                    OrgTerm clone = term.Clone();
                    if (clone.IsEmpty)
                    {
                        continue;
                    }
                    entries.Add(new OrgExcelEntry { CompanyName = editor.Name, Term = clone });
                }
            }

            try
            {
                OrgExcelGlossary.Write(dialog.FileName, entries);
            }
            catch (Exception exception)
            {
                AppDialogWindow.Show(this, "엑셀로 내보내기", "엑셀을 저장하지 못했습니다.",
                    exception.Message, false, "확인", "닫기");
                return;
            }

            AppDialogWindow.Show(this, "엑셀로 내보내기", "엑셀로 저장했습니다.",
                "고친 뒤 엑셀에서 가져오기로 다시 넣을 수 있습니다.", false, "확인", "닫기");
        }

        /// <summary>
        /// Appends an empty row to the selected company and puts focus on it so the user can type
        /// right away; does nothing without a company.
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (CmbEditorCompany.SelectedItem is not CompanyEdit editor)
            {
                return;
            }

            var row = new OrgTerm();
            editor.Rows.Add(row);
            TermGrid.SelectedItem = row;
            TermGrid.ScrollIntoView(row);
            TermGrid.Focus();
        }

        /// <summary>
        /// Handled on the preview press so it runs before the grid's selection and drag logic;
        /// TermGrid_PreviewMouseLeftButtonDown skips presses on buttons, so no drag is armed.
        /// </summary>
        private void BtnRemoveRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Button button || button.DataContext is not OrgTerm row)
            {
                return;
            }
            if (CmbEditorCompany.SelectedItem is not CompanyEdit editor)
            {
                return;
            }
            // Commits first so a pending edit does not end on a row that is no longer in the list.
            CommitGrid();
            editor.Rows.Remove(row);
            // Marking the press handled stops it from selecting the removed row or reaching
            // further handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Arms a possible drag when an already selected row is pressed; every early return leaves
        /// the press to the DataGrid's normal selection and editing.
        /// </summary>
        private void TermGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _rowDragArmed = false;
            _rowDragging = false;

            DependencyObject? original = e.OriginalSource as DependencyObject;
            if (FindAncestor<Button>(original) != null)
            {
                // 삭제 버튼 등은 행 이동 대상이 아닙니다.
                return;
            }
            if (FindAncestor<TextBox>(original) != null)
            {
                // 수정 중인 칸과 이동 손잡이가 충돌하지 않게 막습니다.
                return;
            }
            if (FindAncestor<DataGridColumnHeader>(original) != null)
            {
                return;
            }
            // The pattern matches exactly Ctrl or exactly Shift held alone.
            if (Keyboard.Modifiers is ModifierKeys.Control or ModifierKeys.Shift)
            {
                // 여러 줄 선택은 DataGrid 기본 선택 방식을 유지합니다.
                return;
            }

            DataGridRow? row = FindAncestor<DataGridRow>(original);
            OrgTerm? anchor = row?.Item as OrgTerm;
            if (anchor == null || !TermGrid.SelectedItems.Contains(anchor))
            {
                // 이동은 이미 선택된 줄에서만 시작합니다. 원래 선택을 지우지 않습니다.
                return;
            }

            _rowDragAnchor = anchor;
            _rowDragSource = original;
            _rowDragStart = e.GetPosition(TermGrid);
            // Copies the selection now, since the grid's selection may change before the release.
            _rowDragItems = TermGrid.SelectedItems.OfType<OrgTerm>().ToList();
            _rowDragArmed = true;
            // Capturing keeps move and release events coming to the grid even when the pointer
            // leaves it; handling the press stops the DataGrid from changing selection or starting
            // an edit, which FinishRowClick replays if no drag follows.
            TermGrid.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Promotes an armed press to a drag once the pointer moves far enough, then tracks the
        /// drop position on every move.
        /// </summary>
        private void TermGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_rowDragArmed || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            _rowDragPoint = e.GetPosition(TermGrid);
            if (!_rowDragging)
            {
                // Both axes must stay under the threshold to remain a click: a move of 4 px across
                // and 7 px down starts a drag.
                if (Math.Abs(_rowDragPoint.X - _rowDragStart.X) < RowDragThreshold &&
                    Math.Abs(_rowDragPoint.Y - _rowDragStart.Y) < RowDragThreshold)
                {
                    return;
                }

                _rowDragging = true;
                Mouse.OverrideCursor = Cursors.SizeNS;
                _rowDragScrollTimer.Start();
            }

            // The last pointer position is kept in _rowDragPoint so the scroll timer can recompute
            // the target without a mouse event.
            UpdateDropTarget(_rowDragPoint);
        }

        private void TermGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_rowDragArmed)
            {
                return;
            }
            // Also runs for a press that never moved, where EndRowDrag turns it into a click.
            EndRowDrag(commit: true);
            e.Handled = true;
        }

        /// <summary>
        /// Capture can be lost to another window or a dialog; the drag is then dropped without
        /// moving anything.
        /// </summary>
        private void TermGrid_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_rowDragArmed)
            {
                EndRowDrag(commit: false);
            }
        }

        /// <summary>
        /// Escape cancels only an active drag; keys during a merely armed press go to the grid.
        /// </summary>
        private void TermGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape || !_rowDragging)
            {
                return;
            }
            EndRowDrag(commit: false);
            e.Handled = true;
        }

        /// <summary>
        /// Auto-scrolls while dragging: within 36 px of the top edge the grid scrolls up 24 px per
        /// 40 ms tick, within 36 px of the bottom edge it scrolls down, otherwise nothing happens.
        /// </summary>
        private void RowDragScrollTimer_Tick(object? sender, EventArgs e)
        {
            if (!_rowDragging)
            {
                return;
            }

            ScrollViewer? scroll = FindScrollViewer(TermGrid);
            if (scroll == null)
            {
                return;
            }

            double delta = 0;
            if (_rowDragPoint.Y < 36)
            {
                delta = -24;
            }
            else if (_rowDragPoint.Y > TermGrid.ActualHeight - 36)
            {
                delta = 24;
            }
            if (delta == 0)
            {
                return;
            }

            scroll.ScrollToVerticalOffset(scroll.VerticalOffset + delta);
            // Rows move under a still pointer as the grid scrolls, so the drop target is
            // recomputed.
            UpdateDropTarget(_rowDragPoint);
        }

        /// <summary>
        /// Maps a pointer position in grid coordinates to an insertion index and draws the drop bar
        /// on that row boundary.
        /// </summary>
        private void UpdateDropTarget(Point position)
        {
            if (CmbEditorCompany.SelectedItem is not CompanyEdit editor || editor.Rows.Count == 0)
            {
                HideDropBar();
                return;
            }

            ObservableCollection<OrgTerm> rows = editor.Rows;
            var hit = TermGrid.InputHitTest(position) as DependencyObject;
            var targetRow = FindAncestor<DataGridRow>(hit);
            if (targetRow?.Item is OrgTerm targetTerm && rows.Contains(targetTerm))
            {
                // The row's upper half targets its own index, the lower half the next: for a row
                // at y 100 and 30 high, a pointer at 110 drops before it and one at 120 drops
                // after it, with the bar at 130.
                int index = rows.IndexOf(targetTerm);
                Point rowOrigin = targetRow.TranslatePoint(new Point(0, 0), TermGrid);
                if (position.Y < rowOrigin.Y + targetRow.ActualHeight / 2)
                {
                    ShowDropBar(index, rowOrigin.Y);
                }
                else
                {
                    ShowDropBar(index + 1, rowOrigin.Y + targetRow.ActualHeight);
                }
                return;
            }

            // The DataGrid's new-item row, shown when the grid can add rows, means append at the
            // end.
            if (targetRow != null && targetRow.Item == CollectionView.NewItemPlaceholder)
            {
                Point rowOrigin = targetRow.TranslatePoint(new Point(0, 0), TermGrid);
                ShowDropBar(rows.Count, rowOrigin.Y);
                return;
            }

            // Pointer above the first row, such as over the header, means insert at index 0;
            // ContainerFromIndex gives null when that row has no generated container, and the
            // check is skipped.
            if (TermGrid.ItemContainerGenerator.ContainerFromIndex(0) is DataGridRow firstContainer)
            {
                Point first = firstContainer.TranslatePoint(new Point(0, 0), TermGrid);
                if (position.Y <= first.Y)
                {
                    ShowDropBar(0, first.Y);
                    return;
                }
            }

            // Pointer below the last row, in the empty area, means append.
            if (TermGrid.ItemContainerGenerator.ContainerFromIndex(rows.Count - 1) is DataGridRow lastContainer)
            {
                Point last = lastContainer.TranslatePoint(new Point(0, 0), TermGrid);
                if (position.Y >= last.Y + lastContainer.ActualHeight)
                {
                    ShowDropBar(rows.Count, last.Y + lastContainer.ActualHeight);
                    return;
                }
            }
            HideDropBar();
        }

        /// <summary>
        /// Centers the bar on the boundary at y, clamped so it never starts above the grid's top.
        /// </summary>
        private void ShowDropBar(int index, double y)
        {
            _rowDropIndex = index;
            DropBar.Visibility = Visibility.Visible;
            DropBar.Margin = new Thickness(0, Math.Max(0, y - DropBar.Height / 2), 0, 0);
        }

        /// <summary>
        /// Clearing the index together with hiding the bar keeps MoveSelectedRows from acting on a
        /// stale target.
        /// </summary>
        private void HideDropBar()
        {
            _rowDropIndex = -1;
            DropBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Ends an armed press either as a row move (commit with a real drag) or as a replayed
        /// click (no drag), and does nothing for a cancelled drag.
        /// </summary>
        private void EndRowDrag(bool commit)
        {
            if (_rowDragEnding || !_rowDragArmed)
            {
                return;
            }
            _rowDragEnding = true;

            // State is copied to locals and cleared before capture is released, so the
            // LostMouseCapture that the release raises finds _rowDragArmed false and returns.
            bool dragging = _rowDragging;
            List<OrgTerm>? moving = _rowDragItems;
            OrgTerm? anchor = _rowDragAnchor;
            DependencyObject? source = _rowDragSource;
            // Read before HideDropBar resets _rowDropIndex to -1.
            int dropIndex = _rowDropIndex;

            _rowDragArmed = false;
            _rowDragging = false;
            _rowDragItems = null;
            _rowDragAnchor = null;
            _rowDragSource = null;
            HideDropBar();
            _rowDragScrollTimer.Stop();
            Mouse.OverrideCursor = null;

            if (TermGrid.IsMouseCaptured)
            {
                TermGrid.ReleaseMouseCapture();
            }

            try
            {
                if (commit && dragging && moving != null && moving.Count > 0)
                {
                    MoveSelectedRows(moving, dropIndex);
                    return;
                }

                // A cancelled press that never moved still gets its click behaviour here.
                if (!dragging)
                {
                    FinishRowClick(anchor, source, moving);
                }
            }
            finally
            {
                _rowDragEnding = false;
            }
        }

        /// <summary>
        /// Replays what the handled press kept from the DataGrid: with several rows selected, the
        /// click narrows selection to the pressed row; with one, it starts editing the pressed cell
        /// unless that cell is read-only.
        /// </summary>
        private void FinishRowClick(OrgTerm? anchor, DependencyObject? source, List<OrgTerm>? selected)
        {
            if (anchor == null)
            {
                return;
            }
            if (selected != null && selected.Count > 1)
            {
                TermGrid.SelectedItems.Clear();
                TermGrid.SelectedItem = anchor;
                return;
            }

            DataGridCell? cell = FindAncestor<DataGridCell>(source);
            if (cell == null || cell.IsReadOnly)
            {
                return;
            }
            TermGrid.CurrentCell = new DataGridCellInfo(cell);
            TermGrid.BeginEdit();
        }

        /// <summary>
        /// Moves the dragged rows as one block to the drop index while keeping their relative
        /// order.
        /// </summary>
        private void MoveSelectedRows(IReadOnlyList<OrgTerm> moving, int dropIndex)
        {
            if (CmbEditorCompany.SelectedItem is not CompanyEdit editor || dropIndex < 0)
            {
                return;
            }

            CommitGrid();
            ObservableCollection<OrgTerm> rows = editor.Rows;
            // Drops items no longer in Rows and sorts the rest by current position, so the block
            // keeps grid order whatever order they were selected in.
            List<OrgTerm> ordered = moving
                .Where(rows.Contains)
                .OrderBy(rows.IndexOf)
                .ToList();
            if (ordered.Count == 0)
            {
                return;
            }

            List<int> indexes = ordered.Select(rows.IndexOf).ToList();
            bool contiguous = indexes.Count == 1 ||
                indexes.Zip(indexes.Skip(1), (a, b) => b == a + 1).All(same => same);
            // dropIndex counts positions before removal, so each moved row above it shifts the
            // target up by one.
            int removedBefore = indexes.Count(index => index < dropIndex);
            // With rows A B C D E, moving B and D (1 and 3) to index 5 gives removedBefore 2 and
            // insertIndex 3; after removal A C E remain and the result is A C E B D.
            int insertIndex = dropIndex - removedBefore;
            // A contiguous block dropped just before or just after itself stays where it is.
            if (contiguous && (dropIndex == indexes[0] || dropIndex == indexes[^1] + 1))
            {
                ReselectRows(ordered);
                return;
            }

            foreach (OrgTerm term in ordered)
            {
                rows.Remove(term);
            }
            // The clamp keeps the insertion inside the shortened list.
            insertIndex = Math.Clamp(insertIndex, 0, rows.Count);
            for (int i = 0; i < ordered.Count; i++)
            {
                rows.Insert(insertIndex + i, ordered[i]);
            }
            ReselectRows(ordered);
            TermGrid.ScrollIntoView(ordered[0]);
        }

        /// <summary>
        /// Restores selection and the current item to the moved rows, so a following drag can start
        /// from them.
        /// </summary>
        private void ReselectRows(IReadOnlyList<OrgTerm> rows)
        {
            TermGrid.SelectedItems.Clear();
            foreach (OrgTerm row in rows)
            {
                TermGrid.SelectedItems.Add(row);
            }
            if (rows.Count > 0)
            {
                TermGrid.CurrentItem = rows[0];
            }
            TermGrid.Focus();
        }

        /// <summary>
        /// Depth-first search of the visual tree returning the first ScrollViewer found, which for
        /// the grid is its row scroller; null before the template is applied.
        /// </summary>
        private static ScrollViewer? FindScrollViewer(DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is ScrollViewer viewer)
                {
                    return viewer;
                }
                ScrollViewer? nested = FindScrollViewer(child);
                if (nested != null)
                {
                    return nested;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks up from the element to the first T, itself included: the visual tree, or the
        /// logical tree past an element that is not a Visual, such as a Run in a cell's text. Null
        /// when there is none.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject? element) where T : DependencyObject
        {
            while (element != null && element is not T)
            {
                element = element is Visual
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }

        /// <summary>
        /// Writes every working copy back, in combo order, then persists; the window closes with
        /// DialogResult true only when Save succeeds.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            CommitGrid();
            OrgGlossary? selectedCompany = null;
            var saved = new List<OrgGlossary>();
            foreach (CompanyEdit editor in _companies)
            {
                // Reuses the stored glossary the copy came from, or creates one for a company
                // added in this window; storing it in Source keeps a second save from creating it
                // again.
                OrgGlossary company = editor.Source ?? OrgGlossary.AddCompany(editor.Name);
                editor.Source = company;
                company.ReplaceTerms(editor.Rows);
                saved.Add(company);
                if (ReferenceEquals(editor, CmbEditorCompany.SelectedItem))
                {
                    selectedCompany = company;
                }
            }

            // Companies deleted in this window are absent from saved, which is how their removal
            // takes effect.
            OrgGlossary.RetainOnly(saved);

            try
            {
                OrgGlossary.Save();
            }
            catch (Exception exception)
            {
                // On failure the dialog stays open with all edits in place so the user can try
                // again.
                AppDialogWindow.Show(this, "저장 오류", "목록을 저장하지 못했습니다.",
                    exception.Message, false, "확인", "닫기");
                return;
            }
            SavedCompany = selectedCompany;
            DialogResult = true;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Working copy of one company: Source links to the stored glossary or is null for a new
        /// company, and Rows is the collection the grid edits.
        /// </summary>
        private sealed class CompanyEdit
        {
            public OrgGlossary? Source { get; set; }
            public string Name { get; set; } = string.Empty;
            public ObservableCollection<OrgTerm> Rows { get; } = new();

            public static CompanyEdit From(OrgGlossary glossary)
            {
                // Rows hold Clone results of the stored terms, and the stored glossary is only
                // written through ReplaceTerms in BtnSave_Click.
                var editor = new CompanyEdit { Source = glossary, Name = glossary.CompanyName };
                foreach (OrgTerm term in glossary.Terms)
                {
                    editor.Rows.Add(term.Clone());
                }
                return editor;
            }
        }

        private sealed class TermMergeCounts
        {
            public int Added { get; set; }
            public int Updated { get; set; }
            public int Unchanged { get; set; }
        }

        private enum TermMerge
        {
            Added,
            Updated,
            Unchanged,
        }

        /// <summary>
        /// Merges each term into the company in order, so a later duplicate in the same batch
        /// matches a row added by an earlier one.
        /// </summary>
        private static TermMergeCounts MergeTerms(CompanyEdit company, IEnumerable<OrgTerm> terms)
        {
            var counts = new TermMergeCounts();
            foreach (OrgTerm term in terms)
            {
                TermMerge merge = MergeTerm(company, term);
                switch (merge)
                {
                    case TermMerge.Added:
                        counts.Added++;
                        break;
                    case TermMerge.Updated:
                        counts.Updated++;
                        break;
                    default:
                        counts.Unchanged++;
                        break;
                }
            }
            return counts;
        }

        /// <summary>
        /// Merges one term keyed by Korean department plus Korean title, compared ordinally against
        /// trimmed row values; a new key is appended, and a known key only has its English fields
        /// filled or overwritten.
        /// </summary>
        private static TermMerge MergeTerm(CompanyEdit company, OrgTerm term)
        {
            OrgTerm incoming = term.Clone();
            if (incoming.KoreanDepartment.Length == 0 && incoming.KoreanTitle.Length == 0)
            {
                // Without either Korean value there is no key to match on.
                return TermMerge.Unchanged;
            }

            OrgTerm? match = company.Rows.FirstOrDefault(row =>
                string.Equals(row.KoreanDepartment.Trim(), incoming.KoreanDepartment, StringComparison.Ordinal) &&
                string.Equals(row.KoreanTitle.Trim(), incoming.KoreanTitle, StringComparison.Ordinal));
            if (match == null)
            {
                company.Rows.Add(incoming);
                return TermMerge.Added;
            }

            OrgTerm clone = match.Clone();
            bool changed = false;
            // A blank incoming English value never clears an existing one: incoming ("Sales", "")
            // against a row ("Sales Dept", "Manager") changes only the department.
            if (incoming.EnglishDepartment.Length > 0 &&
                !string.Equals(clone.EnglishDepartment, incoming.EnglishDepartment, StringComparison.Ordinal))
            {
                clone.EnglishDepartment = incoming.EnglishDepartment;
                changed = true;
            }
            if (incoming.EnglishTitle.Length > 0 &&
                !string.Equals(clone.EnglishTitle, incoming.EnglishTitle, StringComparison.Ordinal))
            {
                clone.EnglishTitle = incoming.EnglishTitle;
                changed = true;
            }
            if (!changed)
            {
                return TermMerge.Unchanged;
            }

            int index = company.Rows.IndexOf(match);
            // The row is replaced with an edited clone rather than changed in place, and the
            // replacement makes the ObservableCollection notify the grid.
            company.Rows[index] = clone;
            return TermMerge.Updated;
        }

        private static (string Summary, string Detail) FormatMergeMessage(TermMergeCounts counts)
            => FormatMergeMessage(counts.Added, counts.Updated, counts.Unchanged);

        /// <summary>
        /// Builds the result text; the unchanged sentence is added only when that count is above
        /// zero, so 2 added, 1 updated and 0 unchanged gives only the first sentence.
        /// </summary>
        private static (string Summary, string Detail) FormatMergeMessage(int added, int updated, int unchanged)
        {
            string summary = $"추가 {added}개, 영문 수정 {updated}개입니다.";
            if (unchanged > 0)
            {
                summary += $" 같은 내용 {unchanged}개는 그대로 두었습니다.";
            }
            string detail = "표에서 확인한 뒤 저장하세요. 표에서 직접 고치는 것도 그대로 됩니다.";
            return (summary, detail);
        }

        /// <summary>
        /// Commits a pending cell edit, then its row, so Rows holds what the user typed before
        /// anything reads, moves or replaces rows; an InvalidOperationException from either commit
        /// is ignored so callers carry on.
        /// </summary>
        private void CommitGrid()
        {
            try
            {
                TermGrid.CommitEdit(DataGridEditingUnit.Cell, true);
                TermGrid.CommitEdit(DataGridEditingUnit.Row, true);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
