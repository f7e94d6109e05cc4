/*
 * Supplies a dark palette whose backgrounds lean red-brown, as overrides of UIThemeBase. Every
 * member is a read-only property returning one fixed color, so the class holds no state.
 * Components that read theme colors get these values in place of the base ones whenever this theme
 * is the one in use.
 */
using Raylib_cs;

namespace TrickyTracker.UI;

public class RecordingTheme : UIThemeBase
{
    /// <summary>
    /// Each property is expression-bodied, so it builds a new Color value on every read. The four
    /// arguments are red, green, blue and alpha, each from 0 to 255, and an alpha of 255 is fully
    /// opaque.
    /// </summary>
    public override Color BackgroundColor => new Color(47, 37, 34, 255); // #2F2522
    public override Color HeaderBackgroundColor => new Color(34, 26, 24, 255); // #221A18
    public override Color BorderColor => new Color(80, 64, 60, 255);
    public override Color TextColor => new Color(220, 220, 220, 255);
    /// <summary>
    /// InstrumentSlot.Draw fills the selected slot with UITheme.DialogTint, so this value shows
    /// there whenever this theme is the one in use.
    /// </summary>
    public override Color DialogTint => new Color(64, 52, 48, 255);
    public override Color OkButtonTint => new Color(210, 116, 68, 255);   // softer orange
    public override Color CancelButtonTint => new Color(185, 76, 76, 255); // softer red
    public override Color ToolbarOutline => new Color(34, 26, 24, 255);
    /// <summary>
    /// Toast backgrounds use alpha 220, so they are slightly see-through and content behind them
    /// stays faintly visible.
    /// </summary>
    public override Color ToastBackground => new Color(33, 26, 24, 220);
    public override Color ToastOutline => new Color(200, 200, 200, 255);
    public override Color ToastSeverityLow => new Color(200, 200, 100, 255);
    public override Color ToastSeverityMedium => new Color(80, 180, 255, 255);
    public override Color ToastSeverityHigh => new Color(100, 100, 255, 255);
    /// <summary>
    /// Toast backgrounds and borders come in matching sets for notice, warning and error
    /// severities.
    /// </summary>
    public override Color ToastNoticeBackground => new Color(128, 80, 106, 220);  // Muted pink-purple
    public override Color ToastWarningBackground => new Color(80, 100, 180, 220); // Muted blue-purple
    public override Color ToastErrorBackground => new Color(110, 110, 255, 220);
    public override Color ToastText => new Color(240, 240, 240, 255);
    public override Color ToastNoticeBorder => new Color(120, 104, 100, 255);
    public override Color ToastWarningBorder => new Color(50, 70, 150, 255);
    public override Color ToastErrorBorder => new Color(80, 80, 200, 255);
    /// <summary>
    /// An alpha of 150 dims what lies behind a dialog without hiding it. ModalOverlayBackground
    /// further down uses 128, about half coverage.
    /// </summary>
    public override Color DialogOverlay => new Color(12, 8, 8, 150);
    public override Color FileListSelected => new Color(88, 74, 70, 220);
    public override Color FileListHovered => new Color(76, 64, 60, 200);
    public override Color FileListDefault => new Color(63, 53, 50, 200);
    public override Color FileInputBackground => new Color(50, 40, 38, 220);
    public override Color ToolbarButtonHovered => new Color(110, 92, 86, 255);
    public override Color ToolbarButtonDefault => new Color(88, 70, 66, 255);
    /// <summary>
    /// The hover colors are brighter in every channel than their defaults (168 against 144 red),
    /// which gives visible feedback when the pointer is over the button.
    /// </summary>
    public override Color RecButtonHovered => new Color(168, 78, 78, 255);
    public override Color RecButtonDefault => new Color(144, 64, 64, 255);
    /// <summary>
    /// Each light and dark pair differs by only a few steps per channel (63 against 56 red), a
    /// subtle contrast.
    /// </summary>
    public override Color SegmentBgLight => new Color(63, 50, 47, 255);
    public override Color SegmentBgDark => new Color(56, 44, 41, 255);
    public override Color SelectedColumnBgLight => new Color(75, 75, 50, 255);
    public override Color SelectedColumnBgDark => new Color(68, 68, 45, 255);
    /// <summary>
    /// This has the same value as ArrangementRowPlaying, so the playing position looks the same in
    /// the pattern grid and in the arrangement.
    /// </summary>
    public override Color ActivePlaybackCell => new Color(146, 92, 96, 255);
    /// <summary>
    /// The fill's alpha of 80 is mostly transparent, so text in the cell under the cursor stays
    /// readable. The borders are more opaque, at 220 and 180.
    /// </summary>
    public override Color EditCursorFill => new Color(255, 210, 90, 80);
    public override Color EditCursorBorder => new Color(255, 220, 150, 220);
    public override Color EditCursorBorderInner => new Color(255, 200, 110, 180);
    public override Color BlockIdHoverOutline => new Color(160, 130, 120, 160);
    public override Color RowNumberText => new Color(188, 175, 170, 255);
    public override Color GridText => new Color(234, 226, 222, 255);
    public override Color SegmentIdText => new Color(255, 242, 240, 255);
    public override Color GridDivider => new Color(86, 72, 68, 255);
    public override Color ArrangementPanelBackground => new Color(60, 48, 44, 240);
    /// <summary>
    /// The cyan outline and header text stand apart from the red-brown panel and row backgrounds.
    /// </summary>
    public override Color ArrangementPanelOutline => new Color(60, 182, 210, 255);
    public override Color ArrangementHeaderText => new Color(140, 230, 245, 255);
    public override Color ArrangementColumnText => new Color(224, 214, 210, 255);
    public override Color ArrangementRowBg => new Color(70, 57, 54, 255);
    public override Color ArrangementRowBgAlt => new Color(66, 53, 50, 255);
    /// <summary>
    /// This shares its value with GridDivider. InstrumentEditorView.Draw blends its background
    /// toward UITheme.ArrangementRowSelected when it flashes.
    /// </summary>
    public override Color ArrangementRowSelected => new Color(86, 72, 68, 255);
    public override Color ArrangementRowPlaying => new Color(146, 92, 96, 255);
    public override Color ArrangementRowBorder => new Color(34, 26, 24, 255);
    public override Color ArrangementText => new Color(240, 231, 228, 255);
    public override Color WaveformBackground => new Color(45, 35, 32, 255);
    public override Color WaveformUnmutedLine => new Color(132, 110, 100, 255);
    public override Color WaveformSampleLine => new Color(0, 255, 0, 255);
    public override Color WaveformOutline => new Color(30, 22, 20, 255);
    public override Color DecayControlBackground => new Color(80, 65, 61, 240);
    public override Color DecayControlHover => new Color(99, 81, 76, 255);
    public override Color DecayControlBorder => new Color(28, 20, 18, 255);
    /// <summary>
    /// The text colors are neutral grays rather than tinted, running from white down to 150.
    /// </summary>
    public override Color TextPrimary => new Color(255, 255, 255, 255);
    public override Color TextSecondary => new Color(200, 200, 200, 255);
    public override Color TextDimmed => new Color(150, 150, 150, 255);
    public override Color TextError => new Color(255, 100, 100, 255);
    public override Color OutlineNeutral => new Color(130, 130, 130, 255);
    public override Color OutlineLight => new Color(200, 200, 200, 255);
    public override Color MuteIndicatorText => new Color(255, 165, 0, 255);
    public override Color RecordingIndicatorText => new Color(255, 64, 64, 255);
    public override Color KeyBoxBackground => new Color(80, 60, 60, 255);
    public override Color ModalOverlayBackground => new Color(0, 0, 0, 128);
    public override Color ArrangementSelectionBorder => new Color(180, 220, 255, 255);
    public override Color ArrangementEditCursorRowNumber => new Color(255, 120, 120, 255);
    public override Color ArrangementSelectionTint => new Color(120, 180, 220, 255);
    public override Color ArrangementMatchingSegment => new Color(230, 140, 255, 255);
    public override Color PatternMutedOverlay => new Color(50, 40, 40, 180);
    public override Color PatternCursorCell => new Color(100, 80, 100, 255);
    public override Color WaveformCenterLine => new Color(80, 60, 60, 255);
    public override Color FlashWhite => new Color(255, 255, 255, 255);
}
