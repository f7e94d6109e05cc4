/*
 * Draws a fixed-height bar with the playback status on the left and a position readout centered
 * across it. Both labels get their text from providers that read AudioEngine, InputManager and the
 * editors, so the text is read again rather than stored. Label bounds are recomputed on each Draw,
 * because the width of the text can change from frame to frame.
 */
using System.Numerics;
using Raylib_cs;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.Input;

namespace TrickyTracker.UI
{
    /// <summary>
    /// Status bar component displaying playback status, position, and other info
    /// </summary>
    public class StatusBar : UIComponent
    {
        /// <summary>
        /// GetHeight reports this value, but UpdateLayout takes any bounds it is given and does not
        /// apply it.
        /// </summary>
        private const float HEIGHT = 24;
        private UILabel _statusLabel;
        private UILabel _positionLabel;

        public float GetHeight() => HEIGHT;

        public StatusBar()
        {
            _statusLabel = new UILabel("", 16, UITheme.TextColor);
            _statusLabel.SetTextProvider(() =>
            {
                string status = AudioEngine.IsPlaying ? "Playing" : "Stopped";
                if (InputManager.IsRecording) status += " (REC)";
                return $"Status: {status}";
            });
            AddChild(_statusLabel);

            _positionLabel = new UILabel("", 16, UITheme.TextColor);
            _positionLabel.SetTextProvider(() =>
            {
                int pos = ArrangementEditor.CurrentPosition;
                int row = SegmentEditor.CurrentRow;
                int ch = SegmentEditor.CurrentChannel + 1;
                // Segment and row are shown as two hex digits, and the channel as a one-based
                // decimal. For example, row 26 shows "1A" and CurrentChannel 0 shows "01".
                return $"Seg: {pos:X2} | Row: {row:X2} | Ch: {ch:D2}";
            });
            AddChild(_positionLabel);
        }

        public void UpdateLayout(Rectangle bounds)
        {
            Bounds = bounds;
        }

        public override void Draw()
        {
            Raylib.DrawRectangleRec(Bounds, UITheme.HeaderBackgroundColor);
            Raylib.DrawLineEx(
                new Vector2(Bounds.X, Bounds.Y),
                new Vector2(Bounds.X + Bounds.Width, Bounds.Y),
                1,
                UITheme.BorderColor);

            // The labels must be placed before base.Draw so that their sizes match this frame's
            // text.
            UpdateLabelPositions();

            base.Draw();
        }

        private void UpdateLabelPositions()
        {
            float padding = 4f;

            // Position status label centered vertically
            float statusWidth = MeasureLabelWidth(_statusLabel);
            _statusLabel.Bounds = new Rectangle(8, padding, statusWidth, 16);

            // Position current position label centered horizontally
            float positionWidth = MeasureLabelWidth(_positionLabel);
            // Example: on a bar 800 wide, with a status width of 120 and a position width of 200,
            // the label goes at x 300 and minX is 144. On a bar 300 wide the centered value of 50
            // is raised to 144.
            float positionX = (Bounds.Width - positionWidth) * 0.5f;
            float minX = 8 + statusWidth + 16; // Ensure at least 16px gap
            if (positionX < minX)
                positionX = minX;
            _positionLabel.Bounds = new Rectangle(positionX, padding, positionWidth, 16);
        }

        private static float MeasureLabelWidth(UILabel label)
        {
            // Null or empty text measures as zero width, which leaves the position label's minimum
            // x at 24.
            if (string.IsNullOrEmpty(label.CurrentText))
                return 0f;

            return Raylib.MeasureTextEx(UITheme.DefaultFont, label.CurrentText, label.FontSize, 1).X;
        }
    }
}
