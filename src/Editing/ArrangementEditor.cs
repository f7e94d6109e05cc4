using System;
using TrickyTracker.Core;

namespace TrickyTracker.Editing;

/// <summary>
/// Handles editing logic for the Arrangement tab.
/// Similar to SegmentEditor but for the Arrangement grid.
/// </summary>
public static class ArrangementEditor
{
    /// <summary>
    /// Operation type for inserting/deleting rows in arrangement
    /// </summary>
    public enum RowOperation
    {
        Insert,   // Insert blank row (existing rows shift down)
        MoveUp,   // Swap current row with upper row
        MoveDown, // Swap current row with lower row
        Delete    // Delete current row (rows shift up)
    }

    /// <summary>
    /// Cursor state is static, so every caller shares one arrangement cursor; the segment editor
    /// reads CurrentPosition from here as its own position.
    /// </summary>
    private static int _currentChannel = 0;
    private static int _currentPosition = 0;  // Arrangement row (0 to ArrangementLength-1)

    // Selection clipboard for cut/copy/paste operations
    private static int[]? _rowClipboard = null;  // Stores segment indices for copied channels
    
    // Row selection (for block operations)
    private static int? _selectionAnchor = null;  // null = no selection, otherwise start position
    
    /// <summary>
    /// Event fired when rows are inserted, deleted, or moved in the arrangement.
    /// Parameters: position (where change occurred), second position argument, operation type
    /// </summary>
    public static event Action<int, int, RowOperation>? RowChanged;
    
    /// <summary>
    /// True if there's an active row selection
    /// </summary>
    public static bool HasSelection => _selectionAnchor != null;
    
    /// <summary>
    /// Get selection start position (min of anchor and cursor)
    /// </summary>
    public static int SelectionStart => HasSelection ? Math.Min(_selectionAnchor!.Value, _currentPosition) : _currentPosition;
    
    /// <summary>
    /// Get selection end position (max of anchor and cursor)
    /// </summary>
    public static int SelectionEnd => HasSelection ? Math.Max(_selectionAnchor!.Value, _currentPosition) : _currentPosition;
    
    /// <summary>
    /// Get selection length (number of rows)
    /// </summary>
    public static int SelectionLength => HasSelection ? (SelectionEnd - SelectionStart + 1) : 0;
    
    /// <summary>
    /// Current cursor channel (0-3)
    /// </summary>
    public static int CurrentChannel
    {
        get => _currentChannel;
        // Clamped to the four channels, so a delta that overshoots stops at the edge instead of
        // wrapping. The segment editor wraps instead.
        set => _currentChannel = Math.Clamp(value, 0, 3);
    }

    /// <summary>
    /// Current cursor position in arrangement (row number)
    /// </summary>
    public static int CurrentPosition
    {
        get => _currentPosition;
        // The clamp uses the arrangement length at the moment of assignment. MusicData assigns
        // the position again whenever the length changes, so a shrink clamps it too.
        set => _currentPosition = Math.Clamp(value, 0, MusicData.ArrangementLength - 1);
    }

    /// <summary>
    /// Set the segment index at a position for a channel
    /// </summary>
    public static void SetSegmentIndex(int channel, int position, int segmentIndex)
    {
        // There is no bounds check here, unlike GetSegmentIndex. Range handling is left to
        // MusicData.SetArrangementSegmentIndex.
        MusicData.SetArrangementSegmentIndex(channel, position, segmentIndex);
    }

    /// <summary>
    /// Get the segment index at a position for a channel
    /// </summary>
    public static int GetSegmentIndex(int channel, int position)
    {
        // An out-of-range channel or row reads as segment 0 instead of throwing, so callers can
        // probe freely.
        if (channel < 0 || channel >= 4) return 0;
        if (position < 0 || position >= MusicData.ArrangementLength) return 0;
        
        return MusicData.ChannelArrangements[channel].SegmentIndices[position];
    }

    /// <summary>
    /// Adjust segment index at the cursor by delta
    /// </summary>
    public static void AdjustSegmentIndex(int delta)
    {
        int currentIndex = GetSegmentIndex(_currentChannel, _currentPosition);
        // The next index comes from MusicData instead of plain addition, so the stepping and
        // wrapping rules for segment numbers live in one place.
        int newIndex = MusicData.GetAdjacentSegmentIndex(currentIndex, delta);
        
        SetSegmentIndex(_currentChannel, _currentPosition, newIndex);
    }

    /// <summary>
    /// Move cursor by deltas
    /// </summary>
    public static void MoveCursor(int deltaPosition, int deltaChannel, bool extendSelection = false)
    {
        // Extending keeps an existing anchor, so a shift-move grows or shrinks the current block
        // and does not restart it.
        if (extendSelection)
        {
            // Start new selection if none exists
            if (_selectionAnchor == null)
            {
                // The anchor is taken before the cursor moves, so the row the selection started on
                // stays inside the block.
                _selectionAnchor = _currentPosition;
            }
        }
        else
        {
            // Clear selection on regular movement
            _selectionAnchor = null;
        }
        
        // Position and channel go through the clamping setters, so large deltas stop at the grid
        // edges.
        CurrentPosition += deltaPosition;
        CurrentChannel += deltaChannel;
    }
    
    /// <summary>
    /// Clear current row selection
    /// </summary>
    public static void ClearSelection()
    {
        _selectionAnchor = null;
    }
    
    /// <summary>
    /// Clear segment indices in selected rows to 0
    /// </summary>
    public static void ClearSelectedRows()
    {
        // With no selection, start and end both equal the cursor, so only the current row is
        // cleared.
        int start = SelectionStart;
        int end = SelectionEnd;
        
        // The snapshot is taken before any write, so undo returns to the state before the clear.
        UndoManager.SaveSnapshot();
        
        for (int row = start; row <= end; row++)
        {
            // Clear all channels at this row
            for (int ch = 0; ch < 4; ch++)
            {
                // Rows are cleared across all four channels regardless of the cursor channel,
                // because selection is by whole rows.
                MusicData.ChannelArrangements[ch].SegmentIndices[row] = 0;
            }
        }
        
        ClearSelection();
    }

    /// <summary>
    /// Copy single row (current position)
    /// </summary>
    public static void CopyRow(int position)
    {
        // The copy itself is not bounds-checked, so the guard keeps an invalid position from
        // replacing the clipboard.
        if (position < 0 || position >= MusicData.ArrangementLength)
            return;

        // Copy all 4 channels at this position
        _rowClipboard = new int[4];
        for (int ch = 0; ch < 4; ch++)
        {
            _rowClipboard[ch] = MusicData.ChannelArrangements[ch].SegmentIndices[position];
        }
    }
    
    /// <summary>
    /// Copy selected block of rows
    /// </summary>
    public static void CopyBlock()
    {
        int start = SelectionStart;
        // With no selection, start equals end and the length is 1, so the current row alone is
        // copied.
        int length = SelectionEnd - start + 1;
        
        // Copy all channels for all rows in the selection
        _rowClipboard = new int[length * 4];
        
        for (int row = 0; row < length; row++)
        {
            int srcRow = start + row;
            for (int ch = 0; ch < 4; ch++)
            {
                // The layout is row-major with four entries per row. For example, row 2 channel 1
                // is stored at index 9.
                _rowClipboard[row * 4 + ch] = MusicData.ChannelArrangements[ch].SegmentIndices[srcRow];
            }
        }
    }

    /// <summary>
    /// Paste single row (current position)
    /// </summary>
    public static void PasteRow(int position)
    {
        // No snapshot is saved and nothing changes when the clipboard is empty or the position is
        // outside the arrangement.
        if (_rowClipboard == null || position < 0 || position >= MusicData.ArrangementLength)
            return;

        UndoManager.SaveSnapshot();

        // Paste all 4 channels at this position
        for (int ch = 0; ch < 4; ch++)
        {
            // Only the first four entries are used, so after a block copy this pastes just the
            // first row of the block.
            MusicData.ChannelArrangements[ch].SegmentIndices[position] = _rowClipboard[ch];
        }
    }
    
    /// <summary>
    /// Paste block of rows (multi-row paste)
    /// </summary>
    public static void PasteBlock()
    {
        if (_rowClipboard == null)
            return;
        
        // Determine block size from clipboard
        int blockLength = _rowClipboard.Length / 4;
        // The paste starts at the cursor, not at the selection start, so pasting over a selection
        // whose cursor sits at its bottom writes below the block.
        int startPos = _currentPosition;
        
        // Check if paste would go beyond arrangement bounds
        if (startPos + blockLength > MusicData.ArrangementLength)
        {
            // Can't paste - not enough room
            return;
        }
        
        // The snapshot is taken only after the room check, so a rejected paste leaves no empty
        // undo step behind.
        UndoManager.SaveSnapshot();
        
        // Paste all channels for all rows
        for (int row = 0; row < blockLength; row++)
        {
            int destRow = startPos + row;
            for (int ch = 0; ch < 4; ch++)
            {
                int clipboardIdx = row * 4 + ch;
                MusicData.ChannelArrangements[ch].SegmentIndices[destRow] = _rowClipboard[clipboardIdx];
            }
        }
        
        ClearSelection(); // Clear selection after paste
    }

    /// <summary>
    /// Insert blank row at position (all channels)
    /// Existing rows shift down to make room
    /// </summary>
    public static void InsertRow(int position)
    {
        // The position may equal the length, which inserts a new last row.
        if (position < 0 || position > MusicData.ArrangementLength)
            return;

        // Check if we have room to grow
        if (MusicData.ArrangementLength >= MusicData.MaxArrangementLength)
            return; // Max size reached

        UndoManager.SaveSnapshot();

        // Remember old length before growing
        int oldLength = MusicData.ArrangementLength;
        int newLength = oldLength + 1;

        // Save current data
        int[][] oldData = new int[4][];
        for (int ch = 0; ch < 4; ch++)
        {
            oldData[ch] = new int[oldLength];
            Array.Copy(MusicData.ChannelArrangements[ch].SegmentIndices, oldData[ch], oldLength);
        }

        // Grow arrangement
        MusicData.SetArrangementLength(newLength, false);

        // Insert blank row at position by shifting existing rows down
        for (int ch = 0; ch < 4; ch++)
        {
            // The array is read again after the resize so the writes land in the current buffer.
            int[] segments = MusicData.ChannelArrangements[ch].SegmentIndices;
            
            // Copy rows before insert position
            for (int i = 0; i < position; i++)
            {
                segments[i] = oldData[ch][i];
            }
            
            // Blank row at insert position
            segments[position] = 0;
            
            // Shift rows down from insert position
            for (int i = position; i < oldLength; i++)
            {
                // This loop runs from index position upward, with i + 1 up to oldLength, which is
                // at most newLength - 1, so it stays in bounds.
                segments[i + 1] = oldData[ch][i];
            }
        }
        
        // Notify listeners (cursor adjustment, etc.)
        RowChanged?.Invoke(position, position, RowOperation.Insert);
    }

    /// <summary>
    /// Delete row at position (all channels)
    /// Rows after position shift up
    /// </summary>
    public static void DeleteRow(int position)
    {
        // The guards return before the snapshot, so invalid calls add no undo step.
        if (position < 0 || position >= MusicData.ArrangementLength)
            return;

        // Must have at least 1 row
        if (MusicData.ArrangementLength <= 1)
            return;

        UndoManager.SaveSnapshot();

        // Save current data
        int oldLength = MusicData.ArrangementLength;
        int newLength = oldLength - 1;

        // The shifted copy is built before the resize, because the source arrays may be replaced
        // once the length changes.
        int[][] oldData = new int[4][];
        for (int ch = 0; ch < 4; ch++)
        {
            oldData[ch] = new int[newLength];
            int[] segments = MusicData.ChannelArrangements[ch].SegmentIndices;
            
            // Copy rows before delete position
            for (int i = 0; i < position; i++)
            {
                oldData[ch][i] = segments[i];
            }
            
            // Shift rows up (skip deleted row)
            for (int i = position + 1; i < oldLength; i++)
            {
                oldData[ch][i - 1] = segments[i];
            }
        }

        // Shrink arrangement
        MusicData.SetArrangementLength(newLength, false);

        // Copy data back
        for (int ch = 0; ch < 4; ch++)
        {
            Array.Copy(oldData[ch], MusicData.ChannelArrangements[ch].SegmentIndices, newLength);
        }
        
        // Notify GUI of structural change - don't fire if deleting the last row
        if (newLength - 1 >= position)
        {
            // The second argument is the new last row index. Listeners get the shifted range from
            // position to newLength - 1.
            RowChanged?.Invoke(position, newLength - 1, RowOperation.Delete);
        }
    }

    /// <summary>
    /// Move current row up (swap with previous row, all channels)
    /// </summary>
    public static void MoveRowUp(int position)
    {
        // Row 0 has no row above it. An out-of-range position is also ignored.
        if (position <= 0 || position >= MusicData.ArrangementLength)
            return;  // Can't move first row up

        UndoManager.SaveSnapshot();

        // Swap with previous row for all channels
        for (int ch = 0; ch < 4; ch++)
        {
            int[] segments = MusicData.ChannelArrangements[ch].SegmentIndices;
            (segments[position - 1], segments[position]) = (segments[position], segments[position - 1]);
        }
        
        // Notify GUI of structural change
        RowChanged?.Invoke(position - 1, position - 1, RowOperation.MoveUp);
    }

    /// <summary>
    /// Move current row down (swap with next row, all channels)
    /// </summary>
    public static void MoveRowDown(int position)
    {
        // The last row has no row below it. The upper bound is ArrangementLength - 1, which also
        // rejects a one-row arrangement.
        if (position < 0 || position >= MusicData.ArrangementLength - 1)
            return;  // Can't move last row down

        UndoManager.SaveSnapshot();

        // Swap with next row for all channels
        for (int ch = 0; ch < 4; ch++)
        {
            int[] segments = MusicData.ChannelArrangements[ch].SegmentIndices;
            (segments[position], segments[position + 1]) = (segments[position + 1], segments[position]);
        }
        
        // Notify GUI of structural change
        RowChanged?.Invoke(position + 1, position + 1, RowOperation.MoveDown);
    }

    /// <summary>
    /// Check if clipboard has content
    /// </summary>
    public static bool HasClipboard()
    {
        return _rowClipboard != null;
    }
}
