using TrickyTracker.Core;
using TrickyTracker.Editing;
using Xunit;

// The program keeps its state in static classes, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrickyTracker.Tests;

/// <summary>
/// Base of every test class: the process works in a temporary folder holding the app's
/// data/changelog.txt (ConfigManager and the exports write relative to it), and each test starts
/// from a new song with the cursors at the start.
/// </summary>
public abstract class SongTest
{
    protected static readonly string WorkDirectory = CreateWorkDirectory();

    protected SongTest()
    {
        Directory.SetCurrentDirectory(WorkDirectory);
        MusicData.NewProject();
        UndoManager.Clear();
        ArrangementEditor.CurrentChannel = 0;
        SegmentEditor.GoToStart();
        SegmentEditor.CurrentChannel = 0;
    }

    private static string CreateWorkDirectory()
    {
        string directory = Directory.CreateTempSubdirectory("trickytracker-tests").FullName;
        Directory.CreateDirectory(Path.Combine(directory, "data"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "changelog.txt"), Path.Combine(directory, "data", "changelog.txt"));
        return directory;
    }

    protected static void PutNote(int segment, int row, int instrument, int note)
    {
        MusicData.EnsureSegmentExists(segment);
        MusicData.Segments[segment].Notes[row] = new NoteData(instrument, note);
    }
}
