using System.Buffers.Binary;
using TrickyTracker.Core;
using TrickyTracker.Export;
using Xunit;

namespace TrickyTracker.Tests;

public class ExportTests : SongTest
{
    [Fact]
    public void BinaryHeaderPointsAtTheSectionsInOrder()
    {
        PutNote(0, 0, 0, 13);
        PutNote(0, 1, 1, 25);
        var data = ExportDataBuilder.Build();

        byte[] binary = BinaryExporter.ExportToBinary();

        int Pointer(int index) => BinaryPrimitives.ReadInt32BigEndian(binary.AsSpan(index * 4));
        int notes = Pointer(0), segments = Pointer(1), arrangements = Pointer(2), instruments = Pointer(3), generation = Pointer(4);
        Assert.Equal(26, notes);
        Assert.Equal(notes + data.NoteEntries.Count * 2, segments);
        Assert.Equal(segments + data.Segments.Count * 64, arrangements);
        Assert.Equal(arrangements + 4 * MusicData.ArrangementLength * 2, instruments);
        Assert.Equal(instruments + data.InstrumentEntries.Count * 8, generation);
        Assert.Equal(generation + data.GenerationEntries.Count * 8, binary.Length);
        Assert.Equal(data.InstrumentEntries.Count - 1, BinaryPrimitives.ReadUInt16BigEndian(binary.AsSpan(20)));
        var waveforms = Enumerable.Range(0, data.InstrumentEntries.Count).Select(i => (int)BinaryPrimitives.ReadUInt16BigEndian(binary.AsSpan(instruments + i * 8)));
        Assert.Equal(new[] { 0, 1 }, waveforms);
        var periods = Enumerable.Range(0, data.NoteEntries.Count).Select(i => (int)BinaryPrimitives.ReadUInt16BigEndian(binary.AsSpan(notes + i * 2)));
        Assert.Equal(data.NoteEntries.Select(n => n.Period / 2), periods);
        Assert.Contains(428, periods);
    }

    [Fact]
    public void SegmentTableAndUnfoldedDataEncodeEmptyCellsAndNoteOffsAlike()
    {
        for (int row = 0; row < 15; row++) PutNote(0, row, 1, 13);
        PutNote(0, 15, 2, NoteData.NoteOff);
        for (int row = 0; row < 8; row++) PutNote(1, row, 1, 13);
        MusicData.SetArrangementSegmentIndex(1, 0, 1);

        var data = ExportDataBuilder.Build();
        var unfolded = ExportDataBuilder.BuildUnfoldedChannelData(data.NoteOffsetMap, data.InstrumentRemapTable);

        for (int channel = 0; channel < 4; channel++)
            for (int position = 0; position < MusicData.ArrangementLength; position++)
                Assert.Equal(data.Segments[data.ChannelArrangements[channel][position]].Words, unfolded[channel][(position * 32)..((position + 1) * 32)]);
        Assert.Equal(13, data.NoteEntries[0].NoteId);
        Assert.Equal(0, data.NoteEntries[data.Segments[data.ChannelArrangements[1][0]].Words[2 * 8 + 1]].Period);
    }

    [Fact]
    public void FreshSegmentIdArrangedOffScreenExportsAsAnEmptySegment()
    {
        PutNote(0, 0, 1, 13);
        PutNote(0, 1, 2, 25);
        MusicData.SetArrangementSegmentIndex(2, 10, MusicData.GetSoftMaxSegmentIndex());

        var data = ExportDataBuilder.Build();

        Assert.Equal(2, MusicData.Segments.Count);
        Assert.All(data.Segments[data.ChannelArrangements[2][10]].Words, w => Assert.Equal(0, w));
        Assert.Contains(data.Segments[data.ChannelArrangements[2][0]].Words, w => w != 0);
    }

    [Fact]
    public void ProjectStatsCountDuplicateSegmentsInstrumentsAndNotes()
    {
        PutNote(0, 0, 0, 13);
        PutNote(1, 0, 0, 13);
        PutNote(2, 0, 1, 20);
        MusicData.ChannelArrangements[0].SegmentIndices[1] = 1;
        MusicData.ChannelArrangements[1].SegmentIndices[0] = 2;

        ProjectStats stats = ProjectStats.Calculate();

        Assert.Equal((3, 3, 2, 1), (stats.TotalSegments, stats.UsedSegments, stats.UniqueSegments, stats.DeduplicatedCount));
        Assert.Equal((1, 0), Assert.Single(stats.Deduplications));
        Assert.Equal(2, stats.UsedInstruments);
        Assert.Equal(3, stats.UsedNotes);
    }
}
