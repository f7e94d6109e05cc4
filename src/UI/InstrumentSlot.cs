using System;
using Raylib_cs;
using System.Numerics;
using TrickyTracker.Core;
using TrickyTracker.Editing;

namespace TrickyTracker.UI
{
    /// <summary>
    /// Custom UI control for a single instrument slot with sliders for parameters and waveform display
    /// </summary>
    public class InstrumentSlot : UIComponent
    {
        /// <summary>
        /// Every getter and setter reads the instrument bank live by this index; no instrument data
        /// is cached in the slot.
        /// </summary>
        private int _instrumentIndex;
        private WaveformDisplay? _primaryWaveformDisplay;
        private WaveformDisplay? _secondaryWaveformDisplay;
        private UISlider? _volumeSlider;
        private UISlider? _volumeSlideSlider;
        private UISlider? _pitchSlideSlider;
        private UISlider? _periodSlider;
        private UISlider? _mixSlider;
        private UILabel? _nameLabel;

        public InstrumentSlot(int instrumentIndex)
        {
            _instrumentIndex = instrumentIndex;

            // Create instrument name label (positioned at top-left)
            _nameLabel = new UILabel("", 30, new Color(200, 200, 255, 100));
            // The provider runs again each time the label reads its text, so a rename or a paste
            // shows up without any further update.
            _nameLabel.SetTextProvider(() => InstrumentBank.GetInstrument(_instrumentIndex).Name);
            AddChild(_nameLabel);

            // Create primary waveform display (loop region)
            _primaryWaveformDisplay = new WaveformDisplay(instrumentIndex, false);
            AddChild(_primaryWaveformDisplay);

            // Create secondary waveform display (envelope region)
            _secondaryWaveformDisplay = new WaveformDisplay(instrumentIndex, true);
            AddChild(_secondaryWaveformDisplay);

            // Create period slider (PER)
            _periodSlider = new UISlider("PER", 0, 4,
                () => InstrumentBank.GetInstrument(instrumentIndex).PeriodMultiplierIndex,
                val => {
                    InstrumentBank.GetInstrument(instrumentIndex).PeriodMultiplierIndex = val;
                    // Period changes the generated sound, so the cached sound is rebuilt here;
                    // volume and the two slides do not reload it.
                    AudioEngine.ReloadInstrumentSound(instrumentIndex);
                },
                0); // Default 0 (1x period)
            AddChild(_periodSlider);

            // Create mix slider (MIX)
            _mixSlider = new UISlider("MIX", 1, 4,
                () => InstrumentBank.GetInstrument(instrumentIndex).MixAmount,
                val => {
                    InstrumentBank.GetInstrument(instrumentIndex).MixAmount = val;
                    AudioEngine.ReloadInstrumentSound(instrumentIndex);
                },
                1); // Default 1 (normal)
            AddChild(_mixSlider);

            // Create volume slider (VOL)
            _volumeSlider = new UISlider("VOL", 0, 64,
                () => InstrumentBank.GetInstrument(instrumentIndex).Volume,
                val => InstrumentBank.GetInstrument(instrumentIndex).Volume = val,
                64); // Default 64 (0x40)
            AddChild(_volumeSlider);

            // Create volume slide slider (VSL) - signed range
            _volumeSlideSlider = new UISlider("VSL", -32, 31,
                () => InstrumentBank.GetInstrument(instrumentIndex).VolumeSlide,
                val => InstrumentBank.GetInstrument(instrumentIndex).VolumeSlide = val,
                0); // Default 0
            AddChild(_volumeSlideSlider);

            // Create pitch slide slider (PSL) - signed range
            _pitchSlideSlider = new UISlider("PSL", -256, 254,
                () => InstrumentBank.GetInstrument(instrumentIndex).PitchSlide,
                val => InstrumentBank.GetInstrument(instrumentIndex).PitchSlide = val,
                0); // Default 0
            AddChild(_pitchSlideSlider);
        }

        /// <summary>
        /// Trigger waveform flash effect
        /// </summary>
        public void TriggerWaveformFlash()
        {
            _primaryWaveformDisplay?.TriggerFlash();
            _secondaryWaveformDisplay?.TriggerFlash();
        }

        /// <summary>
        /// Update the layout of all instrument controls within the slot
        /// </summary>
        public void UpdateSlotLayout(Rectangle bounds)
        {
            // Set our own bounds first
            Bounds = bounds;

            float margin = 4;
            // Matches the name label, which is 14 high with 2 above it, so content starts just
            // below the label.
            float instrumentNameHeight = 16; // Height for title with 2px padding on top and bottom

            // Position name label at top-left
            _nameLabel.Bounds = new Rectangle(2, 2, bounds.Width - 50, 14);

            // Start content below instrument name
            float contentStartY = instrumentNameHeight;

            // Use remaining space after instrument name and some bottom margin
            float contentHeight = bounds.Height - instrumentNameHeight - margin;

            // Two-column layout for width allocation
            float columnWidth = (bounds.Width - 12) / 2; // 12px total margins (6 each side)

            // Primary waveform takes 38% of the content height, the lower area 60%
            float primaryHeight = contentHeight * 0.38f;
            // The two parts add up to 98% of the content height; the rest is the 2 gap below the
            // primary waveform.
            float lowerHeight = contentHeight * 0.6f;

            // Primary waveform display (full width)
            _primaryWaveformDisplay.Bounds = new Rectangle(4, contentStartY, bounds.Width - 8, primaryHeight);

            // Secondary waveform display (left column)
            float secondaryY = contentStartY + primaryHeight + 2;
            // The secondary waveform takes 40% of the lower area; the two 12 high sliders and
            // their gaps sit under it.
            float secondarySliderHeight = lowerHeight * 0.4f; // Smaller height for secondary waveform
            float sliderHeight = 12;
            float periodSliderY = secondaryY + secondarySliderHeight + 2;
            _secondaryWaveformDisplay.Bounds = new Rectangle(4, secondaryY, columnWidth, secondarySliderHeight);

            // Period and Mix sliders below secondary waveform
            _periodSlider.Bounds = new Rectangle(4, periodSliderY, columnWidth, sliderHeight);

            float mixSliderY = periodSliderY + sliderHeight + 2;
            _mixSlider.Bounds = new Rectangle(4, mixSliderY, columnWidth, sliderHeight);

            // Right column: Volume controls - three sliders distributed over the lower area
            float col2X = 4 + columnWidth + 4;
            float sliderWidth = columnWidth;
            float sliderHeightVol = 12;

            // Spread the three sliders evenly, keeping at least 2px between them
            float spacingBetweenSliders = (lowerHeight - sliderHeightVol * 3) / 2;
            // For short slots the spacing would turn negative and the sliders would overlap, so it
            // is clamped to 2.
            spacingBetweenSliders = Math.Max(spacingBetweenSliders, 2);

            // Align right column top with secondary waveform top
            float col2_y1 = secondaryY;
            float col2_y2 = secondaryY + sliderHeightVol + spacingBetweenSliders;
            float col2_y3 = secondaryY + (sliderHeightVol + spacingBetweenSliders) * 2;

            _volumeSlider.Bounds = new Rectangle(col2X, col2_y1, sliderWidth, sliderHeightVol);
            _volumeSlideSlider.Bounds = new Rectangle(col2X, col2_y2, sliderWidth, sliderHeightVol);
            _pitchSlideSlider.Bounds = new Rectangle(col2X, col2_y3, sliderWidth, sliderHeightVol);
        }

        public override void Update()
        {
            bool isSelected = InstrumentEditor.CurrentInstrument == _instrumentIndex;
            var mousePos = Raylib.GetMousePosition();
            var worldBounds = WorldBounds;

            // Left-click: copy/paste buttons, else select instrument
            if (Raylib.IsMouseButtonPressed(MouseButton.Left) && Raylib.CheckCollisionPointRec(mousePos, worldBounds))
            {
                // These button positions must match the ones computed in Draw, or clicks would
                // miss the drawn buttons.
                const float ButtonSize = 20f;
                const float Spacing = 2f;
                float pasteX = worldBounds.X + worldBounds.Width - ButtonSize - 2f;
                float copyX = pasteX - ButtonSize - Spacing;
                float buttonY = worldBounds.Y + 2f;

                Rectangle copyRect = new Rectangle(copyX, buttonY, ButtonSize, ButtonSize);
                Rectangle pasteRect = new Rectangle(pasteX, buttonY, ButtonSize, ButtonSize);

                // The buttons are checked before selection, so clicking copy or paste on a slot
                // that is not selected does not select it.
                if (Raylib.CheckCollisionPointRec(mousePos, copyRect))
                {
                    InstrumentBank.CopyInstrument(_instrumentIndex);
                    string name = InstrumentBank.GetInstrument(_instrumentIndex).Name;
                    UIManager.Toast($"Copied {name}", ToastManager.Severity.Notice);
                    // Returning here skips base.Update, so the children get no input on a click
                    // that copy or paste consumed.
                    return;
                }
                if (Raylib.CheckCollisionPointRec(mousePos, pasteRect))
                {
                    // The snapshot is taken before the paste attempt, so it is saved even when
                    // there is nothing to paste.
                    UndoManager.SaveSnapshot();
                    bool ok = InstrumentBank.PasteInstrument(_instrumentIndex);
                    if (ok)
                    {
                        // A successful paste replaces the instrument parameters, so the sound is
                        // rebuilt just as after the period and mix sliders change.
                        AudioEngine.ReloadInstrumentSound(_instrumentIndex);
                        string name = InstrumentBank.GetInstrument(_instrumentIndex).Name;
                        UIManager.Toast($"Pasted {name}", ToastManager.Severity.Notice);
                    }
                    else
                    {
                        UIManager.Toast("Nothing to paste", ToastManager.Severity.Notice);
                    }
                    return;
                }

                // Otherwise, select instrument
                if (!isSelected)
                {
                    InstrumentEditor.CurrentInstrument = _instrumentIndex;
                    // Child controls are skipped on the selecting click, so the first click on a
                    // slot cannot also move one of its sliders.
                    return; // Don't process other input after clicking
                }
            }

            // R is also an ordinary text character, so any focused control blocks the rename
            // shortcut.
            bool textInputFocused = CurrentFocus != null;
            bool fileBrowserActive = UIManager.IsFileBrowserActive() || UIManager.IsModalActive();
            bool canProcessKeyboard = !textInputFocused && !fileBrowserActive;

            // Check for R key press to trigger rename (only when selected, not in text input, not file browser)
            if (isSelected && canProcessKeyboard)
            {
                if (Raylib.IsKeyPressed(KeyboardKey.R))
                {
                    ShowRenameModal();
                }
            }

            base.Update();
        }

        private void ShowRenameModal()
        {
            var textModal = new UITextInputModal(
                $"Rename [{InstrumentBank.GetInstrument(_instrumentIndex).Name}]",
                InstrumentBank.GetInstrument(_instrumentIndex).Name,
                32,
                newName =>
                {
                    // The snapshot is taken only when the modal confirms, so cancelling the rename
                    // leaves the undo history unchanged.
                    UndoManager.SaveSnapshot();
                    InstrumentBank.GetInstrument(_instrumentIndex).Name = newName;
                });

            UIManager.ShowModal(textModal);
        }

        public override void Draw()
        {
            bool isSelected = InstrumentEditor.CurrentInstrument == _instrumentIndex;
            var worldBounds = WorldBounds;

            // Draw instrument slot background
            var backgroundColor = isSelected ? UITheme.DialogTint : UITheme.BackgroundColor;
            Raylib.DrawRectangleRec(worldBounds, backgroundColor);
            var borderColor = isSelected ? UITheme.TextPrimary : UITheme.TextSecondary;
            Raylib.DrawRectangleLinesEx(worldBounds, isSelected ? 2 : 1, borderColor);

            // Draw children (sliders, etc.)
            base.Draw();

            // Draw copy/paste buttons at top-right
            const float ButtonSize = 20f;
            const float Spacing = 2f;
            float pasteX = worldBounds.X + worldBounds.Width - ButtonSize - 2f;
            float copyX = pasteX - ButtonSize - Spacing;
            float buttonY = worldBounds.Y + 2f;

            Rectangle copyRect = new Rectangle(copyX, buttonY, ButtonSize, ButtonSize);
            Rectangle pasteRect = new Rectangle(pasteX, buttonY, ButtonSize, ButtonSize);

            // Simple rectangle buttons with rounded corners, suitable for clicking
            var buttonBg = new Color(80, 80, 120, 200);
            var buttonBorder = UITheme.TextSecondary;
            Raylib.DrawRectangleRounded(copyRect, 0.2f, 4, buttonBg);
            Raylib.DrawRectangleRoundedLines(copyRect, 0.2f, 4, buttonBorder);
            Raylib.DrawRectangleRounded(pasteRect, 0.2f, 4, buttonBg);
            Raylib.DrawRectangleRoundedLines(pasteRect, 0.2f, 4, buttonBorder);

            // Centered letters
            var copyText = "C";
            var pasteText = "P";
            var copyMeasure = Raylib.MeasureTextEx(UITheme.DefaultFont, copyText, 14, 1);
            var pasteMeasure = Raylib.MeasureTextEx(UITheme.DefaultFont, pasteText, 14, 1);
            var copyPos = new Vector2(copyX + (ButtonSize - copyMeasure.X) * 0.5f, buttonY + (ButtonSize - copyMeasure.Y) * 0.5f);
            var pastePos = new Vector2(pasteX + (ButtonSize - pasteMeasure.X) * 0.5f, buttonY + (ButtonSize - pasteMeasure.Y) * 0.5f);
            Raylib.DrawTextEx(UITheme.DefaultFont, copyText, copyPos, 14, 1, UITheme.TextPrimary);
            Raylib.DrawTextEx(UITheme.DefaultFont, pasteText, pastePos, 14, 1, UITheme.TextPrimary);
        }
    }
}
