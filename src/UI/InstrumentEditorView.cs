using System;
using System.Collections.Generic;
using Raylib_cs;
using TrickyTracker.Core;

namespace TrickyTracker.UI
{
    /// <summary>
    /// Instrument editor interface displaying a grid of 8 instrument slots with their controls
    /// </summary>
    public class InstrumentEditorView : UIComponent
    {
        private const int InstrumentCount = 8;
        private List<InstrumentSlot?> _instrumentSlots = new List<InstrumentSlot?>();
        private UILabel _titleLabel;

        public InstrumentEditorView()
        {
            // Create title label
            _titleLabel = new UILabel("Instruments", 20, UITheme.TextPrimary);
            AddChild(_titleLabel);

            // Create 8 instrument slots
            for (int i = 0; i < InstrumentCount; i++)
            {
                var slot = new InstrumentSlot(i);
                _instrumentSlots.Add(slot);
                AddChild(slot);
            }
        }

        /// <summary>
        /// Trigger waveform flash for a specific instrument slot
        /// </summary>
        public void TriggerInstrumentFlash(int instrumentIndex)
        {
            // Out of range indices are ignored without error, e.g. -1 or 8.
            if (instrumentIndex >= 0 && instrumentIndex < _instrumentSlots.Count)
                _instrumentSlots[instrumentIndex]?.TriggerWaveformFlash();
        }

        /// <summary>
        /// Update the layout of all components within the instrument editor window
        /// </summary>
        public void UpdateLayout(Rectangle bounds)
        {
            Bounds = bounds;

            // Title label at top
            _titleLabel.Bounds = new Rectangle(10, 10, 200, 20);

            // Instruments start below title - we need space for all instruments
            float instrumentsTop = 35;
            // The 45 covers the 35 top offset plus 10 at the bottom.
            float instrumentsHeight = bounds.Height - 45; // Leave space at bottom
            float instrumentWidth = bounds.Width - 20; // Full width minus margins

            // Divide instrument height equally among all 8 instruments with some spacing
            float totalSpacing = instrumentsHeight - 35; // Subtract title space
            // A further 35 is subtracted, which also leaves room for the seven 5 high gaps; e.g. a
            // height of 600 gives (600 - 45 - 35) / 8 = 65 per slot.
            float instrumentHeight = totalSpacing / InstrumentCount;

            // Position 8 instrument slots from top to bottom
            for (int i = 0; i < InstrumentCount; i++)
            {
                float currentY = instrumentsTop + (i * (instrumentHeight + 5)); // 5px spacing between instruments
                float x = 10;

                // Set bounds of the instrument slot
                _instrumentSlots[i].UpdateSlotLayout(new Rectangle(x, currentY, instrumentWidth, instrumentHeight));
            }
        }

        /// <summary>
        /// Draw the instrument editor panel
        /// </summary>
        public override void Draw()
        {
            // Draw background (with optional flash overlay)
            var drawn = GetFlashBlendedColor(UITheme.BackgroundColor, UITheme.ArrangementRowSelected);
            // The background colour is blended toward the selected-row colour while a flash is
            // running.
            Raylib.DrawRectangleRec(Bounds, drawn);

            // Draw border
            var borderColor = UITheme.TextSecondary;
            Raylib.DrawRectangleLinesEx(Bounds, 1, borderColor);

            // Draw children (title and instrument slots)
            base.Draw();
        }
    }
}
