/*
 * Holds the full set of colors for one UI theme as init-only Color properties and builds the three
 * fixed palettes, which For picks by ThemeKind. Each factory fills the properties through C, which
 * turns a six-digit RRGGBB hex string into an opaque Color. EnsureReadable measures each listed
 * text-on-background pair with the WCAG 2.x relative-luminance contrast formula, using Contrast
 * and Luminance. It also checks that the caption-button flag fits how light the caption background
 * is. It gathers every failing pair before throwing one InvalidOperationException, so a single
 * call reports all unreadable combinations of a theme at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace NameCardVerifierWpf;

/// <summary>
/// Properties are init-only, so a palette's colors are fixed once its object initializer has run. A
/// property left unset keeps default(Color), and because Luminance reads only R, G and B, that
/// value counts as black in every check.
/// </summary>
public sealed class ThemePalette
{
    /// <summary>
    /// Each factory sets this to the kind it builds. Because of For's fallback, a palette requested
    /// with an unlisted kind still reports White here.
    /// </summary>
    public ThemeKind Kind { get; init; }
    /// <summary>
    /// EnsureReadable quotes this name at the head of its exception message, which tells the reader
    /// which theme failed.
    /// </summary>
    public string DisplayName { get; init; } = "";
    /// <summary>
    /// Must be true exactly when CaptionBackground has luminance at or below 0.4. EnsureReadable
    /// reports a mismatch in either direction, and of the three palettes only Dark sets it true.
    /// </summary>
    public bool UseDarkCaptionButtons { get; init; }

    /// <summary>
    /// CaptionForeground is measured against this color, and its luminance alone decides the value
    /// UseDarkCaptionButtons must hold.
    /// </summary>
    public Color CaptionBackground { get; init; }
    public Color CaptionForeground { get; init; }
    public Color CaptionBorder { get; init; }
    /// <summary>
    /// Background for three checks: TextPrimary, TextMuted and Accent are each measured against it
    /// as well as against the card.
    /// </summary>
    public Color WindowBackground { get; init; }
    public Color MenuBackground { get; init; }
    public Color MenuForeground { get; init; }
    public Color MenuBorder { get; init; }
    public Color MenuHover { get; init; }
    public Color MenuPopupBackground { get; init; }
    public Color HeaderBackground { get; init; }
    public Color HeaderTitle { get; init; }
    public Color HeaderSubtitle { get; init; }
    public Color StatusBarBackground { get; init; }
    public Color StatusBarForeground { get; init; }
    public Color StatusBarMuted { get; init; }
    public Color CardBackground { get; init; }
    public Color CardBorder { get; init; }
    public Color TextPrimary { get; init; }
    public Color TextSecondary { get; init; }
    public Color TextMuted { get; init; }
    /// <summary>
    /// Accent is a text color, checked on both card and window backgrounds, while AccentFill is a
    /// fill drawn under OnAccent text. The two differ in every palette.
    /// </summary>
    public Color Accent { get; init; }
    public Color AccentFill { get; init; }
    /// <summary>
    /// The single foreground checked against AccentFill, PrimaryHover and PrimaryPressed, so all
    /// three fills must keep at least 4.5:1 against it.
    /// </summary>
    public Color OnAccent { get; init; }
    public Color AccentSoft { get; init; }
    public Color SurfaceMuted { get; init; }
    public Color InputBackground { get; init; }
    public Color InputBorder { get; init; }
    /// <summary>
    /// Checked under TextPrimary as the background of a plain grid row.
    /// </summary>
    public Color GridAltRow { get; init; }
    public Color GridHeaderBackground { get; init; }
    public Color GridHeaderForeground { get; init; }
    public Color InfoBandBackground { get; init; }
    public Color InfoBandForeground { get; init; }
    public Color PrimaryHover { get; init; }
    public Color PrimaryPressed { get; init; }
    public Color PrimaryDisabledBackground { get; init; }
    public Color PrimaryDisabledForeground { get; init; }
    public Color SecondaryBackground { get; init; }
    public Color SecondaryForeground { get; init; }
    public Color SecondaryBorder { get; init; }
    public Color SecondaryHoverBackground { get; init; }
    public Color SecondaryHoverBorder { get; init; }
    public Color SecondaryPressedBackground { get; init; }
    public Color DangerBackground { get; init; }
    public Color DangerForeground { get; init; }
    public Color DangerBorder { get; init; }
    public Color DangerHoverBackground { get; init; }
    public Color DangerHoverBorder { get; init; }
    public Color DangerPressedBackground { get; init; }
    public Color MinusBackground { get; init; }
    public Color MinusForeground { get; init; }
    public Color MinusBorder { get; init; }
    public Color MinusHoverBackground { get; init; }
    public Color MinusHoverForeground { get; init; }
    public Color MinusPressedBackground { get; init; }
    public Color DropZoneBackground { get; init; }
    public Color DropZoneBorder { get; init; }
    public Color DropZoneHoverBackground { get; init; }
    public Color DropZoneHoverBorder { get; init; }
    public Color DropZoneTitle { get; init; }
    public Color DropZoneHint { get; init; }
    public Color FileItemBackground { get; init; }
    public Color FileItemBorder { get; init; }
    public Color PdfBadgeBackground { get; init; }
    public Color PdfBadgeForeground { get; init; }
    public Color BadgeBackground { get; init; }
    public Color StatusWaiting { get; init; }
    public Color StatusRunning { get; init; }
    public Color StatusPass { get; init; }
    public Color StatusFail { get; init; }
    public Color Success { get; init; }
    public Color Error { get; init; }
    public Color KindMixedForeground { get; init; }
    public Color KindMixedBackground { get; init; }
    public Color KindOutlineForeground { get; init; }
    public Color KindOutlineBackground { get; init; }
    public Color KindTextForeground { get; init; }
    public Color KindTextBackground { get; init; }
    public Color LogBackground { get; init; }
    public Color LogHeaderBackground { get; init; }
    public Color LogHeaderForeground { get; init; }
    public Color LogText { get; init; }
    public Color LogMuted { get; init; }
    public Color LogAccent { get; init; }
    public Color LogRule { get; init; }
    public Color LogPass { get; init; }
    public Color LogFail { get; init; }
    public Color LogPath { get; init; }
    public Color LogDetail { get; init; }
    public Color LogWarning { get; init; }
    public Color LogInfo { get; init; }
    public Color LogDiff { get; init; }
    public Color LogMissing { get; init; }
    public Color LogAlert { get; init; }

    /// <summary>
    /// Maps ThemeKind.Ivory and ThemeKind.Dark to their palettes. ThemeKind.White and any other
    /// value, including an undefined integer cast to ThemeKind, fall to White. Each call builds a
    /// new object.
    /// </summary>
    public static ThemePalette For(ThemeKind kind) => kind switch
    {
        ThemeKind.Ivory => Ivory(),
        ThemeKind.Dark => Dark(),
        _ => White(),
    };

    /// <summary>Verify every foreground/background pair met by the renderer.</summary>
    public void EnsureReadable()
    {
        // Failures are collected instead of thrown one at a time, so the exception lists every bad
        // pair of the theme. No border color, and neither AccentSoft nor SurfaceMuted, takes part
        // in any check.
        var failures = new List<string>();
        // Local helper that appends one line for each pair below 4.5:1. The line holds the label,
        // the ratio to two decimals, then both colors as #RRGGBB. For example, OnAccent #FFFFFF on
        // AccentFill #2563EB gives about 5.17:1 and passes.
        void Pair(string name, Color foreground, Color background)
        {
            // Contrast orders the two luminances itself, so swapping foreground and background
            // gives the same ratio.
            var ratio = Contrast(foreground, background);
            // A ratio of exactly 4.5 passes; only values strictly below it are recorded.
            if (ratio < 4.5)
                failures.Add($"{name} {ratio:0.00}:1 ({Hex(foreground)} / {Hex(background)})");
        }
        // The window buttons belong to the title bar. A dark title bar with
        // dark System buttons turns minimize/maximize/close into one dark block.
        if ((Luminance(CaptionBackground) > 0.4) == UseDarkCaptionButtons)
            failures.Add("제목 표시줄 단추색이 제목 표시줄 배경과 어울리지 않습니다.");
        // The caption check above compares luminance against 0.4 and is not a contrast ratio.
        // White's #F8FAFC comes to about 0.95 and Dark's #090D16 to about 0.004, so the flag must
        // be false for the first and true for the second.
        Pair("제목 표시줄", CaptionForeground, CaptionBackground);
        Pair("메뉴", MenuForeground, MenuBackground);
        Pair("메뉴 팝업", MenuForeground, MenuPopupBackground);
        Pair("메뉴 호버", MenuForeground, MenuHover);
        Pair("헤더 제목", HeaderTitle, HeaderBackground);
        Pair("헤더 설명", HeaderSubtitle, HeaderBackground);
        Pair("본문 배경", TextPrimary, WindowBackground);
        Pair("카드 본문", TextPrimary, CardBackground);
        Pair("카드 보조", TextSecondary, CardBackground);
        Pair("카드 흐림", TextMuted, CardBackground);
        // Checkbox/radio/watermark descend from window Foreground and use
        // TextMuted directly on the window background.
        Pair("창 흐림", TextMuted, WindowBackground);
        // Accent is checked on both surfaces because the card and window backgrounds differ in all
        // three palettes.
        Pair("강조 글자", Accent, CardBackground);
        Pair("강조 글자(창)", Accent, WindowBackground);
        // The same OnAccent/AccentFill pair is checked again at the end as the grid selection, so
        // if it fails it appears twice under two labels.
        Pair("강조 버튼", OnAccent, AccentFill);
        Pair("강조 버튼 호버", OnAccent, PrimaryHover);
        Pair("강조 버튼 누름", OnAccent, PrimaryPressed);
        Pair("비활성 버튼", PrimaryDisabledForeground, PrimaryDisabledBackground);
        Pair("보조 버튼", SecondaryForeground, SecondaryBackground);
        Pair("보조 버튼 호버", SecondaryForeground, SecondaryHoverBackground);
        Pair("보조 버튼 누름", SecondaryForeground, SecondaryPressedBackground);
        Pair("삭제 버튼", DangerForeground, DangerBackground);
        Pair("삭제 버튼 호버", DangerForeground, DangerHoverBackground);
        Pair("삭제 버튼 누름", DangerForeground, DangerPressedBackground);
        Pair("빼기 버튼", MinusForeground, MinusBackground);
        // In the hover and pressed states MinusHoverForeground replaces MinusForeground, so both
        // of those backgrounds are measured against it.
        Pair("빼기 버튼 호버", MinusHoverForeground, MinusHoverBackground);
        Pair("빼기 버튼 누름", MinusHoverForeground, MinusPressedBackground);
        Pair("상태 표시줄", StatusBarForeground, StatusBarBackground);
        Pair("상태 표시줄 흐림", StatusBarMuted, StatusBarBackground);
        Pair("드롭 안내", DropZoneTitle, DropZoneBackground);
        Pair("드롭 설명", DropZoneHint, DropZoneBackground);
        Pair("드롭 안내 호버", DropZoneTitle, DropZoneHoverBackground);
        Pair("파일 이름", TextPrimary, FileItemBackground);
        Pair("파일 경로", TextMuted, FileItemBackground);
        Pair("PDF 배지", PdfBadgeForeground, PdfBadgeBackground);
        // The four status colors share BadgeBackground, so changing that one color affects all
        // four of these checks.
        Pair("대기 배지", StatusWaiting, BadgeBackground);
        Pair("진행 배지", StatusRunning, BadgeBackground);
        Pair("통과 배지", StatusPass, BadgeBackground);
        Pair("실패 배지", StatusFail, BadgeBackground);
        Pair("정상 수치", Success, CardBackground);
        Pair("오류 수치", Error, CardBackground);
        Pair("혼합 배지", KindMixedForeground, KindMixedBackground);
        Pair("아웃라인 배지", KindOutlineForeground, KindOutlineBackground);
        Pair("글자 배지", KindTextForeground, KindTextBackground);
        Pair("로그 본문", LogText, LogBackground);
        Pair("로그 머리글", LogHeaderForeground, LogHeaderBackground);
        // Log status text sits on the header band, not on the log body, so LogMuted is measured
        // against LogHeaderBackground. The remaining Log colors use LogBackground.
        Pair("로그 상태", LogMuted, LogHeaderBackground);
        Pair("로그 강조", LogAccent, LogBackground);
        Pair("로그 구분선", LogRule, LogBackground);
        Pair("로그 통과", LogPass, LogBackground);
        Pair("로그 실패", LogFail, LogBackground);
        Pair("로그 경로", LogPath, LogBackground);
        Pair("로그 상세", LogDetail, LogBackground);
        Pair("로그 경고", LogWarning, LogBackground);
        Pair("로그 안내", LogInfo, LogBackground);
        Pair("로그 차이", LogDiff, LogBackground);
        Pair("로그 미기재", LogMissing, LogBackground);
        Pair("로그 알림", LogAlert, LogBackground);
        Pair("표 머리", GridHeaderForeground, GridHeaderBackground);
        Pair("입력칸", TextPrimary, InputBackground);
        Pair("안내 띠", InfoBandForeground, InfoBandBackground);
        // A DataGrid row inherits the window Foreground, not the cell text style.
        Pair("표 선택", OnAccent, AccentFill);
        Pair("표 기본 행", TextPrimary, GridAltRow);

        // Throws only after every pair has been measured. The message starts with DisplayName and
        // lists one failure per line; a palette that passes returns without any change.
        if (failures.Count > 0)
            throw new InvalidOperationException(
                $"'{DisplayName}' 테마에 읽기 어려운 색 조합이 있습니다.\n" + string.Join("\n", failures));
    }

    /// <summary>
    /// Light palette on near-white surfaces. Each value is an RRGGBB string without '#' that C
    /// parses when the palette is built, and UseDarkCaptionButtons is false because the caption's
    /// luminance is about 0.95.
    /// </summary>
    private static ThemePalette White() => new()
    {
        Kind = ThemeKind.White, DisplayName = "화이트",
        UseDarkCaptionButtons = false,
        CaptionBackground = C("F8FAFC"), CaptionForeground = C("0F172A"), CaptionBorder = C("CBD5E1"),
        WindowBackground = C("F1F5F9"), MenuBackground = C("FFFFFF"), MenuForeground = C("0F172A"),
        MenuBorder = C("E2E8F0"), MenuHover = C("EEF2F7"), MenuPopupBackground = C("FFFFFF"),
        HeaderBackground = C("FFFFFF"), HeaderTitle = C("0F172A"), HeaderSubtitle = C("475569"),
        StatusBarBackground = C("F1F5F9"), StatusBarForeground = C("334155"), StatusBarMuted = C("475569"),
        CardBackground = C("FFFFFF"), CardBorder = C("E2E8F0"), TextPrimary = C("0F172A"),
        TextSecondary = C("334155"), TextMuted = C("546578"), Accent = C("1D4ED8"), AccentFill = C("2563EB"),
        OnAccent = C("FFFFFF"), AccentSoft = C("DBEAFE"), SurfaceMuted = C("F8FAFC"), InputBackground = C("FFFFFF"),
        InputBorder = C("CBD5E1"), GridAltRow = C("FFF3DE"), GridHeaderBackground = C("F8FAFC"),
        GridHeaderForeground = C("0F172A"), InfoBandBackground = C("F8FAFC"), InfoBandForeground = C("334155"),
        PrimaryHover = C("1E40AF"), PrimaryPressed = C("1E3A8A"), PrimaryDisabledBackground = C("E2E8F0"),
        PrimaryDisabledForeground = C("475569"), SecondaryBackground = C("FFFFFF"), SecondaryForeground = C("334155"),
        SecondaryBorder = C("CBD5E1"), SecondaryHoverBackground = C("F8FAFC"), SecondaryHoverBorder = C("94A3B8"),
        SecondaryPressedBackground = C("E2E8F0"), DangerBackground = C("FEF2F2"), DangerForeground = C("991B1B"),
        DangerBorder = C("FECACA"), DangerHoverBackground = C("FEE2E2"), DangerHoverBorder = C("F87171"),
        DangerPressedBackground = C("FECACA"), MinusBackground = C("FEE2E2"), MinusForeground = C("991B1B"),
        MinusBorder = C("FECACA"), MinusHoverBackground = C("B91C1C"), MinusHoverForeground = C("FFFFFF"),
        MinusPressedBackground = C("991B1B"), DropZoneBackground = C("F8FAFC"), DropZoneBorder = C("93C5FD"),
        DropZoneHoverBackground = C("DBEAFE"), DropZoneHoverBorder = C("2563EB"), DropZoneTitle = C("1E293B"),
        DropZoneHint = C("475569"), FileItemBackground = C("FFFFFF"), FileItemBorder = C("E2E8F0"),
        PdfBadgeBackground = C("FEE2E2"), PdfBadgeForeground = C("991B1B"), BadgeBackground = C("F1F5F9"),
        StatusWaiting = C("475569"), StatusRunning = C("1D4ED8"), StatusPass = C("166534"),
        StatusFail = C("991B1B"), Success = C("166534"), Error = C("991B1B"),
        KindMixedForeground = C("92400E"), KindMixedBackground = C("FEF3C7"),
        KindOutlineForeground = C("9A3412"), KindOutlineBackground = C("FFEDD5"),
        KindTextForeground = C("1E3A8A"), KindTextBackground = C("DBEAFE"),
        LogBackground = C("F8FAFC"), LogHeaderBackground = C("FFFFFF"), LogHeaderForeground = C("0F172A"),
        LogText = C("0F172A"), LogMuted = C("546578"), LogAccent = C("1D4ED8"), LogRule = C("546578"),
        LogPass = C("166534"), LogFail = C("991B1B"), LogPath = C("475569"), LogDetail = C("334155"),
        LogWarning = C("92400E"), LogInfo = C("1E40AF"), LogDiff = C("C2410C"), LogMissing = C("475569"),
        LogAlert = C("A21CAF"),
    };

    /// <summary>
    /// Warm light palette. It shares Accent, AccentFill, OnAccent and PrimaryHover with White but
    /// has its own PrimaryPressed. Unlike White, it keeps MinusHoverForeground dark on a light
    /// MinusHoverBackground.
    /// </summary>
    private static ThemePalette Ivory() => new()
    {
        Kind = ThemeKind.Ivory, DisplayName = "아이보리",
        UseDarkCaptionButtons = false,
        CaptionBackground = C("FBF6EE"), CaptionForeground = C("2C2416"), CaptionBorder = C("D9CBB3"),
        WindowBackground = C("F4EFE6"), MenuBackground = C("EFE6D6"), MenuForeground = C("2C2416"),
        MenuBorder = C("D9CBB3"), MenuHover = C("DFD1BB"), MenuPopupBackground = C("FBF7F0"),
        HeaderBackground = C("FBF7F0"), HeaderTitle = C("2C2416"), HeaderSubtitle = C("6F655A"),
        StatusBarBackground = C("E7DCC8"), StatusBarForeground = C("3F3428"), StatusBarMuted = C("5B5145"),
        CardBackground = C("FFFBF5"), CardBorder = C("D9CBB3"), TextPrimary = C("2C2416"),
        TextSecondary = C("3F3428"), TextMuted = C("5F473A"), Accent = C("1D4ED8"), AccentFill = C("2563EB"),
        OnAccent = C("FFFFFF"), AccentSoft = C("E3EAF6"), SurfaceMuted = C("F4EFE6"), InputBackground = C("FFFBF5"),
        InputBorder = C("D9CBB3"), GridAltRow = C("F4EFE6"), GridHeaderBackground = C("EFE6D6"),
        GridHeaderForeground = C("2C2416"), InfoBandBackground = C("F4EFE6"), InfoBandForeground = C("3F3428"),
        PrimaryHover = C("1E40AF"), PrimaryPressed = C("172554"), PrimaryDisabledBackground = C("E7DCC8"),
        PrimaryDisabledForeground = C("6B604F"), SecondaryBackground = C("FFFBF5"), SecondaryForeground = C("3F3428"),
        SecondaryBorder = C("D9CBB3"), SecondaryHoverBackground = C("F4EFE6"), SecondaryHoverBorder = C("C4B49A"),
        SecondaryPressedBackground = C("E7DCC8"), DangerBackground = C("FBF2F1"), DangerForeground = C("7F1D1D"),
        DangerBorder = C("E8C4BC"), DangerHoverBackground = C("F3DDD6"), DangerHoverBorder = C("E8A598"),
        DangerPressedBackground = C("F0D2CB"), MinusBackground = C("F8E0DC"), MinusForeground = C("7F1D1D"),
        MinusBorder = C("E8C4BC"), MinusHoverBackground = C("E8B8B0"), MinusHoverForeground = C("7F1D1D"),
        MinusPressedBackground = C("F0D2CB"), DropZoneBackground = C("FBF6EE"), DropZoneBorder = C("7096C4"),
        DropZoneHoverBackground = C("E4EEF8"), DropZoneHoverBorder = C("2563EB"), DropZoneTitle = C("2C2416"),
        DropZoneHint = C("6B604F"), FileItemBackground = C("FFFBF5"), FileItemBorder = C("E7DCC8"),
        PdfBadgeBackground = C("F8E0DC"), PdfBadgeForeground = C("9A3B30"), BadgeBackground = C("EFE6D6"),
        StatusWaiting = C("5F473A"), StatusRunning = C("1E40AF"), StatusPass = C("166534"),
        StatusFail = C("991B1B"), Success = C("166534"), Error = C("991B1B"),
        KindMixedForeground = C("92400E"), KindMixedBackground = C("FDE8C8"),
        KindOutlineForeground = C("9A3412"), KindOutlineBackground = C("F8E0CC"),
        KindTextForeground = C("1E40AF"), KindTextBackground = C("E3EAF6"),
        LogBackground = C("FBF6EE"), LogHeaderBackground = C("FBF7F0"), LogHeaderForeground = C("2C2416"),
        LogText = C("2C2416"), LogMuted = C("6B604F"), LogAccent = C("1D4ED8"), LogRule = C("5F473A"),
        LogPass = C("166534"), LogFail = C("991B1B"), LogPath = C("6B604F"), LogDetail = C("3F3428"),
        LogWarning = C("92400E"), LogInfo = C("1E40AF"), LogDiff = C("9A3412"), LogMissing = C("5F473A"),
        LogAlert = C("9D174D"),
    };

    /// <summary>
    /// Dark palette and the only one with UseDarkCaptionButtons true, since its caption background
    /// is far below 0.4 luminance. Text-like hues such as Accent 93C5FD and StatusPass 86EFAC turn
    /// light to keep contrast on dark surfaces, while AccentFill stays 2563EB under white OnAccent.
    /// </summary>
    private static ThemePalette Dark() => new()
    {
        Kind = ThemeKind.Dark, DisplayName = "다크",
        UseDarkCaptionButtons = true,
        CaptionBackground = C("090D16"), CaptionForeground = C("F8FAFC"), CaptionBorder = C("1E293B"),
        WindowBackground = C("0F172A"), MenuBackground = C("090D16"), MenuForeground = C("E2E8F0"),
        MenuBorder = C("1E293B"), MenuHover = C("334155"), MenuPopupBackground = C("1E293B"),
        HeaderBackground = C("0F172A"), HeaderTitle = C("F8FAFC"), HeaderSubtitle = C("CBD5E1"),
        StatusBarBackground = C("0B1220"), StatusBarForeground = C("CBD5E1"), StatusBarMuted = C("94A3B8"),
        CardBackground = C("1E293B"), CardBorder = C("334155"), TextPrimary = C("F8FAFC"),
        TextSecondary = C("CBD5E1"), TextMuted = C("A8BAD0"), Accent = C("93C5FD"), AccentFill = C("2563EB"),
        OnAccent = C("FFFFFF"), AccentSoft = C("1E3A8A"), SurfaceMuted = C("1E293B"), InputBackground = C("0F172A"),
        InputBorder = C("475569"), GridAltRow = C("162032"), GridHeaderBackground = C("1E293B"),
        GridHeaderForeground = C("E2E8F0"), InfoBandBackground = C("1E293B"), InfoBandForeground = C("CBD5E1"),
        PrimaryHover = C("1E40AF"), PrimaryPressed = C("1E3A8A"), PrimaryDisabledBackground = C("334155"),
        PrimaryDisabledForeground = C("CBD5E1"), SecondaryBackground = C("334155"), SecondaryForeground = C("F4F7FB"),
        SecondaryBorder = C("475569"), SecondaryHoverBackground = C("475569"), SecondaryHoverBorder = C("64748B"),
        SecondaryPressedBackground = C("475569"), DangerBackground = C("431D24"), DangerForeground = C("FECACA"),
        DangerBorder = C("7F1D1D"), DangerHoverBackground = C("5C242C"), DangerHoverBorder = C("F87171"),
        DangerPressedBackground = C("7F1D1D"), MinusBackground = C("431D24"), MinusForeground = C("FECACA"),
        MinusBorder = C("7F1D1D"), MinusHoverBackground = C("B91C1C"), MinusHoverForeground = C("FFFFFF"),
        MinusPressedBackground = C("991B1B"), DropZoneBackground = C("1E293B"), DropZoneBorder = C("60A5FA"),
        DropZoneHoverBackground = C("1E3A8A"), DropZoneHoverBorder = C("93C5FD"), DropZoneTitle = C("F8FAFC"),
        DropZoneHint = C("CBD5E1"), FileItemBackground = C("0F172A"), FileItemBorder = C("334155"),
        PdfBadgeBackground = C("431D24"), PdfBadgeForeground = C("FECACA"), BadgeBackground = C("334155"),
        StatusWaiting = C("A8BAD0"), StatusRunning = C("93C5FD"), StatusPass = C("86EFAC"),
        StatusFail = C("FCA5A5"), Success = C("4ADE80"), Error = C("FCA5A5"),
        KindMixedForeground = C("FDE68A"), KindMixedBackground = C("78350F"),
        KindOutlineForeground = C("FDBA74"), KindOutlineBackground = C("7C2D12"),
        KindTextForeground = C("DBEAFE"), KindTextBackground = C("1E40AF"),
        LogBackground = C("0B1220"), LogHeaderBackground = C("1E293B"), LogHeaderForeground = C("F8FAFC"),
        LogText = C("E2E8F0"), LogMuted = C("94A3B8"), LogAccent = C("93C5FD"), LogRule = C("CBD5E1"),
        LogPass = C("86EFAC"), LogFail = C("FCA5A5"), LogPath = C("CBD5E1"), LogDetail = C("CBD5E1"),
        LogWarning = C("FBBF24"), LogInfo = C("7DD3FC"), LogDiff = C("FDE68A"), LogMissing = C("CBD5E1"),
        LogAlert = C("F0ABFC"),
    };

    /// <summary>
    /// Reads the string as three two-digit base-16 pairs, RR GG BB, with no leading '#', and
    /// FromRgb sets alpha to 255. For example, "2563EB" gives R 37, G 99, B 235. A string shorter
    /// than six characters throws ArgumentOutOfRangeException, a non-hex digit throws
    /// FormatException, and characters past the sixth are ignored.
    /// </summary>
    private static Color C(string hex) => Color.FromRgb(
        Convert.ToByte(hex[..2], 16), Convert.ToByte(hex.Substring(2, 2), 16),
        Convert.ToByte(hex.Substring(4, 2), 16));

    /// <summary>
    /// Formats the color as #RRGGBB in upper-case hex and drops alpha, for use in failure lines.
    /// For example, C("2563EB") comes back as #2563EB.
    /// </summary>
    private static string Hex(Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>
    /// Divides the lighter luminance plus 0.05 by the darker luminance plus 0.05. The result runs
    /// from 1 for equal colors to 21 for black on white (1.05 / 0.05).
    /// </summary>
    private static double Contrast(Color foreground, Color background)
    {
        var lighter = Math.Max(Luminance(foreground), Luminance(background));
        var darker = Math.Min(Luminance(foreground), Luminance(background));
        return (lighter + 0.05) / (darker + 0.05);
    }

    /// <summary>
    /// Relative luminance from 0 for black to 1 for white; alpha is ignored.
    /// </summary>
    private static double Luminance(Color color)
    {
        // Linearizes one sRGB channel: small values are divided straight by 12.92, and larger ones
        // follow the 2.4 power curve. For example, 10 gives 10/255/12.92 ≈ 0.0030, and 128 gives
        // about 0.216.
        static double Channel(byte value)
        {
            var n = value / 255d;
            return n <= 0.04045 ? n / 12.92 : Math.Pow((n + 0.055) / 1.055, 2.4);
        }
        // The weights add up to 1, with green counting most. For #2563EB this is 0.2126×0.0185 +
        // 0.7152×0.1248 + 0.0722×0.8308 ≈ 0.153; against white that gives 1.05 / 0.203 ≈ 5.17:1.
        return (0.2126 * Channel(color.R)) + (0.7152 * Channel(color.G)) + (0.0722 * Channel(color.B));
    }
}
