using System;
using TrickyTracker.Core;
using TrickyTracker.UI;

namespace TrickyTracker.Editing;

/// <summary>
/// Handles editing logic for the Segment tab.
/// Works with 16-row segments.
/// </summary>
public static class SegmentEditor
{
    /// <summary>
    /// The segment index here is separate from the one actually edited. Note operations resolve
    /// their segment through the arrangement cell at the cursor channel and
    /// ArrangementEditor.CurrentPosition.
    /// </summary>
    private static int _currentSegment = 0;
    private static int _currentRow = 0;
    private static int _currentChannel = 0;
    private static bool _cursorMovedByKeyboard = false;
    
    // Segment clipboard
    private static NoteData[]? _clipboard = null;

    /// <summary>
    /// Current segment being edited (0 to segment count - 1)
    /// </summary>
    public static int CurrentSegment
    {
        get => _currentSegment;
        // With zero segments the upper bound is -1, and Math.Clamp throws when max is less than
        // min.
        set => _currentSegment = Math.Clamp(value, 0, MusicData.Segments.Count - 1);
    }

    /// <summary>
    /// Current cursor row in segment (0-15)
    /// </summary>
    public static int CurrentRow
    {
        get => _currentRow;
        set => _currentRow = Math.Clamp(value, 0, MusicData.RowsPerSegment - 1);
    }

    /// <summary>
    /// Current cursor channel (0-3)
    /// </summary>
    public static int CurrentChannel
    {
        get => _currentChannel;
        set => _currentChannel = Math.Clamp(value, 0, 3);
    }
    
    /// <summary>
    /// True if cursor was moved by keyboard (for working segment tracking)
    /// </summary>
    public static bool WasCursorMovedByKeyboard => _cursorMovedByKeyboard;
    
    /// <summary>
    /// Reset the keyboard movement flag (called after processing working segment)
    /// </summary>
    public static void ResetKeyboardMovementFlag()
    {
        _cursorMovedByKeyboard = false;
    }

    /// <summary>
    /// Set note at current position
    /// </summary>
    public static void SetNote(int instrumentIndex, int noteIndex)
    {
        // The target segment is whatever the arrangement holds at the shared position for this
        // channel, so editing a segment reused elsewhere changes every place it appears.
        MusicData.SetSegmentNote(MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition], _currentRow, instrumentIndex, noteIndex);
    }

    /// <summary>
    /// Clear note at current position (set to empty)
    /// </summary>
    public static void ClearNote()
    {
        // Note 0 with instrument 0 means an empty cell.
        MusicData.SetSegmentNote(MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition], _currentRow, 0, 0);
    }

    /// <summary>
    /// Set NoteOff (stop note) at current position
    /// </summary>
    public static void SetNoteOff()
    {
        // Note -1 marks a NoteOff.
        MusicData.SetSegmentNote(MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition], _currentRow, 0, NoteData.NoteOff);
    }
    
    /// <summary>
    /// Change instrument on existing note at cursor
    /// </summary>
    public static void ChangeNoteInstrument(int newInstrumentIndex)
    {
        int segmentIndex = MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition];
        var note = GetNoteAt(segmentIndex, _currentRow);
        
        // Only change if there's an actual note (not empty or NoteOff)
        if (note.Note != 0 && note.Note != NoteData.NoteOff)
        {
            // Change instrument but keep original note
            MusicData.SetSegmentNote(segmentIndex, _currentRow, newInstrumentIndex, note.Note);
            UIManager.Toast($"Changed to {InstrumentBank.GetInstrument(newInstrumentIndex).Name}", ToastManager.Severity.Notice, null);
        }
        else
        {
            // The "no_note" key is passed while the success toast passes null. A repeat with the
            // key updates the toast already shown instead of stacking another.
            UIManager.Toast("No note to change", ToastManager.Severity.Notice, "no_note");
        }
    }

    /// <summary>
    /// Get note data at position
    /// </summary>
    public static NoteData GetNoteAt(int segmentIndex, int row)
    {
        // Called before the range check, so a referenced but not yet created segment is created on
        // read.
        MusicData.EnsureSegmentExists(segmentIndex);
        
        if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
            return new NoteData(0, 0);
        
        var segment = MusicData.Segments[segmentIndex];
        if (row < 0 || row >= MusicData.RowsPerSegment)
            return new NoteData(0, 0);
        
        return segment.Notes[row];
    }

    /// <summary>
    /// Move cursor by deltas (row can go beyond 15 to switch segments)
    /// </summary>
    public static void MoveCursor(int deltaRow, int deltaChannel)
    {
        int newRow = _currentRow + deltaRow;
        bool wrapScrolling = ConfigManager.GetWrappedScrolling();
        
        // Handle vertical movement (row may go out of 0-15)
        if (newRow < 0)
        {
            // Going above row 0 - move to previous tracker position
            if (wrapScrolling)
            {
                // Wrap to last position
                int totalPositions = MusicData.ArrangementLength * MusicData.RowsPerSegment;
                // The position is flattened to a single tracker row (position * 16 + row) so
                // wrapping can be done with one addition.
                int currentTrackerRow = ArrangementEditor.CurrentPosition * MusicData.RowsPerSegment + _currentRow;
                int newTrackerRow = currentTrackerRow - 1;
                // Going up from tracker row 0 wraps to the last row. For example, with 3 positions
                // the total is 48 and the cursor lands on row 47, which is position 2, row 15.
                if (newTrackerRow < 0)
                    newTrackerRow += totalPositions;
                
                ArrangementEditor.CurrentPosition = newTrackerRow / MusicData.RowsPerSegment;
                _currentRow = newTrackerRow % MusicData.RowsPerSegment;
            }
            else if (ArrangementEditor.CurrentPosition > 0)
            {
                // Without wrapping, the cursor stays at row 0 of the first position.
                ArrangementEditor.CurrentPosition--;
                _currentRow = MusicData.RowsPerSegment - 1; // Bottom of previous segment
            }
        }
        else if (newRow >= MusicData.RowsPerSegment)
        {
            // Going below bottom - move to next tracker position
            if (wrapScrolling)
            {
                // Wrap to first position
                int totalPositions = MusicData.ArrangementLength * MusicData.RowsPerSegment;
                int currentTrackerRow = ArrangementEditor.CurrentPosition * MusicData.RowsPerSegment + _currentRow;
                int newTrackerRow = currentTrackerRow + 1;
                // Stepping past the last row wraps to row 0 of position 0.
                if (newTrackerRow >= totalPositions)
                    newTrackerRow = 0;
                
                ArrangementEditor.CurrentPosition = newTrackerRow / MusicData.RowsPerSegment;
                _currentRow = newTrackerRow % MusicData.RowsPerSegment;
            }
            else if (ArrangementEditor.CurrentPosition < MusicData.ArrangementLength - 1)
            {
                ArrangementEditor.CurrentPosition++;
                _currentRow = 0; // Top of next segment
            }
        }
        else
        {
            _currentRow = newRow;
        }
        
        // Handle horizontal movement (channel)
        int newChannel = _currentChannel + deltaChannel;
        // Channels wrap around, unlike ArrangementEditor.CurrentChannel, which clamps.
        if (newChannel < 0)
            _currentChannel = 3; // Wrap to rightmost channel
        else if (newChannel >= 4)
            _currentChannel = 0; // Wrap to leftmost channel
        else
            _currentChannel = newChannel;
        
        // This is set even when the move was blocked at an edge.
        _cursorMovedByKeyboard = true;
    }

    /// <summary>
    /// Page up - move to previous tracker position
    /// </summary>
    public static void PageUp()
    {
        // Page up can land more than one segment above the cursor only after a wrap. For example,
        // position 0 row 5 with 4 positions gives 5 - 16 + 64 = 53, which is position 3, row 5.
        int totalPositions = MusicData.ArrangementLength * MusicData.RowsPerSegment;
        int currentTrackerRow = ArrangementEditor.CurrentPosition * MusicData.RowsPerSegment + _currentRow;
        int newTrackerRow = currentTrackerRow - MusicData.RowsPerSegment; // Move up 16 rows (1 segment)
        
        if (newTrackerRow < 0)
            newTrackerRow += totalPositions;
        
        ArrangementEditor.CurrentPosition = newTrackerRow / MusicData.RowsPerSegment;
        _currentRow = newTrackerRow % MusicData.RowsPerSegment;
        _cursorMovedByKeyboard = true;
    }

    /// <summary>
    /// Page down - move to next tracker position
    /// </summary>
    public static void PageDown()
    {
        int totalPositions = MusicData.ArrangementLength * MusicData.RowsPerSegment;
        int currentTrackerRow = ArrangementEditor.CurrentPosition * MusicData.RowsPerSegment + _currentRow;
        int newTrackerRow = currentTrackerRow + MusicData.RowsPerSegment; // Move down 16 rows (1 segment)
        
        // Page down wraps to row 0, not to the same row of the first segment, unlike PageUp, which
        // keeps the row.
        if (newTrackerRow >= totalPositions)
            newTrackerRow = 0; // Wrap to top
        
        ArrangementEditor.CurrentPosition = newTrackerRow / MusicData.RowsPerSegment;
        _currentRow = newTrackerRow % MusicData.RowsPerSegment;
        _cursorMovedByKeyboard = true;
    }

    /// <summary>
    /// Go to start (Row 0)
    /// </summary>
    public static void GoToStart()
    {
        ArrangementEditor.CurrentPosition = 0;
        _currentRow = 0;
        _cursorMovedByKeyboard = true;
    }

    /// <summary>
    /// Go to end of arrangement
    /// </summary>
    public static void GoToEnd()
    {
        ArrangementEditor.CurrentPosition = MusicData.ArrangementLength - 1;
        _currentRow = MusicData.RowsPerSegment - 1;
        _cursorMovedByKeyboard = true;
    }

    /// <summary>
    /// Jump to arrangement position and set cursor at row 0 of the first channel
    /// </summary>
    public static void JumpToArrangement(int position)
    {
        // The position is clamped by the ArrangementEditor setter.
        ArrangementEditor.CurrentPosition = position;
        _currentRow = 0;
        _currentChannel = 0;
        _cursorMovedByKeyboard = true;
    }
    
    /// <summary>
    /// Jump to a specific tracker position with channel
    /// </summary>
    public static void JumpToTrackerPosition(int trackerRow, int channel)
    {
        // Convert tracker row to arrangement position + row (0-15)
        int arrangementPos = trackerRow / MusicData.RowsPerSegment;
        // A negative trackerRow gives a negative row here, and nothing clamps it.
        int rowInSegment = trackerRow % MusicData.RowsPerSegment;
        
        // Clamp to valid arrangement positions
        if (arrangementPos >= MusicData.ArrangementLength)
            arrangementPos = MusicData.ArrangementLength - 1;
        
        ArrangementEditor.CurrentPosition = arrangementPos;
        _currentRow = rowInSegment;
        _currentChannel = Math.Clamp(channel, 0, 3);
        _cursorMovedByKeyboard = true;
    }

    /// <summary>
    /// Copy current segment at current position (segment currently being edited)
    /// </summary>
    public static void CopySegment()
    {
        // Get segment index from arrangement for current channel
        int segmentIndex = MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition];
        // The segment is created first so that a newly referenced index can still be copied, as 16
        // blank notes.
        MusicData.EnsureSegmentExists(segmentIndex);
        
        if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
            return;

        // Copy the 16 notes from current segment
        var segment = MusicData.Segments[segmentIndex];
        // The clipboard is a new array, so later edits to the segment do not change it, assuming
        // NoteData is a struct.
        _clipboard = new NoteData[MusicData.RowsPerSegment];

        for (int i = 0; i < MusicData.RowsPerSegment; i++)
        {
            _clipboard[i] = segment.Notes[i];
        }

        UIManager.Toast($"Copied segment {segmentIndex}", ToastManager.Severity.Notice, null);
    }

    /// <summary>
    /// Clear current segment at current position
    /// </summary>
    public static void ClearSegment()
    {
        // The snapshot is taken before the range check, so an early return still leaves an undo
        // step.
        UndoManager.SaveSnapshot();

        int segmentIndex = MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition];
        MusicData.EnsureSegmentExists(segmentIndex);
        
        if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
            return;

        // Clear the 16 notes of current segment
        var segment = MusicData.Segments[segmentIndex];
        for (int i = 0; i < MusicData.RowsPerSegment; i++)
        {
            segment.Notes[i] = new NoteData();
        }

        UIManager.Toast($"Cleared segment {segmentIndex}", ToastManager.Severity.Notice, null);
    }

    /// <summary>
    /// Paste segment to current position (overwrites current segment)
    /// </summary>
    public static void PasteSegment()
    {
        if (_clipboard == null)
        {
            UIManager.Toast("Nothing to paste", ToastManager.Severity.Notice, null);
            return;
        }

        // As in ClearSegment, the snapshot comes before the range check.
        UndoManager.SaveSnapshot();

        // Write the 16 notes to current segment
        int segmentIndex = MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition];
        MusicData.EnsureSegmentExists(segmentIndex);
        
        if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
            return;

        var segment = MusicData.Segments[segmentIndex];
        for (int i = 0; i < MusicData.RowsPerSegment; i++)
        {
            segment.Notes[i] = _clipboard[i];
        }

        UIManager.Toast($"Pasted to segment {segmentIndex}", ToastManager.Severity.Notice, null);
    }

    /// <summary>
    /// Paste segment to new empty segment ID and assign to current arrangement position
    /// </summary>
    public static void PasteSegmentToNew()
    {
        if (_clipboard == null)
        {
            UIManager.Toast("Nothing to paste", ToastManager.Severity.Notice, null);
            return;
        }

        // Find first unused segment ID
        int newId = FindFirstUnusedSegmentId();
        // A negative result means every ID up to the soft cap is referenced, so nothing is created
        // and no snapshot is saved.
        if (newId < 0)
        {
            UIManager.Toast("All segments up to soft cap are in use", ToastManager.Severity.Warning, "segments_full");
            return;
        }

        UndoManager.SaveSnapshot();

        // Create new segment at that ID
        MusicData.EnsureSegmentExists(newId);
        var segment = MusicData.Segments[newId];
        for (int i = 0; i < MusicData.RowsPerSegment; i++)
        {
            segment.Notes[i] = _clipboard[i];
        }

        // Assign to current arrangement position
        MusicData.SetArrangementSegmentIndex(_currentChannel, ArrangementEditor.CurrentPosition, newId);

        UIManager.Toast($"Pasted to new segment {newId}", ToastManager.Severity.Notice, null);
    }

    /// <summary>
    /// Find first unused segment ID by scanning all arrangement positions across all channels
    /// </summary>
    private static int FindFirstUnusedSegmentId()
    {
        // Gather all segment IDs used in the arrangement (all channels)
        var usedIds = new HashSet<int>();
        
        for (int ch = 0; ch < 4; ch++)
        {
            for (int i = 0; i < MusicData.ArrangementLength; i++)
            {
                int segmentId = MusicData.ChannelArrangements[ch].SegmentIndices[i];
                // Negative entries are skipped, so they never count as used IDs.
                if (segmentId >= 0)
                    usedIds.Add(segmentId);
            }
        }

        // Search for first unused ID up to soft cap
        int maxId = MusicData.GetSoftMaxSegmentIndex();
        // The search includes maxId itself.
        for (int id = 0; id <= maxId; id++)
        {
            if (!usedIds.Contains(id))
                return id;
        }

        // All segments used? Return -1
        return -1;
    }

    /// <summary>
    /// Transpose all notes in current segment up by a semitone
    /// </summary>
    public static void TransposeSemitoneUp()
    {
        TransposeSegment(1);
    }

    /// <summary>
    /// Transpose all notes in current segment down by a semitone
    /// </summary>
    public static void TransposeSemitoneDown()
    {
        TransposeSegment(-1);
    }

    /// <summary>
    /// Transpose all notes in current segment up by an octave
    /// </summary>
    public static void TransposeSegmentUp()
    {
        TransposeSegment(12);
    }

    /// <summary>
    /// Transpose all notes in current segment down by an octave
    /// </summary>
    public static void TransposeSegmentDown()
    {
        TransposeSegment(-12);
    }

    private static void TransposeSegment(int semitones)
    {
        // Get the current segment
        int segmentIndex = MusicData.ChannelArrangements[_currentChannel].SegmentIndices[ArrangementEditor.CurrentPosition];
        MusicData.EnsureSegmentExists(segmentIndex);
        
        if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
            return;

        var segment = MusicData.Segments[segmentIndex];

        // Check if any notes exist in this segment
        bool hasNotes = false;
        for (int i = 0; i < MusicData.RowsPerSegment; i++)
        {
            if (segment.Notes[i].Note > 0)
            {
                hasNotes = true;
                break;
            }
        }

        if (!hasNotes)
        {
            UIManager.Toast("No notes to transpose", ToastManager.Severity.Notice, null);
            return;
        }

        UndoManager.SaveSnapshot();

        // Transpose all notes in the segment
        for (int i = 0; i < MusicData.RowsPerSegment; i++)
        {
            int note = segment.Notes[i].Note;
            // Values 0 and -1 are markers for empty and NoteOff, so shifting them would turn them
            // into pitches.
            if (note > 0) // Only transpose actual notes (not empty/rest or note off)
            {
                int newNote = note + semitones;
                // Clamp to the period table's notes (1 to 48)
                segment.Notes[i].Note = Math.Clamp(newNote, 1, MusicData.AmigaPeriods.Length - 1);
            }
        }

        // Semitones is never 0 from the public callers, so "down" covers only negative shifts.
        string direction = semitones > 0 ? "up" : "down";
        UIManager.Toast($"Transposed segment {direction}", ToastManager.Severity.Notice, null);
    }
}
