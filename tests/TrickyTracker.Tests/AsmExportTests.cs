/*
 * Checks the assembly export end to end. A data file from AsmExporter must import back through
 * AsmImporter into a song that plays the same. The code file must define every archetype symbol
 * and replay label either file refers to. Importing a damaged file must fail and leave the song as
 * it was. Songs are compared as lists of what each cell sounds, so renumbering of instruments by
 * the export is not a difference.
 */
using System.Text.RegularExpressions;
using TrickyTracker.Core;
using TrickyTracker.Export;
using TrickyTracker.IO;
using Xunit;

namespace TrickyTracker.Tests;

public class AsmExportTests : SongTest
{
    /// <summary>
    /// What a cell sounds: the playing instrument's fields and the note, "off" for a note-off (in
    /// an import, the silent instrument with no note), "" for nothing.
    /// </summary>
    private static string Plays(NoteData cell)
    {
        InstrumentModel instrument = InstrumentBank.GetInstrument(cell.Instrument);
        if (cell.Note > 0)
            return $"{instrument.Name} {instrument.WaveformType} {instrument.SecondaryWaveformType} {instrument.Volume} {instrument.VolumeSlide} {instrument.PitchSlide} {instrument.MixAmount} {instrument.PeriodMultiplierIndex} {MusicData.NoteNames[cell.Note]}";
        return cell.IsNoteOff || (cell.Instrument != 0 && instrument.Volume == 0) ? "off" : "";
    }

    /// <summary>
    /// Goes channel by channel, position by position, row by row, so two lists are equal only when
    /// every channel plays the same cells in the same order.
    /// </summary>
    private static List<string> SongAsPlayed() =>
        (from channel in MusicData.ChannelArrangements
         from segment in channel.SegmentIndices.Take(MusicData.ArrangementLength)
         from row in Enumerable.Range(0, MusicData.RowsPerSegment)
         select Plays(MusicData.Segments[segment].Notes[row])).ToList();

    [Fact]
    public void ExportedDataFileImportsBackToTheSameSong()
    {
        // Segments 0 and 1 get the same notes, so the check does not depend on how the export
        // numbers identical segments.
        foreach (int segment in new[] { 0, 1 })
        {
            PutNote(segment, 0, 1, 13);
            PutNote(segment, 4, 0, NoteData.NoteOff);
            PutNote(segment, 8, 2, 25);
        }
        PutNote(2, 0, 2, 48);
        PutNote(2, 15, 1, 1);
        MusicData.ChannelArrangements[0].SegmentIndices[1] = 1;
        MusicData.ChannelArrangements[0].SegmentIndices[2] = 2;
        MusicData.ChannelArrangements[1].SegmentIndices[0] = 2;
        MusicData.ChannelArrangements[2].SegmentIndices[5] = 1;
        // Volume slide -8 exports as -2 and pitch slide 5 as -20, and the importer maps both back
        // exactly. The second instrument's 12 and -3 go through 3 and 12 the same way.
        InstrumentModel first = InstrumentBank.GetInstrument(1);
        (first.WaveformType, first.SecondaryWaveformType, first.MixAmount, first.PeriodMultiplierIndex) = (WaveformType.Square, WaveformType.Saw, 2, 3);
        (first.Volume, first.VolumeSlide, first.PitchSlide) = (50, -8, 5);
        InstrumentModel second = InstrumentBank.GetInstrument(2);
        (second.WaveformType, second.SecondaryWaveformType, second.Volume, second.VolumeSlide, second.PitchSlide) = (WaveformType.Noise, WaveformType.Sine, 33, 12, -3);
        MusicData.CurrentProjectName = "Round Trip";
        List<string> original = SongAsPlayed();
        string path = Path.Combine(WorkDirectory, "roundtrip-data.s");
        File.WriteAllText(path, AsmExporter.ExportDataFile());

        // Clearing the song first means the assertions depend only on what the import reads.
        MusicData.NewProject();
        Assert.True(AsmImporter.ImportFromAssembly(path));

        Assert.Equal("Round Trip", MusicData.CurrentProjectName);
        Assert.Equal(original, SongAsPlayed());
        // The first instrument is recognized by name and fields, which shows waveform types, mix
        // and period index survived the round trip.
        Assert.Contains(original, p => p.StartsWith("Instrument 2 Square Saw 50 -8 5 2 3 "));
        Assert.Contains("off", original);
    }

    [Fact]
    public void CodeFileDefinesOnlyTheUsedArchetypesAndEveryLabelItUsesAndSmallVolumeSlidesStay()
    {
        (InstrumentBank.GetInstrument(1).SecondaryWaveformType, InstrumentBank.GetInstrument(3).SecondaryWaveformType) = (WaveformType.Square, WaveformType.Noise);
        InstrumentBank.GetInstrument(1).GenerateWaveform();
        // -3 / 4 is 0 in C#, so only the exporter's sign rule can produce the -1 that the last
        // assertion checks.
        InstrumentBank.GetInstrument(3).VolumeSlide = -3;
        PutNote(0, 0, 1, 13);
        PutNote(0, 1, 3, 20);

        string code = AsmExporter.ExportCodeFile();
        string data = AsmExporter.ExportDataFile();

        Assert.Contains("ARCH_SQUARE = 0", code);
        Assert.Contains("ARCH_NOISE = 1", code);
        Assert.DoesNotContain("sine", code, StringComparison.OrdinalIgnoreCase);
        Assert.DoesNotContain("saw", code, StringComparison.OrdinalIgnoreCase);
        // Every ARCH_ symbol used in generationData must be defined in the code file, and every
        // tt_ name in the code must be a label at the start of a line.
        foreach (Match used in Regex.Matches(data, @"ARCH_\w+"))
            Assert.Contains($"{used.Value} = ", code);
        foreach (string label in Regex.Matches(code, @"\btt_\w+").Select(m => m.Value).Distinct())
            Assert.Matches($@"(?m)^{label}:", code);
        Assert.Matches(@"(?m)^tt_init:", code);
        Assert.Matches(@"(?m)^tt_play:", code);
        Assert.Contains("\tdc.w 0,64,0,-1 ; Instrument 4", data);
    }

    [Fact]
    public void ImportOfAnIncompleteFileFailsAndLeavesTheSong()
    {
        PutNote(0, 3, 1, 13);
        // Newlines are normalized so that the "; channel 3\n" replacement below matches on any
        // platform.
        string exported = AsmExporter.ExportDataFile().Replace("\r\n", "\n");
        ProjectData before = MusicData.ExportToJson();
        string noTable = Path.Combine(WorkDirectory, "no-table.s");
        File.WriteAllText(noTable, exported.Replace("note_table:", "; no table"));
        string threeChannels = Path.Combine(WorkDirectory, "three-channels.s");
        File.WriteAllText(threeChannels, exported.Replace("; channel 3\n", ""));

        Assert.False(AsmImporter.ImportFromAssembly(noTable));
        Assert.False(AsmImporter.ImportFromAssembly(threeChannels));

        // Strict equivalence of the two snapshots shows that neither failed import changed
        // segments, arrangement, pacing or instruments.
        Assert.Equivalent(before, MusicData.ExportToJson(), strict: true);
    }
}
