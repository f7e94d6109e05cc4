/*
 * Serializes the data from ExportDataBuilder into one big-endian byte array. ExportToBinary first
 * writes a header of zero placeholders, then writes the note table, segment words, channel
 * arrangements, instrument records and generation data back to back, noting where each section
 * starts. Once all sections are written, it seeks back and fills the header with those offsets and
 * counts. Every value goes through the byte-at-a-time helpers at the end of the class.
 */
using System;
using System.IO;
using System.Linq;
using TrickyTracker.Core;
namespace TrickyTracker.Export;

public static class BinaryExporter
{
    // -------------------------------------------------------------------------
    // Binary exporter
    // -------------------------------------------------------------------------

    public static byte[] ExportToBinary()
    {
        var exportData = ExportDataBuilder.Build();
        using var memoryStream = new MemoryStream();
        var writer = new BinaryWriter(memoryStream);

        // The stream is new, so this is 0. The header is 5 four-byte offsets plus 3 two-byte
        // counts, 26 bytes in all, so the note table starts at offset 26.
        var songPointers = memoryStream.Position;
        WriteInt32BE(writer, 0); // Note table pointer
        WriteInt32BE(writer, 0); // Sequence table pointer
        WriteInt32BE(writer, 0); // Arrangements pointer
        WriteInt32BE(writer, 0); // Instruments pointer
        WriteInt32BE(writer, 0); // Generation data pointer
        WriteUInt16BE(writer, 0); // Number of instruments
        WriteUInt16BE(writer, 0); // Sequence channel table length (words)
        WriteUInt16BE(writer, 0); // Arrangement column words

        var noteTablePointer = (int)memoryStream.Position;
        WriteNoteTableBinary(writer, exportData);

        var sequencesPointer = (int)memoryStream.Position;
        WriteSegmentsBinary(writer, exportData);

        var arrangementsPointer = (int)memoryStream.Position;
        WriteArrangementsBinary(writer, exportData);

        var instrumentsPointer = (int)memoryStream.Position;
        WriteInstrumentsBinary(writer, exportData);

        var generationPointer = (int)memoryStream.Position;
        WriteGenerationDataBinary(writer, exportData);

        // Each arrangement entry counts as two. With four channels of 16 entries this gives 128,
        // and the header then stores 128/8 = 16 and 128/4 = 32. Integer division drops any
        // remainder.
        var totalArrangementWords = exportData.ChannelArrangements.Sum(ch => ch.Length * 2);

        // The header is filled in only here, because each offset is known only after its section
        // has been written.
        memoryStream.Seek(songPointers, SeekOrigin.Begin);
        WriteInt32BE(writer, noteTablePointer);
        WriteInt32BE(writer, sequencesPointer);
        WriteInt32BE(writer, arrangementsPointer);
        WriteInt32BE(writer, instrumentsPointer);
        WriteInt32BE(writer, generationPointer);
        // The count is stored minus one. With no instrument entries, -1 cast to ushort becomes
        // 0xFFFF.
        WriteUInt16BE(writer, (ushort)(exportData.InstrumentEntries.Count - 1));
        WriteUInt16BE(writer, (ushort)(totalArrangementWords / 8));
        WriteUInt16BE(writer, (ushort)(totalArrangementWords / 4));

        return memoryStream.ToArray();
    }

    // -------------------------------------------------------------------------
    // Binary writers
    // -------------------------------------------------------------------------

    private static void WriteNoteTableBinary(BinaryWriter writer, ExportDataBuilder.ExportData exportData)
    {
        // Each period is halved with integer division, so 428 is stored as 214 and an odd period
        // loses its low bit.
        foreach (var note in exportData.NoteEntries)
            WriteUInt16BE(writer, (ushort)(note.Period / 2));
    }

    private static void WriteSegmentsBinary(BinaryWriter writer, ExportDataBuilder.ExportData exportData)
    {
        foreach (var segment in exportData.Segments)
        foreach (var word in segment.Words)
            WriteUInt16BE(writer, word);
    }

    private static void WriteArrangementsBinary(BinaryWriter writer, ExportDataBuilder.ExportData exportData)
    {
        // Exactly four channels are written, one after another. If there are fewer than four,
        // indexing throws.
        for (var channelIndex = 0; channelIndex < 4; channelIndex++)
        for (var columnIndex = 0; columnIndex < exportData.ChannelArrangements[channelIndex].Length; columnIndex++)
            WriteUInt16BE(writer, (ushort)exportData.ChannelArrangements[channelIndex][columnIndex]);
    }

    private static void WriteInstrumentsBinary(BinaryWriter writer, ExportDataBuilder.ExportData exportData)
    {
        // Records are written in ExportIndex order, and that same index is stored as the waveform
        // index. Each record is four words, 8 bytes.
        foreach (var (waveformIndex, instrument) in exportData.InstrumentEntries.OrderBy(e => e.ExportIndex).Select(e => (e.ExportIndex, e.Instrument)))
        {
            if (instrument is not null)
            {
                var volume = Math.Clamp(instrument.Volume, 0, 255);
                // The sign of the pitch slide is flipped before clamping, so a stored 5 becomes
                // -5.
                var pitchSlide = ClampToInt16(-instrument.PitchSlide);
                // Division truncates toward zero, so 10 becomes 2 and -6 becomes -1.
                var volumeSlide = (short)(instrument.VolumeSlide / 4);

                // A nonzero slide that truncated to 0 keeps its direction. For example, 3 becomes
                // 1 and -2 becomes -1.
                if (volumeSlide == 0 && instrument.VolumeSlide != 0)
                    volumeSlide = instrument.VolumeSlide > 0 ? (short)1 : (short)-1;

                volumeSlide = ClampToInt16(volumeSlide);

                // The generation data holds one waveform an instrument, in export order.
                WriteUInt16BE(writer, (ushort)waveformIndex); // Waveform index
                WriteUInt16BE(writer, (ushort)volume);
                WriteInt16BE(writer, pitchSlide);
                WriteInt16BE(writer, volumeSlide);
            }
            else
            {
                // A null instrument still takes up a full 8-byte zero record, so later records
                // stay at fixed positions.
                WriteUInt16BE(writer, 0);
                WriteUInt16BE(writer, 0);
                WriteInt16BE(writer, 0);
                WriteInt16BE(writer, 0);
            }
        }
    }

    private static void WriteGenerationDataBinary(BinaryWriter writer, ExportDataBuilder.ExportData exportData)
    {
        foreach (var entry in exportData.GenerationEntries)
        {
            // Each generation entry is four words, 8 bytes. Each field keeps only its low 16 bits
            // after the cast.
            WriteUInt16BE(writer, (ushort)entry.Primary);
            WriteUInt16BE(writer, (ushort)entry.Secondary);
            WriteUInt16BE(writer, (ushort)entry.MixShift);
            WriteUInt16BE(writer, (ushort)entry.SecondaryShift);
        }
    }

    // -------------------------------------------------------------------------
    // Low-level write helpers
    // -------------------------------------------------------------------------

    private static void WriteInt32BE(BinaryWriter writer, int value)
    {
        // The most significant byte comes first, so 26 is written as 00 00 00 1A.
        writer.Write((byte)((value >> 24) & 0xFF));
        writer.Write((byte)((value >> 16) & 0xFF));
        writer.Write((byte)((value >> 8) & 0xFF));
        writer.Write((byte)(value & 0xFF));
    }

    private static void WriteUInt16BE(BinaryWriter writer, ushort value)
    {
        writer.Write((byte)((value >> 8) & 0xFF));
        writer.Write((byte)(value & 0xFF));
    }

    private static void WriteInt16BE(BinaryWriter writer, short value)
    {
        // The shift is arithmetic, so -1 is written as FF FF.
        writer.Write((byte)((value >> 8) & 0xFF));
        writer.Write((byte)(value & 0xFF));
    }

    private static short ClampToInt16(int value) => (short)Math.Clamp(value, short.MinValue, short.MaxValue);
}
