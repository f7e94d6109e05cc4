/*
 * Reads and writes a project as JSON and resets the editor, audio and UI state around each load or
 * save. LoadProject deserializes the file into ProjectData, stops playback and rewinds the
 * cursors, then hands the data to MusicData, rebuilds the instrument caches and clears undo
 * history. SaveProject prunes trailing empty segments before exporting. Both record the path as
 * "LastFile" in the config, report the result with a toast and return false instead of throwing.
 */
using System;
using System.IO;
using System.Text.Json;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.UI;

namespace TrickyTracker.IO;

public static class ProjectIO
{
    public static bool LoadProject(string filePath)
    {
        try
        {
            // A missing file returns false with no toast, unlike the failures caught below.
            if (!File.Exists(filePath)) return false;
            string json = File.ReadAllText(filePath);
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                IncludeFields = false
            };
            var project = JsonSerializer.Deserialize<ProjectData>(json, options);
            // Deserialize yields null when the file holds the JSON literal null, so that case is
            // rejected here.
            if (project == null) return false;

            // Playback stops and the cursors go back to the start before the new data is loaded.
            AudioEngine.Stop();
            ArrangementEditor.CurrentPosition = 0;
            ArrangementEditor.CurrentChannel = 0;
            SegmentEditor.GoToStart();

            MusicData.LoadFromJson(project);
            AudioEngine.RebuildAllInstrumentCaches();
            // Undo history is cleared after loading so earlier steps can't be replayed onto the
            // new project.
            UndoManager.Clear();
            UIManager.ClearBottomLeftToasts();
            UIManager.MarkStatsDirty();
            UIManager.ShowOptimizationHints();
            MusicData.CurrentProjectName = Path.GetFileNameWithoutExtension(filePath);
            ConfigManager.SetString("LastFile", filePath);
            ConfigManager.Save();
            UIManager.Toast($"Loaded: {MusicData.CurrentProjectName}");
            return true;
        }
        catch (JsonException jsonEx)
        {
            UIManager.Toast($"JSON parse error: {jsonEx.Message}");
            Console.WriteLine($"JSON Exception Details: {jsonEx}");
            return false;
        }
        catch (Exception ex)
        {
            UIManager.Toast($"Load failed: {ex.Message}");
            Console.WriteLine($"Load Exception: {ex}");
            return false;
        }
    }

    public static bool SaveProject(string filePath)
    {
        try
        {
            UndoManager.SaveSnapshot();
            // Trailing empty segments are pruned before export, so they are left out of the
            // written file.
            MusicData.PruneTrailingEmptySegments();
            var project = MusicData.ExportToJson();
            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(project, options);
            File.WriteAllText(filePath, json);

            MusicData.CurrentProjectName = Path.GetFileNameWithoutExtension(filePath);
            ConfigManager.SetString("LastFile", filePath);
            ConfigManager.Save();
            UIManager.MarkStatsDirty();
            UIManager.Toast($"Saved: {MusicData.CurrentProjectName}");
            return true;
        }
        catch (Exception ex)
        {
            UIManager.Toast($"Save failed: {ex.Message}");
            return false;
        }
    }
}
