using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.UI;
using Xunit;

namespace TrickyTracker.Tests;

public class EditingTests : SongTest
{
    [Fact]
    public void SegmentCopyPasteToNewAndClear()
    {
        // Runs first of all clipboard use in this process: the clipboard starts empty.
        ProjectData before = MusicData.ExportToJson();
        SegmentEditor.PasteSegment();
        SegmentEditor.PasteSegmentToNew();
        Assert.Equivalent(before, MusicData.ExportToJson(), strict: true);
        Assert.False(UndoManager.CanUndo);

        SegmentEditor.CurrentRow = 2;
        SegmentEditor.SetNote(3, 20);
        SegmentEditor.CopySegment();
        ArrangementEditor.CurrentPosition = 5;
        SegmentEditor.CurrentChannel = 2;
        SegmentEditor.PasteSegmentToNew();

        Assert.Equal(1, MusicData.ChannelArrangements[2].SegmentIndices[5]);
        Assert.Equal(new NoteData(3, 20), MusicData.Segments[1].Notes[2]);

        SegmentEditor.ClearSegment();

        Assert.All(MusicData.Segments[1].Notes, n => Assert.True(n.IsEmpty));
        Assert.Equal(new NoteData(3, 20), MusicData.Segments[0].Notes[2]);
    }

    [Fact]
    public void TransposeByOctaveStopsAtTheTableEnds()
    {
        PutNote(0, 0, 0, 40);
        PutNote(0, 1, 0, 5);
        PutNote(0, 2, 0, NoteData.NoteOff);

        SegmentEditor.TransposeSegmentUp();
        Assert.Equal(new[] { 48, 17, NoteData.NoteOff }, MusicData.Segments[0].Notes[..3].Select(n => n.Note));
        SegmentEditor.TransposeSegmentDown();
        SegmentEditor.TransposeSegmentDown();
        Assert.Equal(new[] { 24, 1, NoteData.NoteOff }, MusicData.Segments[0].Notes[..3].Select(n => n.Note));
        Assert.True(MusicData.Segments[0].Notes[3].IsEmpty);
    }

    [Fact]
    public void InstrumentPasteCopiesSettingsNotArrays()
    {
        InstrumentModel source = InstrumentBank.GetInstrument(1);
        (source.WaveformType, source.SecondaryWaveformType, source.Volume, source.VolumeSlide, source.PitchSlide, source.MixAmount, source.PeriodMultiplierIndex) =
            (WaveformType.Saw, WaveformType.Noise, 20, 3, -4, 2, 1);
        InstrumentBank.CopyInstrument(1);
        source.Volume = 60;

        Assert.True(InstrumentBank.PasteInstrument(5));

        InstrumentModel target = InstrumentBank.GetInstrument(5);
        Assert.Equal(("Instrument 2 Copy", WaveformType.Saw, WaveformType.Noise, 20, 3, -4, 2, 1),
            (target.Name, target.WaveformType, target.SecondaryWaveformType, target.Volume, target.VolumeSlide, target.PitchSlide, target.MixAmount, target.PeriodMultiplierIndex));
        Assert.NotSame(source.BlendedWaveform, target.BlendedWaveform);
        Assert.NotSame(source.Waveform, target.Waveform);
    }

    [Fact]
    public void SquareOverSawAtMixOneBlendsToTheCommentedValue()
    {
        var instrument = new InstrumentModel { WaveformType = WaveformType.Square, SecondaryWaveformType = WaveformType.Saw, MixAmount = 1 };

        instrument.GenerateBlendedWaveform();

        // a = 127, b = -127: (254 - 127 - 127) >> 1 = 0; a = -127, b = 0: (-254 + 127 + 0) >> 1 = -64.
        Assert.Equal(0, instrument.BlendedWaveform[0]);
        Assert.Equal(-64, instrument.BlendedWaveform[16]);
    }

    [Fact]
    public void NewProjectEmptiesTheSongAndTheUndoHistory()
    {
        SegmentEditor.SetNote(2, 30);
        MusicData.SetArrangementSegmentIndex(1, 1, 3);
        MusicData.CurrentProjectName = "old";

        UIManager.CreateNewProject();

        Assert.Single(MusicData.Segments);
        Assert.All(MusicData.Segments[0].Notes, n => Assert.True(n.IsEmpty));
        Assert.All(MusicData.ChannelArrangements, c => Assert.All(c.SegmentIndices, s => Assert.Equal(0, s)));
        Assert.Equal("", MusicData.CurrentProjectName);
        Assert.False(UndoManager.CanUndo);
    }
}
