/*
 * Supplies a dark palette of blue-grey backgrounds, light grey text and yellow, teal, red and
 * purple accents by overriding color properties of UIThemeBase. Each override is an
 * expression-bodied getter that builds a new Raylib Color from red, green, blue and alpha bytes on
 * every read. The class therefore holds no state and needs no setup or call order. The trailing
 * notes name the grid colors a value echoes, and several values repeat exactly across groups.
 */
using Raylib_cs;

namespace TrickyTracker.UI;

/// <summary>
/// UI theme matching the pattern grid's dark purple aesthetic (based on PatternGridView colors).
/// </summary>
public class DefaultTheme : UIThemeBase
{
    // Tracker appearance with brighter accents
    public override Color BackgroundColor => new Color(34, 37, 47, 255); // GridRowBgEven
    /// <summary>
    /// Same RGBA as ToolbarOutline and ArrangementRowBorder, so changing one leaves the others as
    /// they are; each has to be edited on its own.
    /// </summary>
    public override Color HeaderBackgroundColor => new Color(24, 26, 34, 255); // GridRowBg (row -1)
    public override Color BorderColor => new Color(60, 64, 80, 255); // GridDivider

    // Text and accents
    public override Color TextColor => new Color(220, 220, 220, 255); // TextLight (row 0)
    /// <summary>
    /// Fully opaque like most entries here; an alpha of 255 hides whatever is drawn beneath, while
    /// the lower alphas further down blend with it.
    /// </summary>
    public override Color DialogTint => new Color(48, 52, 64, 255);
    public override Color OkButtonTint => new Color(68, 116, 210, 255); // Brighter blue
    public override Color CancelButtonTint => new Color(185, 76, 76, 255);

    // Toolbar
    public override Color ToolbarOutline => new Color(24, 26, 34, 255); // GridRowBg

    // Toast notifications
    public override Color ToastBackground => new Color(24, 26, 33, 220);
    public override Color ToastOutline => new Color(200, 200, 200, 255);
    public override Color ToastSeverityLow => new Color(100, 200, 100, 255);
    public override Color ToastSeverityMedium => new Color(255, 180, 80, 255);
    public override Color ToastSeverityHigh => new Color(255, 100, 100, 255);
    /// <summary>
    /// Toast backgrounds use alpha 220, about 86 percent opacity, so content behind a toast shows
    /// faintly through it.
    /// </summary>
    public override Color ToastNoticeBackground => new Color(106, 80, 128, 220);
    public override Color ToastWarningBackground => new Color(180, 100, 80, 220);
    public override Color ToastErrorBackground => new Color(255, 110, 110, 220);
    public override Color ToastText => new Color(240, 240, 240, 255);
    public override Color ToastNoticeBorder => new Color(100, 104, 120, 255);
    public override Color ToastWarningBorder => new Color(150, 70, 50, 255);
    public override Color ToastErrorBorder => new Color(200, 80, 80, 255);

    // Dialog
    public override Color DialogOverlay => new Color(8, 8, 12, 150);
    /// <summary>
    /// File list states step from 50 to 60 to 70 in the red channel for default, hovered and
    /// selected, with alphas 200, 200 and 220, so a selected entry is both brighter and more solid.
    /// </summary>
    public override Color FileListSelected => new Color(70, 74, 88, 220); // Lighter highlight
    public override Color FileListHovered => new Color(60, 64, 76, 200);
    public override Color FileListDefault => new Color(50, 53, 63, 200); // Between row colors
    public override Color FileInputBackground => new Color(38, 40, 50, 220);

    // Toolbar buttons
    public override Color ToolbarButtonHovered => new Color(86, 92, 110, 255); // GridRowBgHover
    public override Color ToolbarButtonDefault => new Color(66, 70, 88, 255); // Brighter divider-like
    public override Color RecButtonHovered => new Color(168, 78, 78, 255);
    public override Color RecButtonDefault => new Color(144, 64, 64, 255);

    // Segment editor
    public override Color SegmentBgLight => new Color(47, 50, 63, 255); // GridRowBgOdd
    public override Color SegmentBgDark => new Color(41, 44, 56, 255); // Darker row color
    /// <summary>
    /// The light and dark teal pair mirrors the SegmentBgLight and SegmentBgDark pair above, with
    /// each channel only a few steps apart.
    /// </summary>
    public override Color SelectedColumnBgLight => new Color(50, 75, 75, 255); // Teal light for even columns
    public override Color SelectedColumnBgDark => new Color(45, 68, 68, 255); // Teal dark for odd columns
    /// <summary>
    /// Same RGBA as ArrangementRowPlaying, so the playing cell and the playing arrangement row
    /// match only as long as both values are kept equal.
    /// </summary>
    public override Color ActivePlaybackCell => new Color(96, 92, 146, 255);
    /// <summary>
    /// Fill alpha 80 is about 31 percent opacity, so a cell's text stays readable under it; the two
    /// border colors use higher alphas, 220 and 180, to stand out.
    /// </summary>
    public override Color EditCursorFill => new Color(255, 210, 90, 80);
    public override Color EditCursorBorder => new Color(255, 220, 150, 220);
    public override Color EditCursorBorderInner => new Color(255, 200, 110, 180);
    public override Color BlockIdHoverOutline => new Color(120, 130, 160, 160);
    public override Color RowNumberText => new Color(170, 175, 188, 255); // TextMedium
    public override Color GridText => new Color(222, 226, 234, 255); // TextLight
    public override Color SegmentIdText => new Color(240, 242, 255, 255);
    /// <summary>
    /// Same RGBA as ArrangementRowSelected; the BorderColor near the top, also noted as a grid
    /// divider, is a different and darker value.
    /// </summary>
    public override Color GridDivider => new Color(68, 72, 86, 255);

    // Arrangement panel (lighter variant of grid colors)
    public override Color ArrangementPanelBackground => new Color(44, 48, 60, 240);
    public override Color ArrangementPanelOutline => new Color(210, 182, 60, 255); // Bright yellow tracker accent
    public override Color ArrangementHeaderText => new Color(245, 230, 140, 255);
    public override Color ArrangementColumnText => new Color(210, 214, 224, 255);
    public override Color ArrangementRowBg => new Color(54, 57, 70, 255);
    public override Color ArrangementRowBgAlt => new Color(50, 53, 66, 255);
    public override Color ArrangementRowSelected => new Color(68, 72, 86, 255);
    public override Color ArrangementRowPlaying => new Color(96, 92, 146, 255);
    public override Color ArrangementRowBorder => new Color(24, 26, 34, 255);
    public override Color ArrangementText => new Color(228, 231, 240, 255);

    // Waveform panel
    public override Color WaveformBackground => new Color(32, 35, 45, 255);
    public override Color WaveformUnmutedLine => new Color(100, 110, 132, 255);
    public override Color WaveformSampleLine => new Color(0, 255, 0, 255);
    public override Color WaveformOutline => new Color(20, 22, 30, 255);

    // Decay control
    public override Color DecayControlBackground => new Color(61, 65, 80, 240);
    public override Color DecayControlHover => new Color(76, 81, 99, 255);
    public override Color DecayControlBorder => new Color(18, 20, 28, 255);

    // UI Component colors - From PatternGridView
    public override Color TextPrimary => new Color(220, 220, 220, 255); // Row 0 text
    /// <summary>
    /// TextSecondary and TextDimmed are identical, so under this theme the two roles look the same.
    /// </summary>
    public override Color TextSecondary => new Color(150, 150, 150, 255); // Row 16+ text
    public override Color TextDimmed => new Color(150, 150, 150, 255);
    public override Color TextError => new Color(255, 80, 80, 255);

    /// <summary>
    /// Two neutral greys 20 steps apart in each channel, with OutlineLight the brighter of the
    /// pair.
    /// </summary>
    public override Color OutlineNeutral => new Color(100, 100, 100, 255);
    public override Color OutlineLight => new Color(120, 120, 120, 255);

    // Indicator colors
    public override Color MuteIndicatorText => new Color(120, 120, 120, 255);
    public override Color RecordingIndicatorText => new Color(255, 0, 0, 255); // Bright red
    
    // Key box colors
    public override Color KeyBoxBackground => new Color(60, 60, 80, 255);
    
    // Modal colors
    public override Color ModalOverlayBackground => new Color(0, 0, 0, 128);
    
    // Arrangement panel extended
    public override Color ArrangementSelectionBorder => new Color(150, 220, 255, 255);
    public override Color ArrangementEditCursorRowNumber => new Color(255, 100, 100, 255);
    public override Color ArrangementSelectionTint => new Color(100, 200, 255, 255);
    public override Color ArrangementMatchingSegment => new Color(220, 120, 255, 255);
    
    // Pattern grid extended
    public override Color PatternMutedOverlay => new Color(40, 40, 50, 180);
    public override Color PatternCursorCell => new Color(80, 80, 120, 255);
    
    // Waveform extended
    public override Color WaveformCenterLine => new Color(60, 60, 60, 255);
    
    // One-shot / Flash effects
    public override Color FlashWhite => new Color(255, 255, 255, 255);
}
