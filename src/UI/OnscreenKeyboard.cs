using System.Collections.Generic;
using Raylib_cs;
using System.Numerics;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.Input; // NoteInput

namespace TrickyTracker.UI
{
    /// <summary>
    /// OnscreenKeyboard — simple 7 white + 5 black piano keyboard occupying the bottom strip.
    /// Plays a preview tone for the pressed note with the current instrument. If the tracker
    /// is in segment edit + recording mode, also enters the pressed note into the segment
    /// at the cursor and advances the cursor by one step.
    /// </summary>
    public class OnscreenKeyboard : UIComponent
    {
        /// <summary>
        /// Set when a press starts on a key or an octave box; while it stays true, holding the
        /// button and moving over other keys keeps playing them. It is cleared on release.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Base note (1..12) of the last key played during this press. A drag only plays a new note
        /// when the key under the mouse differs from it, so resting on one key never retriggers it.
        /// </summary>
        private int? _activeNote; // note currently held (for drag slide)

        // 7 white keys (C D E F G A B) and 5 black keys (C# D# F# G# A#)
        private static readonly int[] WhiteBase = { 1, 3, 5, 6, 8, 10, 12 }; // C D E F G A B
        /// <summary>
        /// Indices line up with _blackKeyRects and with the blackCenters order in UpdateKeyRects;
        /// reordering one of them without the others maps a key to the wrong note.
        /// </summary>
        private static readonly int[] BlackBase = { 2, 4, 7, 9, 11 };   // C# D# F# G# A#

        private readonly Rectangle[] _whiteKeyRects = new Rectangle[7];
        private readonly Rectangle[] _blackKeyRects = new Rectangle[5];

        // Per-key visual state: time (in seconds) until which the key is shown as pressed
        private readonly Dictionary<int, float> _pressedTimestamps = new Dictionary<int, float>();
        /// <summary>
        /// Seconds a played key stays highlighted. Update removes entries whose deadline has
        /// passed, so the flash lasts about this long whatever the frame rate.
        /// </summary>
        private const float KeyPressedFadeTime = 0.18f;

        // Octave selector boxes (2..5)
        private readonly Rectangle[] _octaveRects = new Rectangle[4];

        // Black key size relative to the white key width and the keyboard height
        private const float BlackKeyWidthFrac = 0.58f;
        /// <summary>
        /// With a height fraction below 1, the lower part of each white key is left uncovered and
        /// can still be clicked, since black keys are hit-tested first.
        /// </summary>
        private const float BlackKeyHeightFrac = 0.62f;

        public OnscreenKeyboard()
        {
        }

        /// <summary>
        /// Per-frame input: octave boxes first, then key press, release and drag, then expiry of
        /// the pressed-key highlights. Overlay views and the UI manager's mouse block stop all of
        /// it, and that includes the highlight expiry.
        /// </summary>
        public override void Update()
        {
            // Early return if an overlay view is active (disables input for main UI)
            if (UIManager.IsInfoViewActive || UIManager.IsConfigViewActive)
                return;
            if (UIManager.ShouldBlockMouseInput)
                return;

            base.Update();

            Vector2 mouse = Raylib.GetMousePosition();
            bool mouseDown = Raylib.IsMouseButtonDown(MouseButton.Left);
            bool mouseClicked = Raylib.IsMouseButtonPressed(MouseButton.Left);

            // Handle octave button click
            if (mouseClicked)
            {
                // The octave boxes sit above Bounds, so this test has to run before the in-bounds
                // check below, or those clicks would never register.
                int? octaveHit = HitTestOctave(mouse);
                if (octaveHit != null)
                {
                    NoteInput.CurrentOctave = octaveHit.Value;
                    // Visible feedback + persist across runs.
                    UIManager.Toast($"Octave: {octaveHit.Value}",
                        ToastManager.Severity.Notice);
                    // A failure to save the config must not stop the octave change; the new octave
                    // is still applied for this session.
                    try
                    {
                        ConfigManager.SetInt("DefaultOctave", octaveHit.Value);
                        ConfigManager.Save();
                    }
                    catch { }
                    // Consume the click so views behind the keyboard don't process it too.
                    UIManager.ConsumeMouseClick();
                    UIManager.FocusTracker();
                    // Marks the press as started so the release branch on a later frame can reset
                    // it. The early return keeps the same click from also being handled as a key
                    // press.
                    _mouseDown = true;
                    return;
                }
            }

            // Only the first press has to land inside the strip. After that, the drag branch keeps
            // running while the button is held, even if the mouse leaves Bounds.
            bool inBounds = Raylib.CheckCollisionPointRec(mouse, Bounds);

            if (mouseClicked && inBounds)
            {
                _mouseDown = true;
                HandlePointerDownPress(mouse);
            }
            else if (!mouseDown && _mouseDown)
            {
                _mouseDown = false;
                _activeNote = null;
            }
            else if (mouseDown && _mouseDown)
            {
                HandlePointerDrag(mouse);
            }

            // Clean up expired pressed states
            var removals = new List<int>();
            // Expired keys are collected first and removed afterwards, because removing from a
            // Dictionary while enumerating it throws.
            float now = (float)Raylib.GetTime();
            foreach (var kv in _pressedTimestamps)
            {
                if (kv.Value <= now)
                    removals.Add(kv.Key);
            }
            foreach (var k in removals)
                _pressedTimestamps.Remove(k);
        }

        private void HandlePointerDownPress(Vector2 mouse)
        {
            int? hit = HitTestKey(mouse);
            if (hit != null)
            {
                PlayKey(hit.Value);
                _activeNote = hit.Value;
            }
        }

        /// <summary>
        /// Box i stands for octave 2 + i, so the four boxes give octaves 2..5. Draw uses the same
        /// mapping, and the two must stay in step.
        /// </summary>
        private int? HitTestOctave(Vector2 mouse)
        {
            for (int i = 0; i < _octaveRects.Length; i++)
            {
                if (Raylib.CheckCollisionPointRec(mouse, _octaveRects[i]))
                    return 2 + i; // 2..5
            }
            return null;
        }

        private void HandlePointerDrag(Vector2 mouse)
        {
            int? hit = HitTestKey(mouse);
            if (hit != null && hit != _activeNote)
            {
                PlayKey(hit.Value);
                _activeNote = hit.Value;
            }
        }

        /// <summary>
        /// Black keys overlap the top of the white keys, so they must win that overlap. Returns a
        /// base note 1..12 (C = 1), or null when the mouse is on no key.
        /// </summary>
        private int? HitTestKey(Vector2 mouse)
        {
            // Black keys drawn on top, test first
            for (int i = 0; i < _blackKeyRects.Length; i++)
            {
                if (Raylib.CheckCollisionPointRec(mouse, _blackKeyRects[i]))
                    return BlackBase[i];
            }

            for (int i = 0; i < _whiteKeyRects.Length; i++)
            {
                if (Raylib.CheckCollisionPointRec(mouse, _whiteKeyRects[i]))
                    return WhiteBase[i];
            }
            return null;
        }

        /// <summary>
        /// Each step of octave above 2 adds 12 semitones, then the result is clamped to 1..48. For
        /// example, base note 10 (A) in octave 5 gives 10 + 36 = 46, and C in octave 5 gives 37.
        /// </summary>
        private void PlayKey(int baseNote)
        {
            // Shift note by the current octave selection: reference octave is 2.
            int octave = NoteInput.CurrentOctave;
            // At octave 5, 12 + 36 = 48 still fits the clamp, so nothing from 2..5 is cut off. Any
            // octave above 5 would pile every high key onto 48.
            int curNote = baseNote + (octave - 2) * 12;
            curNote = Math.Clamp(curNote, 1, 48);

            // Trigger preview note with the current instrument
            int instrument = InstrumentEditor.CurrentInstrument;

            AudioEngine.PlayNotePreview(curNote, instrument);

            // Flash the played instrument in the instrument editor
            UIManager.InstrumentEditor?.TriggerInstrumentFlash(instrument);

            // Record into segment editor if we're in segment edit mode and recording enabled
            if (InputManager.CurrentMode == InputManager.EditorMode.SegmentEdit && InputManager.IsRecording)
            {
                // Records only in segment edit while recording is on. The cursor then moves one
                // row down, so repeated presses fill consecutive rows.
                SegmentEditor.SetNote(instrument, curNote);
                SegmentEditor.MoveCursor(1, 0); // advance cursor like tracker-style recording
            }

            // Register press (fading visual)
            _pressedTimestamps[curNote] = (float)Raylib.GetTime() + KeyPressedFadeTime;

            // Keeps the press from also reaching views underneath. It runs on drag retriggers too,
            // not only on the initial click.
            UIManager.ConsumeMouseClick();
        }

        /// <summary>
        /// Draw order sets what covers what: octave boxes, then white keys, then black keys, so
        /// black keys sit on top just as HitTestKey assumes.
        /// </summary>
        public override void Draw()
        {
            // Early return if an overlay view is active (hides main UI during overlay)
            if (UIManager.IsInfoViewActive || UIManager.IsConfigViewActive)
                return;

            // Gather notes that are currently playing so we can highlight their key slots.
            var playingBaseNotes = GetPlayingBaseNotes();

            // Octave boxes (2..5), current one highlighted
            for (int i = 0; i < _octaveRects.Length; i++)
            {
                var rect = _octaveRects[i];
                int octNum = 2 + i;
                bool current = NoteInput.CurrentOctave == octNum;
                Color bg = current ? UITheme.ToolbarButtonHovered : UITheme.ToolbarButtonDefault;
                Color fg = current ? UITheme.TextPrimary : UITheme.TextSecondary;
                Raylib.DrawRectangleRec(rect, bg);
                Raylib.DrawRectangleLinesEx(rect, 1, UITheme.OutlineNeutral);
                // Octave label
                Raylib.DrawTextEx(UITheme.DefaultFont, $"{octNum:D2}", new Vector2(rect.X + 6, rect.Y + 2), 14, 1, fg);
            }

            // White keys
            for (int i = 0; i < _whiteKeyRects.Length; i++)
            {
                var rect = _whiteKeyRects[i];
                bool pressed = IsNotePressed(WhiteBase[i]);
                bool playing = playingBaseNotes.ContainsKey(WhiteBase[i]);
                // A press highlight wins over the playback coloring. Playing keys get their
                // instrument color brightened by 60 per channel, capped at 255. For example, R =
                // 220 becomes 255.
                Color baseFill = pressed
                    ? new Color(200, 200, 200, 255)
                    : (playing && playingBaseNotes.TryGetValue(WhiteBase[i], out int ch) && ch >= 0 && ConfigManager.IsKeyboardColoringEnabled())
                        ? new Color( // Brightened instrument color for playing keys
                            (byte)Math.Min(255, UITheme.InstrumentColors[ch % UITheme.InstrumentColors.Length].R + 60),
                            (byte)Math.Min(255, UITheme.InstrumentColors[ch % UITheme.InstrumentColors.Length].G + 60),
                            (byte)Math.Min(255, UITheme.InstrumentColors[ch % UITheme.InstrumentColors.Length].B + 60),
                            (byte)255)
                        : new Color(240, 240, 240, 255);
                Color outline = new Color(60, 60, 70, 255);

                Raylib.DrawRectangleRec(rect, baseFill);
                Raylib.DrawRectangleLinesEx(rect, 1, outline);
            }

            // Black keys (drawn above white keys)
            for (int i = 0; i < _blackKeyRects.Length; i++)
            {
                var rect = _blackKeyRects[i];
                bool pressed = IsNotePressed(BlackBase[i]);
                bool playing = playingBaseNotes.ContainsKey(BlackBase[i]);
                // Black keys are darkened by 30 per channel, with a floor of 0, so they stay
                // darker than the white ones. For example, G = 20 becomes 0.
                Color baseFill = pressed
                    ? new Color(50, 50, 50, 255)
                    : (playing && playingBaseNotes.TryGetValue(BlackBase[i], out int ch) && ch >= 0 && ConfigManager.IsKeyboardColoringEnabled())
                        ? new Color( // Darkened instrument color for playing keys
                            (byte)Math.Max(0, UITheme.InstrumentColors[ch % UITheme.InstrumentColors.Length].R - 30),
                            (byte)Math.Max(0, UITheme.InstrumentColors[ch % UITheme.InstrumentColors.Length].G - 30),
                            (byte)Math.Max(0, UITheme.InstrumentColors[ch % UITheme.InstrumentColors.Length].B - 30),
                            (byte)255)
                        : new Color(30, 30, 30, 255);
                Color outline = new Color(20, 20, 24, 255);

                Raylib.DrawRectangleRec(rect, baseFill);
                Raylib.DrawRectangleLinesEx(rect, 1, outline);
            }
        }

        /// <summary>
        /// Applies the same octave shift as PlayKey, because _pressedTimestamps is keyed by the
        /// shifted note. A press clamped to 48 only lights up if the shifted note here is also 48.
        /// </summary>
        private bool IsNotePressed(int baseNote)
        {
            int octave = NoteInput.CurrentOctave;
            int curNote = baseNote + (octave - 2) * 12;
            return _pressedTimestamps.ContainsKey(curNote);
        }

        /// <summary>
        /// Maps currently-playing base notes to their instrument index.
        /// Uses the audio engine's current position (arrangement, row) and looks up
        /// the note data in each channel.
        /// </summary>
        private static Dictionary<int, int> GetPlayingBaseNotes()
        {
            var result = new Dictionary<int, int>();
            // Returns an empty map when playback is stopped, so no key is shown as playing.
            if (!AudioEngine.IsPlaying)
                return result;

            int arrPos = AudioEngine.CurrentArrangementPosition;
            int row = AudioEngine.CurrentRowInSegment;

            // When two channels play the same pitch class, the higher-numbered channel's
            // instrument wins, because later writes overwrite earlier ones.
            for (int ch = 0; ch < 4; ch++)
            {
                (int baseNote, int instrument)? playing = GetBaseNoteFromChannel(ch, arrPos, row);
                if (playing != null)
                    result[playing.Value.baseNote] = playing.Value.instrument;
            }

            return result;
        }

        /// <summary>
        /// Looks up the active note at the given arrangement position + row for a channel,
        /// returning the base note (1-12), and instrument index, or null if no active note.
        /// </summary>
        private static (int baseNote, int instrument)? GetBaseNoteFromChannel(
            int ch,
            int arrangementPos,
            int row)
        {
            var arrangement = MusicData.ChannelArrangements[ch];
            // Positions past this channel's arrangement length count as silent rather than being
            // read out of range.
            if (arrangement == null || arrangementPos >= arrangement.Length)
                return null;

            int segIdx = arrangement.SegmentIndices[arrangementPos];
            if (segIdx < 0 || segIdx >= MusicData.Segments.Count)
                return null;

            var segment = MusicData.Segments[segIdx];
            // A segment holds 16 rows, so rows outside 0..15 yield no note.
            if (row >= MusicData.RowsPerSegment)
                return null;

            var noteData = segment.Notes[row];
            if (noteData.IsEmpty || noteData.IsNoteOff || noteData.Note <= 0 || noteData.Note >= MusicData.NoteNames.Length)
                return null;

            // Folds the note into a pitch class 1..12 so it lights a key whatever its octave. For
            // example, 25 gives ((24 % 12) + 1) = 1, which is C.
            int baseNote = ((noteData.Note - 1) % 12) + 1;
            return (baseNote, noteData.Instrument);
        }

        // Recomputes key rectangles and the octave boxes based on Bounds.
        public void UpdateKeyRects()
        {
            // Must be called again whenever Bounds changes; until then the hit rectangles stay
            // wherever the keys were last laid out.
            float kw = Bounds.Width;
            float kh = Bounds.Height;
            float whiteW = kw / 7f;

            for (int i = 0; i < 7; i++)
            {
                _whiteKeyRects[i] = new Rectangle(
                    Bounds.X + i * whiteW,
                    Bounds.Y,
                    whiteW,
                    kh);
            }

            // Black keys hang on top of the white row, placed near the junction of the two
            // white keys they straddle.
            float blackW = whiteW * BlackKeyWidthFrac;
            float blackH = kh * BlackKeyHeightFrac;
            // Centers sit three quarters of the way across white keys 0, 1, 3, 4 and 5, which puts
            // them near the C|D, D|E, F|G, G|A and A|B junctions. There is no black key after E or
            // B.
            float[] blackCenters = new float[]
            {
                Bounds.X + whiteW * 0.75f,
                Bounds.X + whiteW * 1.75f,
                Bounds.X + whiteW * 3.75f,
                Bounds.X + whiteW * 4.75f,
                Bounds.X + whiteW * 5.75f
            };
            for (int i = 0; i < 5; i++)
            {
                _blackKeyRects[i] = new Rectangle(
                    blackCenters[i] - blackW / 2,
                    Bounds.Y,
                    blackW,
                    blackH);
            }

            // Small octave boxes floating above the top-right of the keyboard.
            float boxPad = 6f;
            float boxW = 36f;
            float boxH = 20f;
            // The four boxes are right-aligned to the keyboard. For example, a 700 px wide strip
            // gives startX = X + 700 - 42 * 4 - 6 = X + 526.
            float startX = Bounds.X + Bounds.Width - (boxW + boxPad) * _octaveRects.Length - boxPad;
            // The boxes sit 6 px above the strip, outside Bounds, so whoever lays out this view
            // must leave that space free.
            float boxY = Bounds.Y - boxH - 6f;

            for (int i = 0; i < _octaveRects.Length; i++)
            {
                _octaveRects[i] = new Rectangle(
                    startX + i * (boxW + boxPad), boxY,
                    boxW, boxH);
            }
        }

        /// <summary>
        /// Repositions the onscreen keyboard strip and recomputes its key and octave rectangles.
        /// </summary>
        public void UpdateLayout(Rectangle bounds)
        {
            Bounds = bounds;
            UpdateKeyRects();
        }
    }
}
