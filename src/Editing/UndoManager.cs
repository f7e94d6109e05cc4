using System.Collections.Generic;
using TrickyTracker.Core;
using TrickyTracker.UI;

namespace TrickyTracker.Editing;

/// <summary>
/// Manages undo/redo operations for editing history
/// </summary>
public static class UndoManager
{
    /// <summary>
    /// Only the newest 50 edits are kept, and older snapshots are dropped.
    /// </summary>
    private const int MaxUndoLevels = 50;
    
    // Stack of ProjectData states before each edit
    private static readonly Stack<ProjectData> _undoStack = new();
    private static readonly Stack<ProjectData> _redoStack = new();

    /// <summary>
    /// Save current state to undo stack
    /// Call this BEFORE making any edits to capture the "before" state
    /// </summary>
    public static void SaveSnapshot()
    {
        // Capture current state
        var snapshot = MusicData.ExportToJson();
        
        // Push to undo stack
        _undoStack.Push(snapshot);
        
        // Limit stack size (remove oldest if over limit)
        if (_undoStack.Count > MaxUndoLevels)
        {
            // Convert to array (newest first), drop oldest, rebuild stack in original order
            var array = _undoStack.ToArray();
            _undoStack.Clear();
            for (int i = MaxUndoLevels - 1; i >= 0; i--)
            {
                _undoStack.Push(array[i]);
            }
        }
        
        // Clear redo stack (new edit invalidates redo history)
        _redoStack.Clear();
        
        // Mark stats as dirty
        UIManager.MarkStatsDirty();
    }

    /// <summary>
    /// Undo last edit
    /// </summary>
    public static void Undo()
    {
        if (_undoStack.Count == 0)
            return;
        
        // Save current state to redo stack
        var current = MusicData.ExportToJson();
        _redoStack.Push(current);
        
        // Restore from undo stack
        var previous = _undoStack.Pop();
        MusicData.LoadFromJson(previous);
        // Loading restores waveforms, so derived audio caches must be rebuilt or playback would
        // use stale instruments.
        AudioEngine.RebuildAllInstrumentCaches();
        
        // Mark stats as dirty
        UIManager.MarkStatsDirty();
        UIManager.ShowOptimizationHints();
    }

    /// <summary>
    /// Redo previously undone edit
    /// </summary>
    public static void Redo()
    {
        if (_redoStack.Count == 0)
            return;
        
        // Save current state to undo stack
        var current = MusicData.ExportToJson();
        // The redo push here bypasses the 50-level trim in SaveSnapshot.
        _undoStack.Push(current);
        
        // Restore from redo stack
        var next = _redoStack.Pop();
        MusicData.LoadFromJson(next);
        AudioEngine.RebuildAllInstrumentCaches();
        
        // Mark stats as dirty
        UIManager.MarkStatsDirty();
        UIManager.ShowOptimizationHints();
    }

    /// <summary>
    /// Clear undo/redo history (called when loading new project)
    /// </summary>
    public static void Clear()
    {
        // Both stacks are emptied, so no snapshot from a previous project can be restored into a
        // new one.
        _undoStack.Clear();
        _redoStack.Clear();
    }

    /// <summary>
    /// Check if undo is available
    /// </summary>
    public static bool CanUndo => _undoStack.Count > 0;

    /// <summary>
    /// Check if redo is available
    /// </summary>
    public static bool CanRedo => _redoStack.Count > 0;
}
