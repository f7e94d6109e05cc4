namespace TrickyTracker.Core;

public struct NoteData
{
    public const int NoteOff = -1;

    public int Instrument { get; set; }

    public int Note { get; set; }

    public NoteData(int instrument, int note)
    {
        Instrument = instrument;
        Note = note;
    }

    public bool IsEmpty => Note == 0;
    
    public bool IsNoteOff => Note == NoteOff;

    public ushort Pack()
    {
        // Instrument takes the high byte and the note the low byte; instrument 3, note 60 packs to
        // 0x033C.
        return (ushort)((Instrument << 8) | (Note & 0xFF));
    }

    public static NoteData Unpack(ushort packed)
    {
        int instrument = packed >> 8;
        // The low byte is read back signed, so NoteOff (packed as 0xFF) unpacks as -1 again.
        int note = (sbyte)(packed & 0xFF);
        return new NoteData(instrument, note);
    }
}
