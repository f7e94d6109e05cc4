/*
 * Declares the full set of named colors a theme must supply, as abstract get-only Raylib Color
 * properties. UITheme creates DefaultTheme and RecordingTheme as instances of this type and keeps
 * one of them as Current. Each of its static color properties forwards to the member of the same
 * name here, so the two lists must stay in step.
 */
using Raylib_cs;

namespace TrickyTracker.UI;

public abstract class UIThemeBase
{
    /// <summary>
    /// Get-only with no setter. A theme's colors can change only if a subclass computes them inside
    /// its getter, and UITheme reads them again on each access.
    /// </summary>
    public abstract Color BackgroundColor { get; }
    public abstract Color HeaderBackgroundColor { get; }
    public abstract Color BorderColor { get; }
    public abstract Color TextColor { get; }
    /// <summary>
    /// UITextInputModal fills its input box with DialogTint and its body with BackgroundColor.
    /// </summary>
    public abstract Color DialogTint { get; }
    public abstract Color OkButtonTint { get; }
    public abstract Color CancelButtonTint { get; }

    /// <summary>
    /// The groups below follow the same order and blank-line breaks as the forwarders in UITheme,
    /// which keeps the two lists easy to compare.
    /// </summary>
    public abstract Color ToolbarOutline { get; }
    public abstract Color ToastBackground { get; }
    public abstract Color ToastOutline { get; }
    public abstract Color ToastSeverityLow { get; }
    public abstract Color ToastSeverityMedium { get; }
    public abstract Color ToastSeverityHigh { get; }

    public abstract Color ToastNoticeBackground { get; }
    public abstract Color ToastWarningBackground { get; }
    public abstract Color ToastErrorBackground { get; }
    public abstract Color ToastText { get; }
    public abstract Color ToastNoticeBorder { get; }
    public abstract Color ToastWarningBorder { get; }
    public abstract Color ToastErrorBorder { get; }

    public abstract Color DialogOverlay { get; }
    public abstract Color FileListSelected { get; }
    public abstract Color FileListHovered { get; }
    public abstract Color FileListDefault { get; }
    public abstract Color FileInputBackground { get; }
    /// <summary>
    /// UpdateCheckUI fills its button with ToolbarButtonHovered while the mouse is over it and no
    /// check is running, and with ToolbarButtonDefault otherwise.
    /// </summary>
    public abstract Color ToolbarButtonHovered { get; }
    public abstract Color ToolbarButtonDefault { get; }
    public abstract Color RecButtonHovered { get; }
    public abstract Color RecButtonDefault { get; }

    public abstract Color SegmentBgLight { get; }
    public abstract Color SegmentBgDark { get; }
    public abstract Color SelectedColumnBgLight { get; }
    public abstract Color SelectedColumnBgDark { get; }
    public abstract Color ActivePlaybackCell { get; }
    public abstract Color EditCursorFill { get; }
    public abstract Color EditCursorBorder { get; }
    public abstract Color EditCursorBorderInner { get; }
    public abstract Color BlockIdHoverOutline { get; }
    public abstract Color RowNumberText { get; }
    public abstract Color GridText { get; }
    public abstract Color SegmentIdText { get; }
    public abstract Color GridDivider { get; }

    public abstract Color ArrangementPanelBackground { get; }
    public abstract Color ArrangementPanelOutline { get; }
    public abstract Color ArrangementHeaderText { get; }
    public abstract Color ArrangementColumnText { get; }
    public abstract Color ArrangementRowBg { get; }
    public abstract Color ArrangementRowBgAlt { get; }
    public abstract Color ArrangementRowSelected { get; }
    public abstract Color ArrangementRowPlaying { get; }
    public abstract Color ArrangementRowBorder { get; }
    public abstract Color ArrangementText { get; }

    public abstract Color WaveformBackground { get; }
    public abstract Color WaveformUnmutedLine { get; }
    public abstract Color WaveformSampleLine { get; }
    public abstract Color WaveformOutline { get; }
    public abstract Color DecayControlBackground { get; }
    public abstract Color DecayControlHover { get; }
    public abstract Color DecayControlBorder { get; }
    /// <summary>
    /// UITextInputModal draws its border, title and text with TextPrimary and its input box outline
    /// with TextSecondary.
    /// </summary>
    public abstract Color TextPrimary { get; }
    public abstract Color TextSecondary { get; }
    public abstract Color TextDimmed { get; }
    public abstract Color TextError { get; }

    public abstract Color OutlineNeutral { get; }
    public abstract Color OutlineLight { get; }
    public abstract Color MuteIndicatorText { get; }
    public abstract Color RecordingIndicatorText { get; }
    public abstract Color KeyBoxBackground { get; }
    public abstract Color ModalOverlayBackground { get; }

    public abstract Color ArrangementSelectionBorder { get; }
    public abstract Color ArrangementEditCursorRowNumber { get; }
    public abstract Color ArrangementSelectionTint { get; }
    public abstract Color ArrangementMatchingSegment { get; }

    public abstract Color PatternMutedOverlay { get; }
    public abstract Color PatternCursorCell { get; }

    /// <summary>
    /// A new abstract member here stops every concrete theme from compiling until it implements
    /// that member, so a theme can never leave a color out.
    /// </summary>
    public abstract Color WaveformCenterLine { get; }

    public abstract Color FlashWhite { get; }
}
