/*
 * Acts as a static facade for the application's look. It holds two theme instances and a settable
 * Current, and each color property forwards to Current at the moment it is read, so assigning
 * Current (for example Recording) recolors everything drawn afterwards. It also loads the shared
 * font and the nine-patch UI texture once. ScaleFont scales font sizes by the configured factor.
 */
using Raylib_cs;
using static TrickyTracker.Core.ConfigManager;

namespace TrickyTracker.UI;

internal static class UITheme
{
    /// <summary>
    /// Both themes are created once. Static initializers run in textual order, so these fields must
    /// stay above Current, whose initializer reads _defaultTheme.
    /// </summary>
    private static readonly UIThemeBase _defaultTheme = new DefaultTheme();
    private static readonly UIThemeBase _recordingTheme = new RecordingTheme();
    public static UIThemeBase Current { get; set; } = _defaultTheme;

    public static UIThemeBase Default => _defaultTheme;
    /// <summary>
    /// Fixed references to each theme, used when setting Current so that no new instances are
    /// created.
    /// </summary>
    public static UIThemeBase Recording => _recordingTheme;

    /// <summary>
    /// A fixed palette of eight opaque colors. It does not depend on Current, so it stays the same
    /// when the theme switches.
    /// </summary>
    public static readonly Color[] InstrumentColors =
    [
        new(255, 100, 100, 255),
        new(100, 255, 100, 255),
        new(100, 180, 255, 255),
        new(255, 255, 100, 255),
        new(255, 150, 255, 255),
        new(100, 255, 255, 255),
        new(255, 200, 100, 255),
        new(200, 150, 255, 255),
    ];

    /// <summary>
    /// Loaded once at a 32 px base size, from a path relative to the working directory. Raylib font
    /// and texture loading needs the window and its graphics context, so this class must not be
    /// first touched before the window exists.
    /// </summary>
    public static readonly Font DefaultFont = Raylib.LoadFontEx("data/calibri.ttf", 32, null, 0);
    public static readonly Texture2D UIBaseTexture = Raylib.LoadTexture("data/uibase.png");
    /// <summary>
    /// Must stay below UIBaseTexture, because Source spans the whole texture using that field's
    /// width and height. When drawn as a nine-patch, the 8 px edge on each side keeps its size and
    /// only the middle stretches.
    /// </summary>
    public static readonly NPatchInfo UIBaseNPatch = new NPatchInfo
    {
        Source = new Rectangle(0, 0, UIBaseTexture.Width, UIBaseTexture.Height),
        Left = 8,
        Top = 8,
        Right = 8,
        Bottom = 8,
        Layout = NPatchLayout.NinePatch
    };

    /// <summary>
    /// Calls ConfigManager.GetFontScale on every call, so the result follows whatever scale is
    /// configured at that moment; a size of 13 with a scale of 1.5 gives 19.5.
    /// </summary>
    public static float ScaleFont(float fontSize)
    {
        return fontSize * GetFontScale();
    }

    /// <summary>
    /// Each forwarder is a getter that is evaluated again on every access and caches nothing. Code
    /// that copies a Color into a field of its own keeps the old theme's value after a switch.
    /// </summary>
    public static Color BackgroundColor => Current.BackgroundColor;
    public static Color HeaderBackgroundColor => Current.HeaderBackgroundColor;
    public static Color BorderColor => Current.BorderColor;
    public static Color TextColor => Current.TextColor;
    public static Color DialogTint => Current.DialogTint;
    public static Color OkButtonTint => Current.OkButtonTint;
    public static Color CancelButtonTint => Current.CancelButtonTint;

    /// <summary>
    /// Every forwarder has an abstract member of the same name in UIThemeBase. Adding a color means
    /// declaring it there, implementing it in every theme, and adding a forwarder here.
    /// </summary>
    public static Color ToolbarOutline => Current.ToolbarOutline;
    public static Color ToastBackground => Current.ToastBackground;
    public static Color ToastOutline => Current.ToastOutline;
    public static Color ToastSeverityLow => Current.ToastSeverityLow;
    public static Color ToastSeverityMedium => Current.ToastSeverityMedium;
    public static Color ToastSeverityHigh => Current.ToastSeverityHigh;

    public static Color ToastNoticeBackground => Current.ToastNoticeBackground;
    public static Color ToastWarningBackground => Current.ToastWarningBackground;
    public static Color ToastErrorBackground => Current.ToastErrorBackground;
    public static Color ToastText => Current.ToastText;
    public static Color ToastNoticeBorder => Current.ToastNoticeBorder;
    public static Color ToastWarningBorder => Current.ToastWarningBorder;
    public static Color ToastErrorBorder => Current.ToastErrorBorder;

    public static Color DialogOverlay => Current.DialogOverlay;
    public static Color FileListSelected => Current.FileListSelected;
    public static Color FileListHovered => Current.FileListHovered;
    public static Color FileListDefault => Current.FileListDefault;
    public static Color FileInputBackground => Current.FileInputBackground;
    public static Color ToolbarButtonHovered => Current.ToolbarButtonHovered;
    public static Color ToolbarButtonDefault => Current.ToolbarButtonDefault;
    public static Color RecButtonHovered => Current.RecButtonHovered;
    public static Color RecButtonDefault => Current.RecButtonDefault;

    public static Color SegmentBgLight => Current.SegmentBgLight;
    public static Color SegmentBgDark => Current.SegmentBgDark;
    public static Color SelectedColumnBgLight => Current.SelectedColumnBgLight;
    public static Color SelectedColumnBgDark => Current.SelectedColumnBgDark;
    public static Color ActivePlaybackCell => Current.ActivePlaybackCell;
    public static Color EditCursorFill => Current.EditCursorFill;
    public static Color EditCursorBorder => Current.EditCursorBorder;
    public static Color EditCursorBorderInner => Current.EditCursorBorderInner;
    public static Color BlockIdHoverOutline => Current.BlockIdHoverOutline;
    public static Color RowNumberText => Current.RowNumberText;
    public static Color GridText => Current.GridText;
    public static Color SegmentIdText => Current.SegmentIdText;
    public static Color GridDivider => Current.GridDivider;

    public static Color ArrangementPanelBackground => Current.ArrangementPanelBackground;
    public static Color ArrangementPanelOutline => Current.ArrangementPanelOutline;
    public static Color ArrangementHeaderText => Current.ArrangementHeaderText;
    public static Color ArrangementColumnText => Current.ArrangementColumnText;
    public static Color ArrangementRowBg => Current.ArrangementRowBg;
    public static Color ArrangementRowBgAlt => Current.ArrangementRowBgAlt;
    public static Color ArrangementRowSelected => Current.ArrangementRowSelected;
    public static Color ArrangementRowPlaying => Current.ArrangementRowPlaying;
    public static Color ArrangementRowBorder => Current.ArrangementRowBorder;
    public static Color ArrangementText => Current.ArrangementText;

    /// <summary>
    /// These groups mirror the groups in UIThemeBase one for one, so an edit to either list is easy
    /// to match in the other.
    /// </summary>
    public static Color WaveformBackground => Current.WaveformBackground;
    public static Color WaveformUnmutedLine => Current.WaveformUnmutedLine;
    public static Color WaveformSampleLine => Current.WaveformSampleLine;
    public static Color WaveformOutline => Current.WaveformOutline;
    public static Color DecayControlBackground => Current.DecayControlBackground;
    public static Color DecayControlHover => Current.DecayControlHover;
    public static Color DecayControlBorder => Current.DecayControlBorder;
    public static Color TextPrimary => Current.TextPrimary;
    public static Color TextSecondary => Current.TextSecondary;
    public static Color TextDimmed => Current.TextDimmed;
    public static Color TextError => Current.TextError;

    public static Color OutlineNeutral => Current.OutlineNeutral;
    public static Color OutlineLight => Current.OutlineLight;
    public static Color MuteIndicatorText => Current.MuteIndicatorText;
    public static Color RecordingIndicatorText => Current.RecordingIndicatorText;
    public static Color KeyBoxBackground => Current.KeyBoxBackground;
    public static Color ModalOverlayBackground => Current.ModalOverlayBackground;

    public static Color ArrangementSelectionBorder => Current.ArrangementSelectionBorder;
    public static Color ArrangementEditCursorRowNumber => Current.ArrangementEditCursorRowNumber;
    public static Color ArrangementSelectionTint => Current.ArrangementSelectionTint;
    public static Color ArrangementMatchingSegment => Current.ArrangementMatchingSegment;

    public static Color PatternMutedOverlay => Current.PatternMutedOverlay;
    public static Color PatternCursorCell => Current.PatternCursorCell;

    public static Color WaveformCenterLine => Current.WaveformCenterLine;

    /// <summary>
    /// Like every other color here, FlashWhite is read through Current, so the flash color can also
    /// differ between themes.
    /// </summary>
    public static Color FlashWhite => Current.FlashWhite;
}
