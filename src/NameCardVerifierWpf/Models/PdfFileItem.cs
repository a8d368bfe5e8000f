/*
 * Holds one PDF's row in a bound list: its path, status badge, data-kind badge and verification
 * report. Each setter stores its value and raises PropertyChanged so bound controls refresh.
 * FileName and FileSizeDisplay have no backing fields and are computed from FilePath whenever they
 * are read. The FilePath setter therefore announces them as well. A new item shows its initial
 * status text on a gray badge, and its data-kind badge stays collapsed until a caller sets it.
 */
using NameCardVerifier.Models;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace NameCardVerifierWpf.Models;

/// <summary>
/// 리스트 바인딩용 — PDF 한 건의 상태·결과 표시 모델.
/// </summary>
public class PdfFileItem : INotifyPropertyChanged
{
    private string _filePath = string.Empty;
    private string _statusText = "대기 중";
    /// <summary>
    /// Field initializers run per instance, so each item gets its own brush object.
    /// </summary>
    private Brush _statusBrush = new SolidColorBrush(Color.FromRgb(100, 116, 139));
    private string _dataKindText = string.Empty;
    private Brush _dataKindBrush = Brushes.Transparent;
    private Brush _dataKindBackground = Brushes.Transparent;
    /// <summary>
    /// Both data-kind brushes start transparent and the badge starts collapsed, so nothing shows
    /// until a kind is assigned.
    /// </summary>
    private Visibility _dataKindVisibility = Visibility.Collapsed;
    private VerificationReport? _report;

    public string FilePath
    {
        get => _filePath;
        set
        {
            _filePath = value;
            OnPropertyChanged(nameof(FilePath));
            // These two derived properties change only through FilePath, so without these calls
            // their bindings would keep showing the old name and size.
            OnPropertyChanged(nameof(FileName));
            OnPropertyChanged(nameof(FileSizeDisplay));
        }
    }

    public string FileName => Path.GetFileName(FilePath);

    public string FileSizeDisplay
    {
        get
        {
            try
            {
                // The size is read from disk on every get, so it reflects the file at read time.
                if (File.Exists(FilePath))
                {
                    long bytes = new FileInfo(FilePath).Length;
                    // From 1,048,576 bytes upward the size shows in MB, otherwise in KB; 1,572,864
                    // bytes gives "1.5 MB" and 512,000 bytes gives "500.0 KB".
                    return bytes >= 1048576
                        ? $"{bytes / 1048576.0:0.0} MB"
                        : $"{bytes / 1024.0:0.0} KB";
                }
            }
            catch { /* ignore */ }
            // A file that is missing, or any exception while reading it, yields "-".
            return "-";
        }
    }

    public string StatusText
    {
        get => _statusText;
        set { _statusText = value; OnPropertyChanged(nameof(StatusText)); }
    }

    /// <summary>상태 뱃지 배경 색 (처리중·완료 등)</summary>
    public Brush StatusBrush
    {
        get => _statusBrush;
        set { _statusBrush = value; OnPropertyChanged(nameof(StatusBrush)); }
    }

    public string DataKindText
    {
        get => _dataKindText;
        set { _dataKindText = value; OnPropertyChanged(nameof(DataKindText)); }
    }

    public Brush DataKindBrush
    {
        get => _dataKindBrush;
        set { _dataKindBrush = value; OnPropertyChanged(nameof(DataKindBrush)); }
    }

    /// <summary>데이터종류 뱃지 배경</summary>
    public Brush DataKindBackground
    {
        get => _dataKindBackground;
        set { _dataKindBackground = value; OnPropertyChanged(nameof(DataKindBackground)); }
    }

    /// <summary>데이터종류 미분류일 때 숨김</summary>
    public Visibility DataKindVisibility
    {
        get => _dataKindVisibility;
        set { _dataKindVisibility = value; OnPropertyChanged(nameof(DataKindVisibility)); }
    }

    public VerificationReport? Report
    {
        get => _report;
        // Stays null until a caller assigns a report.
        set { _report = value; OnPropertyChanged(nameof(Report)); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills the name only when the argument is omitted; FilePath passes its names
    /// explicitly.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
