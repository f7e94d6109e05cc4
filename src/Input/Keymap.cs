/*
 * Resolves the on-screen label for a named keyboard action. A non-empty config entry named "Key_"
 * plus the action name wins, then the built-in table below, then the action name itself.
 * SetDisplay writes to that same config entry, so later lookups return the override.
 */
using System.Collections.Generic;
using TrickyTracker.Core;

namespace TrickyTracker.Input;

/// <summary>
/// Centralized keyboard mappings for TrickyTracker.
/// Display strings are read from ConfigManager, falling back to built-in defaults.
/// </summary>
public static class Keymap
{
    /// <summary>
    /// Keys use the dictionary's default case-sensitive comparison, so "save" will not find "Save".
    /// GetDisplay only returns these values as text.
    /// </summary>
    private static readonly Dictionary<string, string> _defaults = new()
    {
        { "Help", "F4" },
        { "Play", "F5 / Right Shift" },
        { "Rewind", "F6" },
        { "PlayFrom", "Ctrl+F5" },
        { "Resume", "Ctrl+Shift" },
        { "Record", "F7 / Space" },
        { "Tab", "Tab" },
        { "New", "Ctrl+N" },
        { "Open", "Ctrl+O" },
        { "Save", "Ctrl+S" },
        { "Export", "Ctrl+E" },
        { "Undo", "Ctrl+Z" },
        { "Redo", "Ctrl+Y" },
        { "SelectInstrumentRange", "1-8" },
        { "MuteChannels", "Shift+1-4" },
        { "OctavePrevNext", "F1/F2" },
        { "Degrade", "Ctrl+0..5" },
        { "TrackerMove", "Arrow Keys" },
        { "PageJump", "Page Up/Down" },
        { "PianoWhite", "Z-M, Comma, Period" },
        { "PianoBlack", "S, D, G, H, J, L" },
        { "NoteOff", "T" },
        { "ClearNote", "Delete/Backspace" },
        { "PreviewRow", "Enter" },
        { "ArrangementNavigate", "Arrow Keys" },
        { "ArrangementSetId", "0-9, A-F" },
        { "ArrangementClear", "Delete" },
        { "ArrangementCopy", "C" },
        { "ArrangementPaste", "P" },
        { "WaveformClick", "Click waveform" },
        { "Rename", "R" },
        { "DragKnobs", "Drag knobs" }
    };

    public static string GetDisplay(string name)
    {
        // Passing "" as the fallback treats a missing entry and a blank one alike. For example,
        // Key_Save set to "" still yields "Ctrl+S".
        string val = ConfigManager.GetString($"Key_{name}", "");
        if (!string.IsNullOrEmpty(val))
            return val;

        if (_defaults.TryGetValue(name, out string? def))
            return def;

        // An unknown name such as "Foo" comes back unchanged as "Foo".
        return name; // Fallback
    }

    public static void SetDisplay(string name, string display)
    {
        // Storing an empty display string makes later GetDisplay calls fall back to the default
        // label again.
        ConfigManager.SetString($"Key_{name}", display);
    }
}
