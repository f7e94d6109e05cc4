using Raylib_cs;

namespace TrickyTracker.Input;

/// <summary>
/// The computer-keyboard piano: two rows of keys in the usual tracker layout, from C of the
/// current octave up to D of the octave above.
/// </summary>
public static class NoteInput
{
    private static int _currentOctave = 3;

    /// <summary>
    /// Each key with its semitone above C of the current octave, C = 1.
    /// </summary>
    private static readonly (KeyboardKey Key, int Semitone)[] _pianoKeys =
    [
        (KeyboardKey.Z, 1), (KeyboardKey.S, 2), (KeyboardKey.X, 3), (KeyboardKey.D, 4), (KeyboardKey.C, 5),
        (KeyboardKey.V, 6), (KeyboardKey.G, 7), (KeyboardKey.B, 8), (KeyboardKey.H, 9), (KeyboardKey.N, 10),
        (KeyboardKey.J, 11), (KeyboardKey.M, 12), (KeyboardKey.Comma, 13), (KeyboardKey.L, 14), (KeyboardKey.Period, 15)
    ];

    /// <summary>
    /// The input octave, kept within the 2..5 that the onscreen keyboard and the settings offer.
    /// </summary>
    public static int CurrentOctave
    {
        get => _currentOctave;
        set => _currentOctave = Math.Clamp(value, 2, 5);
    }

    /// <summary>
    /// The note of the piano key pressed this frame, 0 when none. Uses OnscreenKeyboard.PlayKey's
    /// formula, so both pianos give the same notes. Keys held with Ctrl are shortcuts (Ctrl+Z,
    /// Ctrl+S ...), not notes.
    /// </summary>
    public static int GetPressedNote()
    {
        if (Raylib.IsKeyDown(KeyboardKey.LeftControl) || Raylib.IsKeyDown(KeyboardKey.RightControl)) return 0;

        foreach (var (key, semitone) in _pianoKeys)
        {
            if (Raylib.IsKeyPressed(key))
                return Math.Clamp(semitone + (CurrentOctave - 2) * 12, 1, 48);
        }
        return 0;
    }
}
