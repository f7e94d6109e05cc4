using System.Collections.Generic;
namespace TrickyTracker.Export;

/// <summary>
/// Scores an export payload by summing the frequency weight of each unique byte value.
/// A value's weight is capped at <see cref="CapPerValue"/> — once a value appears that
/// many times, additional appearances add nothing more.
/// </summary>
public static class CompressionMetrics
{
    private const int CapPerValue = 12;

    public static int ComputeCompressionScore()
    {
        // Any failure while building or scoring shows as a score of zero rather than an error.
        try { return CalculateScore(); }
        catch { return 0; }
    }

    private static int CalculateScore()
    {
        var data = ExportDataBuilder.Build();
        var total = 0;

        // Note table
        var noteBytes = new List<byte>();
        // Unlike the binary export, periods here are not halved, so the score reflects slightly
        // different bytes.
        foreach (var note in data.NoteEntries) AddWord(noteBytes, (ushort)note.Period);
        total += ScoreBytes(noteBytes);

        // Song words — segments
        var segSongBytes = new List<byte>();
        foreach (var seg in data.Segments)
            foreach (var w in seg.Words) AddWord(segSongBytes, w);
        total += ScoreBytes(segSongBytes);

        // Song words — arrangements + length, shift, table-len
        var arrBytes = new List<byte>();
        foreach (var channel in data.ChannelArrangements)
            foreach (var entry in channel) arrBytes.Add((byte)Math.Clamp(entry, 0, 255));
        AddWord(arrBytes, (ushort)data.ArrangementLength);
        AddWord(arrBytes, (ushort)data.ArrangementLengthShift);
        AddWord(arrBytes, 3); // fixed constant
        foreach (var entry in data.InstrumentEntries)
        {
            var inst = entry.Instrument;
            // Unlike the export, this dereferences each instrument without a null check, so a null
            // entry throws and the caller reports zero.
            AddWord(arrBytes, (ushort)inst.WaveformType);
            AddWord(arrBytes, (ushort)Math.Clamp(inst.Volume, 0, 255));
            AddWord(arrBytes, (ushort)ClampToInt16(inst.VolumeSlide));
            AddWord(arrBytes, (ushort)ClampToInt16(inst.PitchSlide));
        }
        total += ScoreBytes(arrBytes);

        return total;
    }

    private static int ScoreBytes(List<byte> bytes)
    {
        // The score is the count of bytes with each distinct value counting at most 12 times; for
        // example 20 zeros and 3 ones score 12 plus 3, so 15.
        if (bytes.Count == 0) return 0;
        var freq = new Dictionary<byte, int>();
        foreach (var b in bytes) { freq.TryGetValue(b, out var c); freq[b] = c + 1; }
        var score = 0;
        foreach (var c in freq.Values) score += Math.Min(c, CapPerValue);
        return score;
    }

    private static void AddWord(List<byte> bytes, ushort value)
    {
        bytes.Add((byte)(value >> 8));
        bytes.Add((byte)(value & 0xFF));
    }

    private static short ClampToInt16(int value) => (short)Math.Clamp(value, short.MinValue, short.MaxValue);
}
