/*
 * Applies a switchable color theme across the WPF application, remembers the choice in a text file
 * under local app data, and exposes the theme's brushes to code. ThemeManager copies every Color
 * property of the active ThemePalette into application-level SolidColorBrush resources under
 * "Theme." keys. It also overrides SystemColors and ComboBox/DataGrid keys and recolors each open
 * window's native title bar through DWM. Initialize should run once at startup before anything
 * reads brushes; Cycle then steps to the next theme and saves it. ThemeBrushes resolves the same
 * "Theme." keys on every access.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace NameCardVerifierWpf;

public static class ThemeManager
{
    /// <summary>
    /// DWM window attribute ids passed to DwmSetWindowAttribute in ApplyCaption.
    /// </summary>
    private const int DwmwaUseImmersiveDarkMode = 20;
    private const int DwmwaBorderColor = 34;
    private const int DwmwaCaptionColor = 35;
    private const int DwmwaTextColor = 36;
    /// <summary>
    /// SetWindowPos flags; combined in ApplyCaption they only make the frame redraw, without
    /// moving, resizing, reordering or activating the window.
    /// </summary>
    private const uint SwpFrameChanged = 0x0020;
    private const uint SwpNoMove = 0x0002;
    private const uint SwpNoSize = 0x0001;
    private const uint SwpNoZOrder = 0x0004;
    private const uint SwpNoActivate = 0x0010;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

    /// <summary>
    /// Starts as White, but Initialize replaces it with the saved kind; Apply sets it before
    /// touching resources, so ApplyCaption reads the new palette.
    /// </summary>
    public static ThemePalette Current { get; private set; } = ThemePalette.For(ThemeKind.White);
    /// <summary>
    /// Read-only preview of the palette Cycle would apply, following NextKind.
    /// </summary>
    public static ThemePalette Next => ThemePalette.For(NextKind(Current.Kind));
    /// <summary>
    /// Raised with a null sender after resources and captions have been updated and the choice
    /// saved.
    /// </summary>
    public static event EventHandler? Changed;

    /// <summary>
    /// Calls EnsureReadable on every ThemeKind's palette before the first Apply, then applies the
    /// stored kind with save false, so startup never rewrites the file.
    /// </summary>
    public static void Initialize()
    {
        foreach (var kind in Enum.GetValues<ThemeKind>())
        {
            ThemePalette.For(kind).EnsureReadable();
        }

        Apply(ThemePalette.For(LoadKind()), save: false);
    }

    public static void Cycle() => Apply(Next, save: true);

    /// <summary>Keeps native title bars tied to the remembered theme as windows open.</summary>
    public static void Attach(Window window)
    {
        // At SourceInitialized the native handle exists, so this catches windows opened after the
        // last Apply, whose handle was still zero then.
        window.SourceInitialized += (_, _) => ApplyCaption(window);
    }

    /// <summary>Returns the shared brush that follows future theme changes.</summary>
    public static SolidColorBrush Brush(string paletteProperty) =>
        (SolidColorBrush)Application.Current.FindResource(ResourceKey(paletteProperty));

    /// <summary>
    /// The order matters: Current first, then resources, then captions, then saving, then the
    /// Changed event, so listeners see a fully applied theme.
    /// </summary>
    private static void Apply(ThemePalette palette, bool save)
    {
        Current = palette;
        var resources = Application.Current.Resources;
        // Reflection picks only public instance properties declared on ThemePalette itself whose
        // type is Color; for example DropZoneBorder becomes key "Theme.DropZoneBorder", matching
        // what ThemeBrushes looks up through nameof.
        foreach (var property in typeof(ThemePalette).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (property.PropertyType != typeof(Color))
            {
                continue;
            }

            SetBrush(resources, ResourceKey(property.Name), (Color)property.GetValue(palette)!);
        }

        // Overrides the system brush keys so stock controls that use them follow the palette
        // instead of the OS colors.
        SetBrush(resources, SystemColors.WindowBrushKey, palette.InputBackground);
        SetBrush(resources, SystemColors.WindowTextBrushKey, palette.TextPrimary);
        SetBrush(resources, SystemColors.ControlBrushKey, palette.SurfaceMuted);
        SetBrush(resources, SystemColors.ControlTextBrushKey, palette.TextPrimary);
        SetBrush(resources, SystemColors.ControlLightBrushKey, palette.CardBackground);
        SetBrush(resources, SystemColors.ControlLightLightBrushKey, palette.CardBackground);
        SetBrush(resources, SystemColors.ControlDarkBrushKey, palette.CardBorder);
        SetBrush(resources, SystemColors.MenuBrushKey, palette.MenuPopupBackground);
        SetBrush(resources, SystemColors.MenuTextBrushKey, palette.MenuForeground);
        SetBrush(resources, SystemColors.MenuBarBrushKey, palette.MenuBackground);
        SetBrush(resources, SystemColors.HighlightBrushKey, palette.AccentFill);
        SetBrush(resources, SystemColors.HighlightTextBrushKey, palette.OnAccent);
        SetBrush(resources, SystemColors.InactiveSelectionHighlightBrushKey, palette.AccentSoft);
        SetBrush(resources, SystemColors.InactiveSelectionHighlightTextBrushKey, palette.TextPrimary);
        SetBrush(resources, SystemColors.GrayTextBrushKey, palette.TextMuted);
        SetBrush(resources, SystemColors.WindowFrameBrushKey, palette.CardBorder);
        SetBrush(resources, SystemColors.InfoBrushKey, palette.CardBackground);
        SetBrush(resources, SystemColors.InfoTextBrushKey, palette.TextPrimary);
        // String keys by which ComboBox and DataGrid templates can resolve their brushes, set here
        // so their backgrounds, hover and selection colors follow the theme too.
        SetBrush(resources, "ComboBoxBackground", palette.InputBackground);
        SetBrush(resources, "ComboBoxBackgroundFocused", palette.InputBackground);
        SetBrush(resources, "ComboBoxBackgroundPointerOver", palette.SurfaceMuted);
        SetBrush(resources, "ComboBoxBackgroundDisabled", palette.SurfaceMuted);
        SetBrush(resources, "ComboBoxForeground", palette.TextPrimary);
        SetBrush(resources, "ComboBoxForegroundDisabled", palette.TextMuted);
        SetBrush(resources, "ComboBoxBorderBrushDisabled", palette.InputBorder);
        SetBrush(resources, "ComboBoxBorderBrushFocused", palette.Accent);
        SetBrush(resources, "ComboBoxDropDownGlyphForeground", palette.TextSecondary);
        SetBrush(resources, "ComboBoxDropDownBackground", palette.MenuPopupBackground);
        SetBrush(resources, "ComboBoxDropDownBorderBrush", palette.MenuBorder);
        SetBrush(resources, "ComboBoxItemPillFillBrush", palette.Accent);
        SetBrush(resources, "ComboBoxItemBackgroundSelected", palette.MenuHover);
        SetBrush(resources, "ComboBoxItemForeground", palette.TextPrimary);
        SetBrush(resources, "ComboBoxItemForegroundSelected", palette.TextPrimary);
        SetBrush(resources, "DataGridRowSelectedBackgroundThemeBrush", palette.AccentSoft);
        SetBrush(resources, "DataGridRowSelectedForegroundThemeBrush", palette.TextPrimary);

        // Only windows that already have a handle are recolored; ApplyCaption returns early for
        // the rest.
        var windows = Application.Current.Windows;
        if (windows is not null)
        {
            foreach (Window window in windows)
            {
                ApplyCaption(window);
            }
        }

        if (save)
        {
            Save(palette.Kind);
        }

        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Sets immersive dark mode (which governs the caption buttons) plus caption, text and border
    /// colors, then forces a frame repaint so the change shows at once.
    /// </summary>
    private static void ApplyCaption(Window window)
    {
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
        {
            return;
        }

        var palette = Current;
        // The attribute takes an int flag, so the bool becomes 1 or 0.
        var darkButtons = palette.UseDarkCaptionButtons ? 1 : 0;
        DwmSetWindowAttribute(handle, DwmwaUseImmersiveDarkMode, ref darkButtons, sizeof(int));

        var captionBackground = ColorRef(palette.CaptionBackground);
        var captionForeground = ColorRef(palette.CaptionForeground);
        var captionBorder = ColorRef(palette.CaptionBorder);
        DwmSetWindowAttribute(handle, DwmwaCaptionColor, ref captionBackground, sizeof(int));
        DwmSetWindowAttribute(handle, DwmwaTextColor, ref captionForeground, sizeof(int));
        DwmSetWindowAttribute(handle, DwmwaBorderColor, ref captionBorder, sizeof(int));
        SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
            SwpNoMove | SwpNoSize | SwpNoZOrder | SwpNoActivate | SwpFrameChanged);
    }

    /// <summary>
    /// An unfrozen brush already stored under the key is recolored in place, so every holder of
    /// that instance, including brushes returned by Brush, updates. A missing, frozen or
    /// non-SolidColorBrush entry is replaced, which reaches only DynamicResource lookups.
    /// </summary>
    private static void SetBrush(ResourceDictionary resources, object key, Color color)
    {
        if (resources[key] is SolidColorBrush brush && !brush.IsFrozen)
        {
            brush.Color = color;
        }
        else
        {
            resources[key] = new SolidColorBrush(color);
        }
    }

    /// <summary>
    /// Shared by Apply and Brush so both use the same key scheme.
    /// </summary>
    private static string ResourceKey(string paletteProperty) => "Theme." + paletteProperty;

    /// <summary>
    /// Cycles White → Ivory → Dark → White; any other kind also falls back to White.
    /// </summary>
    private static ThemeKind NextKind(ThemeKind kind) => kind switch
    {
        ThemeKind.White => ThemeKind.Ivory,
        ThemeKind.Ivory => ThemeKind.Dark,
        _ => ThemeKind.White,
    };

    /// <summary>
    /// A missing, unreadable or unparsable file, or any exception while reading it, yields White.
    /// Surrounding whitespace is trimmed, and the case-sensitive Enum.TryParse also accepts numeric
    /// text.
    /// </summary>
    private static ThemeKind LoadKind()
    {
        try
        {
            if (File.Exists(StorePath) && Enum.TryParse(File.ReadAllText(StorePath).Trim(), out ThemeKind kind))
            {
                return kind;
            }
        }
        catch
        {
        }

        return ThemeKind.White;
    }

    /// <summary>
    /// Creates the folder if needed and writes the enum name; any failure is swallowed, so the
    /// theme is simply not remembered.
    /// </summary>
    private static void Save(ThemeKind kind)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
            File.WriteAllText(StorePath, kind.ToString());
        }
        catch
        {
        }
    }

    private static string StorePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NameCardVerifier", "theme.txt");

    /// <summary>
    /// Packs the color as a Win32 COLORREF, 0x00BBGGRR, and alpha is dropped: R=0x12, G=0x34,
    /// B=0x56 gives 0x563412.
    /// </summary>
    private static int ColorRef(Color color) =>
        color.R | (color.G << 8) | (color.B << 16);
}

/// <summary>
/// Convenience accessors for code-behind. Each read calls FindResource again, so it throws if
/// Initialize has not yet created the key.
/// </summary>
public static class ThemeBrushes
{
    public static SolidColorBrush DropZoneBackground => ThemeManager.Brush(nameof(ThemePalette.DropZoneBackground));
    public static SolidColorBrush DropZoneBorder => ThemeManager.Brush(nameof(ThemePalette.DropZoneBorder));
    public static SolidColorBrush DropZoneHoverBackground => ThemeManager.Brush(nameof(ThemePalette.DropZoneHoverBackground));
    public static SolidColorBrush DropZoneHoverBorder => ThemeManager.Brush(nameof(ThemePalette.DropZoneHoverBorder));
    public static SolidColorBrush StatusWaiting => ThemeManager.Brush(nameof(ThemePalette.StatusWaiting));
    public static SolidColorBrush StatusRunning => ThemeManager.Brush(nameof(ThemePalette.StatusRunning));
    public static SolidColorBrush StatusPass => ThemeManager.Brush(nameof(ThemePalette.StatusPass));
    public static SolidColorBrush StatusFail => ThemeManager.Brush(nameof(ThemePalette.StatusFail));
    public static SolidColorBrush TextMuted => ThemeManager.Brush(nameof(ThemePalette.TextMuted));
    public static SolidColorBrush Success => ThemeManager.Brush(nameof(ThemePalette.Success));
    public static SolidColorBrush Error => ThemeManager.Brush(nameof(ThemePalette.Error));
    public static SolidColorBrush KindMixedForeground => ThemeManager.Brush(nameof(ThemePalette.KindMixedForeground));
    public static SolidColorBrush KindMixedBackground => ThemeManager.Brush(nameof(ThemePalette.KindMixedBackground));
    public static SolidColorBrush KindOutlineForeground => ThemeManager.Brush(nameof(ThemePalette.KindOutlineForeground));
    public static SolidColorBrush KindOutlineBackground => ThemeManager.Brush(nameof(ThemePalette.KindOutlineBackground));
    public static SolidColorBrush KindTextForeground => ThemeManager.Brush(nameof(ThemePalette.KindTextForeground));
    public static SolidColorBrush KindTextBackground => ThemeManager.Brush(nameof(ThemePalette.KindTextBackground));
    public static SolidColorBrush LogText => ThemeManager.Brush(nameof(ThemePalette.LogText));
    public static SolidColorBrush LogAccent => ThemeManager.Brush(nameof(ThemePalette.LogAccent));
    public static SolidColorBrush LogRule => ThemeManager.Brush(nameof(ThemePalette.LogRule));
    public static SolidColorBrush LogPass => ThemeManager.Brush(nameof(ThemePalette.LogPass));
    public static SolidColorBrush LogFail => ThemeManager.Brush(nameof(ThemePalette.LogFail));
    public static SolidColorBrush LogPath => ThemeManager.Brush(nameof(ThemePalette.LogPath));
    public static SolidColorBrush LogDetail => ThemeManager.Brush(nameof(ThemePalette.LogDetail));
    public static SolidColorBrush LogWarning => ThemeManager.Brush(nameof(ThemePalette.LogWarning));
    public static SolidColorBrush LogInfo => ThemeManager.Brush(nameof(ThemePalette.LogInfo));
    public static SolidColorBrush LogDiff => ThemeManager.Brush(nameof(ThemePalette.LogDiff));
    public static SolidColorBrush LogMissing => ThemeManager.Brush(nameof(ThemePalette.LogMissing));
    public static SolidColorBrush LogAlert => ThemeManager.Brush(nameof(ThemePalette.LogAlert));
    public static SolidColorBrush LogMuted => ThemeManager.Brush(nameof(ThemePalette.LogMuted));
}
