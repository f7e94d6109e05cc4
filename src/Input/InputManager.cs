/*
 * Turns per-frame keyboard state into editor, playback and file actions. Update runs once per
 * frame. A focused UI component takes the keys first, and only the playback shortcuts stay live;
 * an active modal blocks everything. Otherwise the global shortcuts run before the handler for the
 * current EditorMode. Arrow keys go through KeyRepeater instances shared by all modes, giving one
 * step per press plus auto-repeat while held. IsRecording decides whether typed notes are written
 * into the segment or only previewed.
 */
using Raylib_cs;
using TrickyTracker.Core;
using TrickyTracker.UI;
using TrickyTracker.Editing;

namespace TrickyTracker.Input;

public static class InputManager
{
    public enum EditorMode { SegmentEdit, ArrangementEdit, InstrumentEdit }

    /// <summary>
    /// Picks which per-mode handler Update runs; Tab in arrangement mode and Escape both set it
    /// back to SegmentEdit.
    /// </summary>
    public static EditorMode CurrentMode { get; set; } = EditorMode.SegmentEdit;
    /// <summary>
    /// When true, note keys and T write into the segment and advance the cursor; when false, notes
    /// are only previewed.
    /// </summary>
    public static bool IsRecording { get; set; } = false;

    /// <summary>
    /// One repeater per arrow key, created once and reused across frames because each keeps its own
    /// hold timer.
    /// </summary>
    private static readonly KeyRepeater _upRepeater = new KeyRepeater(KeyboardKey.Up);
    private static readonly KeyRepeater _downRepeater = new KeyRepeater(KeyboardKey.Down);
    private static readonly KeyRepeater _leftRepeater = new KeyRepeater(KeyboardKey.Left);
    private static readonly KeyRepeater _rightRepeater = new KeyRepeater(KeyboardKey.Right);

    /// <summary>
    /// Stopping copies the engine's arrangement position and row into the editors before Stop is
    /// called, so the cursor is left where playback was; starting calls Play with no position.
    /// </summary>
    public static void TogglePlayback()
    {
        if (AudioEngine.IsPlaying)
        {
            ArrangementEditor.CurrentPosition = AudioEngine.CurrentArrangementPosition;
            SegmentEditor.CurrentRow = AudioEngine.CurrentRowInSegment;
            AudioEngine.Stop();
        }
        else
        {
            AudioEngine.Play();
        }
    }

    /// <summary>
    /// Any running playback is stopped first, then playback restarts from the arrangement position
    /// and row under the editor cursor.
    /// </summary>
    public static void PlayFromCursor()
    {
        if (AudioEngine.IsPlaying) AudioEngine.Stop();
        AudioEngine.PlayFrom(ArrangementEditor.CurrentPosition, SegmentEditor.CurrentRow);
    }

    public static void RewindToStart()
    {
        AudioEngine.Stop();
    }

    /// <summary>
    /// Toggling either way also stops preview and playback, and the toast carries the "recording"
    /// tag each time.
    /// </summary>
    public static void ToggleRecording()
    {
        IsRecording = !IsRecording;
        AudioEngine.StopPreview();
        AudioEngine.Stop();
        UIManager.Toast(IsRecording ? "Recording enabled" : "Recording disabled", ToastManager.Severity.Notice, "recording");
    }

    public static void Update()
    {
        // A focused component gets the keys first; playback shortcuts still run so Space, Escape
        // and F5 work while it has focus, and everything else is skipped.
        if (UIComponent.CurrentFocus != null)
        {
            UIComponent.CurrentFocus.ProcessKeyboard();
            HandlePlaybackShortcuts();
            return;
        }

        // With a modal open no input is handled here.
        if (UIManager.IsModalActive()) return;

        // Frame time feeds the key repeaters so the repeat rate follows real time rather than
        // frame count.
        float deltaTime = Raylib.GetFrameTime();

        HandleGlobalInput();

        switch (CurrentMode)
        {
            case EditorMode.SegmentEdit:
                HandleSegmentEditInput(deltaTime);
                break;
            case EditorMode.ArrangementEdit:
                HandleArrangementEditInput(deltaTime);
                break;
            case EditorMode.InstrumentEdit:
                HandleInstrumentEditInput(deltaTime);
                break;
        }
    }

    private static void HandleGlobalInput()
    {
        bool ctrl = Raylib.IsKeyDown(KeyboardKey.LeftControl) || Raylib.IsKeyDown(KeyboardKey.RightControl);
        bool shift = Raylib.IsKeyDown(KeyboardKey.LeftShift) || Raylib.IsKeyDown(KeyboardKey.RightShift);

        // F4 opens help and ends the frame's global handling, so undo, mutes and the rest are
        // skipped on that frame.
        if (IsFKeyPressed(4)) 
        { 
            UIManager.ToggleHelpModal(); 
            return; 
        }

        HandleUndoRedo(ctrl);
        // Shift+1..4 mutes channels 0..3, and plain 1..8 picks instruments 0..7. The shift test
        // keeps one press from doing both, and the ctrl test leaves Ctrl+1..8 to the note edit.
        HandleMuteShortcuts(shift);
        HandleInstrumentShortcuts(shift, ctrl);
        HandleOctaveShortcuts();
        HandlePlaybackShortcuts();
        HandleModeSwitching();
        HandleFileShortcuts(ctrl);
    }

    /// <summary>
    /// Ctrl+Z and Ctrl+Y are checked separately, so pressing both in one frame undoes and then
    /// redoes.
    /// </summary>
    private static void HandleUndoRedo(bool ctrl)
    {
        if (!ctrl) return;
        if (Raylib.IsKeyPressed(KeyboardKey.Z)) 
        { 
            UndoManager.Undo(); 
            UIManager.Toast("Undo"); 
        }
        if (Raylib.IsKeyPressed(KeyboardKey.Y)) 
        { 
            UndoManager.Redo(); 
            UIManager.Toast("Redo"); 
        }
    }

    private static void HandleMuteShortcuts(bool shift)
    {
        if (!shift) return;
        if (Raylib.IsKeyPressed(KeyboardKey.One)) AudioEngine.ToggleMute(0);
        if (Raylib.IsKeyPressed(KeyboardKey.Two)) AudioEngine.ToggleMute(1);
        if (Raylib.IsKeyPressed(KeyboardKey.Three)) AudioEngine.ToggleMute(2);
        if (Raylib.IsKeyPressed(KeyboardKey.Four)) AudioEngine.ToggleMute(3);
    }

    private static void HandleInstrumentShortcuts(bool shift, bool ctrl)
    {
        // Skipped with shift, which mutes instead, or with ctrl, which changes a note's instrument
        // in segment mode.
        if (shift || ctrl) return;

        if (Raylib.IsKeyPressed(KeyboardKey.One)) InstrumentEditor.CurrentInstrument = 0;
        if (Raylib.IsKeyPressed(KeyboardKey.Two)) InstrumentEditor.CurrentInstrument = 1;
        if (Raylib.IsKeyPressed(KeyboardKey.Three)) InstrumentEditor.CurrentInstrument = 2;
        if (Raylib.IsKeyPressed(KeyboardKey.Four)) InstrumentEditor.CurrentInstrument = 3;
        if (Raylib.IsKeyPressed(KeyboardKey.Five)) InstrumentEditor.CurrentInstrument = 4;
        if (Raylib.IsKeyPressed(KeyboardKey.Six)) InstrumentEditor.CurrentInstrument = 5;
        if (Raylib.IsKeyPressed(KeyboardKey.Seven)) InstrumentEditor.CurrentInstrument = 6;
        if (Raylib.IsKeyPressed(KeyboardKey.Eight)) InstrumentEditor.CurrentInstrument = 7;
    }

    private static void HandleOctaveShortcuts()
    {
        // F1 lowers and F2 raises the octave by one, and the toast shows the value read back from
        // NoteInput afterwards.
        if (IsFKeyPressed(1)) 
        { 
            NoteInput.CurrentOctave--; 
            UIManager.Toast($"Octave: {NoteInput.CurrentOctave}"); 
        }
        if (IsFKeyPressed(2)) 
        { 
            NoteInput.CurrentOctave++; 
            UIManager.Toast($"Octave: {NoteInput.CurrentOctave}"); 
        }
    }

    private static void HandlePlaybackShortcuts()
    {
        bool ctrl = Raylib.IsKeyDown(KeyboardKey.LeftControl) || Raylib.IsKeyDown(KeyboardKey.RightControl);

        // Space first stops playback, else stops a running preview, and only when neither is
        // running toggles recording.
        if (Raylib.IsKeyPressed(KeyboardKey.Space))
        {
            if (AudioEngine.IsPlaying) 
                TogglePlayback();
            else if (AudioEngine.IsPreviewPlaying) 
                AudioEngine.StopPreview();
            else 
                ToggleRecording();
        }

        // Escape stops playback and preview, ends recording, shows the arrangement view and
        // returns to SegmentEdit mode.
        if (Raylib.IsKeyPressed(KeyboardKey.Escape))
        {
            if (AudioEngine.IsPlaying) AudioEngine.Stop();
            if (AudioEngine.IsPreviewPlaying) AudioEngine.StopPreview();
            if (IsRecording) ToggleRecording();
            UIManager.ShowArrangement();
            CurrentMode = EditorMode.SegmentEdit;
        }

        if (CurrentMode == EditorMode.SegmentEdit || CurrentMode == EditorMode.ArrangementEdit)
        {
            // Ctrl+Right Shift plays from the cursor and plain Right Shift restarts the song at
            // position 0, row 0; both work only in segment or arrangement mode.
            if (ctrl && Raylib.IsKeyPressed(KeyboardKey.RightShift)) 
            {
                PlayFromCursor();
            }
            else if (Raylib.IsKeyPressed(KeyboardKey.RightShift))
            {
                if (AudioEngine.IsPlaying) 
                    AudioEngine.Stop(); 
                AudioEngine.PlayFrom(0, 0);
            }
        }

        // Ctrl+F5 plays from the cursor, plain F5 toggles playback, and F6 stops through
        // RewindToStart.
        if (ctrl && IsFKeyPressed(5)) PlayFromCursor();
        else if (IsFKeyPressed(5)) TogglePlayback();

        if (IsFKeyPressed(6)) RewindToStart();
    }

    private static void HandleModeSwitching()
    {
    }

    private static void HandleFileShortcuts(bool ctrl)
    {
        if (!ctrl) return;
        if (Raylib.IsKeyPressed(KeyboardKey.N)) UIManager.CreateNewProject();
        if (Raylib.IsKeyPressed(KeyboardKey.O)) UIManager.ShowFileBrowserForLoad();
        if (Raylib.IsKeyPressed(KeyboardKey.S)) UIManager.ShowFileBrowserForSave();
        if (Raylib.IsKeyPressed(KeyboardKey.E)) UIManager.ExportProject();
        if (Raylib.IsKeyPressed(KeyboardKey.I)) UIManager.ShowInfoView();
    }

    private static bool IsShiftDown() { return Raylib.IsKeyDown(KeyboardKey.LeftShift) || Raylib.IsKeyDown(KeyboardKey.RightShift); }

    /// <summary>
    /// Maps 1 to 12 onto F1 to F12 and returns false for any other number.
    /// </summary>
    private static bool IsFKeyPressed(int fNumber)
    {
        switch (fNumber)
        {
            case 1: return Raylib.IsKeyPressed(KeyboardKey.F1);
            case 2: return Raylib.IsKeyPressed(KeyboardKey.F2);
            case 3: return Raylib.IsKeyPressed(KeyboardKey.F3);
            case 4: return Raylib.IsKeyPressed(KeyboardKey.F4);
            case 5: return Raylib.IsKeyPressed(KeyboardKey.F5);
            case 6: return Raylib.IsKeyPressed(KeyboardKey.F6);
            case 7: return Raylib.IsKeyPressed(KeyboardKey.F7);
            case 8: return Raylib.IsKeyPressed(KeyboardKey.F8);
            case 9: return Raylib.IsKeyPressed(KeyboardKey.F9);
            case 10: return Raylib.IsKeyPressed(KeyboardKey.F10);
            case 11: return Raylib.IsKeyPressed(KeyboardKey.F11);
            case 12: return Raylib.IsKeyPressed(KeyboardKey.F12);
            default: return false;
        }
    }

    private static void HandleSegmentEditInput(float deltaTime)
    {
        bool ctrl = Raylib.IsKeyDown(KeyboardKey.LeftControl) || Raylib.IsKeyDown(KeyboardKey.RightControl);
        bool leftShift = Raylib.IsKeyDown(KeyboardKey.LeftShift);

        // Copy and paste (Ctrl+V or Ctrl+P) return at once so no other segment key acts on the
        // same frame; Left Shift with paste sends it to a new segment instead.
        if (ctrl && Raylib.IsKeyPressed(KeyboardKey.C)) { SegmentEditor.CopySegment(); return; }
        if (ctrl && (Raylib.IsKeyPressed(KeyboardKey.V) || Raylib.IsKeyPressed(KeyboardKey.P)))
        {
            if (leftShift) SegmentEditor.PasteSegmentToNew();
            else SegmentEditor.PasteSegment();
            return;
        }

        // Ctrl+1..8 sets the note's instrument to 0..7 through an else-if chain, so if several
        // digits are pressed only the lowest one is taken.
        if (ctrl)
        {
            int? inst = null;
            if (Raylib.IsKeyPressed(KeyboardKey.One)) inst = 0;
            else if (Raylib.IsKeyPressed(KeyboardKey.Two)) inst = 1;
            else if (Raylib.IsKeyPressed(KeyboardKey.Three)) inst = 2;
            else if (Raylib.IsKeyPressed(KeyboardKey.Four)) inst = 3;
            else if (Raylib.IsKeyPressed(KeyboardKey.Five)) inst = 4;
            else if (Raylib.IsKeyPressed(KeyboardKey.Six)) inst = 5;
            else if (Raylib.IsKeyPressed(KeyboardKey.Seven)) inst = 6;
            else if (Raylib.IsKeyPressed(KeyboardKey.Eight)) inst = 7;

            if (inst.HasValue) { SegmentEditor.ChangeNoteInstrument(inst.Value); return; }
        }

        bool shift = Raylib.IsKeyDown(KeyboardKey.LeftShift) || Raylib.IsKeyDown(KeyboardKey.RightShift);

        // F8 transposes down and F9 up, by a semitone or, with shift, the whole segment; either
        // one returns before any cursor movement.
        if (IsFKeyPressed(8))
        {
            if (shift) SegmentEditor.TransposeSegmentDown();
            else SegmentEditor.TransposeSemitoneDown();
            return;
        }
        else if (IsFKeyPressed(9))
        {
            if (shift) SegmentEditor.TransposeSegmentUp();
            else SegmentEditor.TransposeSemitoneUp();
            return;
        }

        if (_upRepeater.Update(deltaTime)) SegmentEditor.MoveCursor(-1, 0);
        if (_downRepeater.Update(deltaTime)) SegmentEditor.MoveCursor(1, 0);
        if (_leftRepeater.Update(deltaTime)) SegmentEditor.MoveCursor(0, -1);
        if (_rightRepeater.Update(deltaTime)) SegmentEditor.MoveCursor(0, 1);

        if (Raylib.IsKeyPressed(KeyboardKey.Tab))
        {
            if (shift) SegmentEditor.MoveCursor(0, -1);
            else SegmentEditor.MoveCursor(0, 1);
        }

        if (Raylib.IsKeyPressed(KeyboardKey.PageUp)) SegmentEditor.PageUp();
        if (Raylib.IsKeyPressed(KeyboardKey.PageDown)) SegmentEditor.PageDown();
        if (Raylib.IsKeyPressed(KeyboardKey.Home)) SegmentEditor.GoToStart();
        if (Raylib.IsKeyPressed(KeyboardKey.End)) SegmentEditor.GoToEnd();

        // Delete or Backspace clears the note under the cursor whether or not recording is on.
        if (Raylib.IsKeyPressed(KeyboardKey.Delete) || Raylib.IsKeyPressed(KeyboardKey.Backspace))
            SegmentEditor.ClearNote();

        if (ctrl && Raylib.IsKeyPressed(KeyboardKey.X)) SegmentEditor.ClearSegment();

        // T writes a note-off only while recording, then steps down one row.
        if (Raylib.IsKeyPressed(KeyboardKey.T) && IsRecording)
        {
            SegmentEditor.SetNoteOff();
            SegmentEditor.MoveCursor(1, 0);
        }

        // Enter previews the current row and advances one row only when playback is stopped.
        if (Raylib.IsKeyPressed(KeyboardKey.Enter) || Raylib.IsKeyPressed(KeyboardKey.KpEnter))
        {
            if (!AudioEngine.IsPlaying) 
            { 
                AudioEngine.PlayRowPreview(ArrangementEditor.CurrentPosition, SegmentEditor.CurrentRow); 
                SegmentEditor.MoveCursor(1, 0); 
            }
        }

        // Zero or below means no note key was pressed. A pressed note is written with the current
        // instrument when recording, always previewed, named in a toast by indexing
        // MusicData.NoteNames, and followed by a row step when recording.
        int pressedNote = NoteInput.GetPressedNote();
        if (pressedNote > 0)
        {
            int inst = InstrumentEditor.CurrentInstrument;
            if (IsRecording) SegmentEditor.SetNote(inst, pressedNote);
            AudioEngine.PlayNotePreview(pressedNote, inst);
            UIManager.Toast(MusicData.NoteNames[pressedNote], ToastManager.Severity.Notice, "note_played");
            if (IsRecording) SegmentEditor.MoveCursor(1, 0);
        }
    }

    private static void HandleArrangementEditInput(float deltaTime)
    {
        bool shift = Raylib.IsKeyDown(KeyboardKey.LeftShift) || Raylib.IsKeyDown(KeyboardKey.RightShift);
        bool ctrl = Raylib.IsKeyDown(KeyboardKey.LeftControl) || Raylib.IsKeyDown(KeyboardKey.RightControl);

        // Tab returns to segment editing and skips the rest of this frame's arrangement keys.
        if (Raylib.IsKeyPressed(KeyboardKey.Tab))
        {
            CurrentMode = EditorMode.SegmentEdit;
            return;
        }

        // Shift is passed with each move to extend the selection.
        if (_upRepeater.Update(deltaTime)) ArrangementEditor.MoveCursor(-1, 0, shift);
        if (_downRepeater.Update(deltaTime)) ArrangementEditor.MoveCursor(1, 0, shift);
        if (_leftRepeater.Update(deltaTime)) ArrangementEditor.MoveCursor(0, -1, shift);
        if (_rightRepeater.Update(deltaTime)) ArrangementEditor.MoveCursor(0, 1, shift);

        // PageUp adjusts the segment index by +1 and PageDown by -1.
        if (Raylib.IsKeyPressed(KeyboardKey.PageUp)) ArrangementEditor.AdjustSegmentIndex(1);
        if (Raylib.IsKeyPressed(KeyboardKey.PageDown)) ArrangementEditor.AdjustSegmentIndex(-1);

        if (ctrl && Raylib.IsKeyPressed(KeyboardKey.C)) ArrangementEditor.CopyBlock();
        if (ctrl && Raylib.IsKeyPressed(KeyboardKey.V)) ArrangementEditor.PasteBlock();

        // Plain Delete or Backspace clears the selected rows; with ctrl held, Delete removes the
        // row at the cursor instead, and Ctrl+Insert inserts one there.
        if (!ctrl)
        {
            if (Raylib.IsKeyPressed(KeyboardKey.Delete) || Raylib.IsKeyPressed(KeyboardKey.Backspace))
                ArrangementEditor.ClearSelectedRows();
        }

        if (ctrl && Raylib.IsKeyPressed(KeyboardKey.Insert))
            ArrangementEditor.InsertRow(ArrangementEditor.CurrentPosition);

        if (ctrl && Raylib.IsKeyPressed(KeyboardKey.Delete))
            ArrangementEditor.DeleteRow(ArrangementEditor.CurrentPosition);
    }

    /// <summary>
    /// Left and right step the current instrument down or up by one, repeating while held.
    /// </summary>
    private static void HandleInstrumentEditInput(float deltaTime)
    {
        if (_leftRepeater.Update(deltaTime)) InstrumentEditor.CurrentInstrument--;
        if (_rightRepeater.Update(deltaTime)) InstrumentEditor.CurrentInstrument++;
    }
}

/// <summary>
/// Turns a held key into discrete steps: true on the press frame, once more after the key has been
/// held initialDelay seconds, then every repeatDelay seconds. With the defaults, a key held for one
/// second fires on the press, again near 0.4 s, then about every 0.05 s, roughly 14 steps in all.
/// </summary>
public class KeyRepeater
{
    private readonly KeyboardKey _key;
    private readonly float _initialDelay;
    private readonly float _repeatDelay;
    private float _timer;
    private bool _isRepeating;

    public KeyRepeater(KeyboardKey key, float initialDelay = 0.4f, float repeatDelay = 0.05f)
    {
        _key = key;
        _initialDelay = initialDelay;
        _repeatDelay = repeatDelay;
    }

    public bool Update(float deltaTime)
    {
        // Releasing the key resets the timer and repeat state so the next press starts a fresh
        // delay.
        if (!Raylib.IsKeyDown(_key)) { _timer = 0; _isRepeating = false; return false; }
        // The press frame fires at once and restarts the timer, so holding begins counting from
        // the press.
        if (Raylib.IsKeyPressed(_key)) { _timer = 0; _isRepeating = false; return true; }

        _timer += deltaTime;

        if (!_isRepeating)
        {
            if (_timer >= _initialDelay) { _isRepeating = true; _timer = 0; return true; }
        }
        else
        {
            // The timer resets to zero instead of subtracting repeatDelay, so time past the
            // threshold is dropped and each interval is repeatDelay rounded up to whole frames.
            if (_timer >= _repeatDelay) { _timer = 0; return true; }
        }
        return false;
    }
}
