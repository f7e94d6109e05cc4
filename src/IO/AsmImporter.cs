using System.Text.RegularExpressions;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.UI;

namespace TrickyTracker.IO;

/// <summary>
/// Imports Amiga assembly source files and converts them to TTrk format.
/// Parses note tables, segments, channel arrangements, instrument data, and generation data.
/// </summary>
public static partial class AsmImporter
{
    /// <summary>
    /// Unused is parsed and printed but never applied to an instrument.
    /// </summary>
    private struct InstrumentParseData
    {
        public int Unused;
        public int Volume;
        public int PitchSlide;
        public int VolumeSlide;
        public string Comment;
    }

    private struct GenerationParseData
    {
        public WaveformType PrimaryType;
        public WaveformType SecondaryType;
        public int MixAmount;
        public int SecondaryShift;
        public string Comment;
    }

    /// <summary>
    /// Imports an assembly file and converts it to the current project format.
    /// </summary>
    public static bool ImportFromAssembly(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                UIManager.Toast($"File not found: {filePath}", ToastManager.Severity.Notice);
                return false;
            }

            // Splits on '\n' alone; a trailing '\r' on a CRLF line is removed by the Trim each
            // parser applies.
            string[] lines = File.ReadAllText(filePath).Split('\n');
            // Falls back to the file name without extension when no "; Project :" header is
            // present.
            string projectName = ParseProjectName(lines) ?? Path.GetFileNameWithoutExtension(filePath);

            // Parse note table
            List<(int period, string noteName)> noteTable = ParseNoteTable(lines);
            if (noteTable.Count == 0)
            {
                UIManager.Toast("No note table found in assembly file", ToastManager.Severity.Notice);
                return false;
            }

            // Parse segments
            List<List<(int instrumentIndex, int noteIndex)>> segments = ParseSegments(lines);
            if (segments.Count == 0)
            {
                UIManager.Toast("No segments found in assembly file", ToastManager.Severity.Notice);
                return false;
            }

            // Parse channel arrangements (4 channels)
            List<List<int>> channelArrangements = ParseChannelArrangements(lines);
            // Exactly four channels are required; both fewer and more stop the import before any
            // project state changes.
            if (channelArrangements.Count != 4)
            {
                UIManager.Toast($"Expected 4 channel arrangements, found {channelArrangements.Count}", ToastManager.Severity.Notice);
                return false;
            }

            // Parse instrument data
            List<InstrumentParseData> instrumentData = ParseInstrumentData(lines);
            if (instrumentData.Count == 0)
            {
                UIManager.Toast("No instrument data found in assembly file", ToastManager.Severity.Notice);
                return false;
            }

            // Parse generation data
            List<GenerationParseData> generationData = ParseGenerationData(lines);
            if (generationData.Count == 0)
            {
                UIManager.Toast("No generation data found in assembly file", ToastManager.Severity.Notice);
                return false;
            }

            // Log what was parsed
            Console.WriteLine("=== ASM IMPORT DEBUG ===");
            Console.WriteLine($"Project: {projectName}");
            Console.WriteLine($"Notes: {noteTable.Count}");
            Console.WriteLine($"Segments: {segments.Count}");
            Console.WriteLine($"Arrangements: {channelArrangements.Count} channels, lengths: {string.Join(", ", channelArrangements.Select(a => a.Count))}");
            Console.WriteLine($"Instruments: {instrumentData.Count}");
            for (int i = 0; i < instrumentData.Count; i++)
                Console.WriteLine($"  [{i}] {instrumentData[i].Comment} - vol={instrumentData[i].Volume}, psl={instrumentData[i].PitchSlide}, vsl={instrumentData[i].VolumeSlide}");
            Console.WriteLine($"Generation: {generationData.Count}");
            for (int i = 0; i < generationData.Count; i++)
                Console.WriteLine($"  [{i}] {generationData[i].PrimaryType}+{generationData[i].SecondaryType} mix={generationData[i].MixAmount} shift={generationData[i].SecondaryShift} - {generationData[i].Comment}");
            Console.WriteLine("========================");

            // Import into current project state
            ApplyImportedData(projectName, noteTable, segments, channelArrangements, instrumentData, generationData);
            UIManager.Toast($"Imported: {projectName}", ToastManager.Severity.Notice);
            return true;
        }
        catch (Exception ex)
        {
            UIManager.Toast($"Import failed: {ex.Message}", ToastManager.Severity.Notice);
            Console.WriteLine($"Import Exception: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Parses project name from comment header.
    /// Example: "; Project : MY SONG"
    /// </summary>
    private static string? ParseProjectName(string[] lines)
    {
        foreach (string line in lines)
        {
            // The first line that matches wins, including any later comment that happens to
            // contain "Project :".
            Match match = ProjectNameRegex().Match(line);
            if (match.Success)
                return match.Groups[1].Value.Trim();
        }
        return null;
    }

    /// <summary>
    /// Parses note period table.
    /// Format: dc.w &lt;period/2&gt;; &lt;index&gt; = &lt;note name&gt;
    /// The stored value is doubled to get the hardware period.
    /// </summary>
    private static List<(int period, string noteName)> ParseNoteTable(string[] lines)
    {
        List<(int period, string noteName)> table = new();
        bool inTable = false;

        foreach (string line in lines)
        {
            string trimmed = line.Trim();

            // Start of note table
            if (trimmed.StartsWith("note_table:"))
            {
                inTable = true;
                continue;
            }

            // End of note table (next label)
            if (inTable && (trimmed.EndsWith(":") && !trimmed.StartsWith(";")))
                break;

            // Parse note entry
            if (inTable)
            {
                Match match = NoteTableEntryRegex().Match(trimmed);
                if (match.Success)
                {
                    // The parsed number is half the period; for example 214 becomes period 428.
                    int dividedPeriod = int.Parse(match.Groups[1].Value);
                    int amigaPeriod = dividedPeriod * 2; // Convert to hardware period
                    string noteName = match.Groups[2].Value;

                    // Table order matters: the list position is the note index that segment words
                    // refer to.
                    table.Add((amigaPeriod, noteName));
                }
            }
        }

        return table;
    }

    /// <summary>
    /// Parses segment data.
    /// Format: dc.w $0000,$3B10,$0000,$3010 (pairs of words)
    /// </summary>
    private static List<List<(int instrumentIndex, int noteIndex)>> ParseSegments(string[] lines)
    {
        List<List<(int, int)>> segments = new();
        bool inSegments = false;
        List<(int, int)>? currentSegment = null;
        List<int> currentDcWords = [];

        foreach (string line in lines)
        {
            string trimmed = line.Trim();

            // Start of segments section
            if (trimmed.StartsWith("segments:"))
            {
                inSegments = true;
                continue;
            }

            // End of segments section
            if (inSegments && trimmed.StartsWith("channel_arrangements:"))
                break;

            if (!inSegments)
                continue;

            // New segment comment detected - finalize the previous segment
            if (trimmed.StartsWith(";segment_"))
            {
                // If we have dc.w words collected, pair them up and create the segment
                if (currentDcWords.Count > 0)
                {
                    currentSegment = new();
                    for (int j = 0; j < currentDcWords.Count; j += 2)
                    {
                        int instrIdx = currentDcWords[j];
                        // An odd word count pairs the last instrument with note 0.
                        int noteIdx = j + 1 < currentDcWords.Count ? currentDcWords[j + 1] : 0;
                        currentSegment.Add((instrIdx, noteIdx));
                    }
                    segments.Add(currentSegment);
                }
                // Cleared even when no words were gathered, so two markers in a row yield no empty
                // segment.
                currentDcWords.Clear();
                continue;
            }

            // Parse dc.w words (hex values on a line, may have multiple per line)
            if (trimmed.Length > 0)
            {
                // Any "$hex" text on the line is taken, including hex written inside trailing
                // comments.
                MatchCollection hexWords = HexWordRegex().Matches(trimmed);
                foreach (Match match in hexWords)
                {
                    int value = Convert.ToInt32(match.Groups[1].Value, 16);
                    currentDcWords.Add(value);
                }
            }
        }

        // Finalize last segment if we have dc.w words
        if (currentDcWords.Count > 0)
        {
            currentSegment = new();
            for (int j = 0; j < currentDcWords.Count; j += 2)
            {
                int instrIdx = currentDcWords[j];
                int noteIdx = j + 1 < currentDcWords.Count ? currentDcWords[j + 1] : 0;
                currentSegment.Add((instrIdx, noteIdx));
            }
            segments.Add(currentSegment);
        }

        return segments;
    }

    /// <summary>
    /// Parses channel arrangement data (4 channels).
    /// Format: dc.w $0004 (one word per segment reference per channel)
    /// </summary>
    private static List<List<int>> ParseChannelArrangements(string[] lines)
    {
        List<List<int>> arrangements = new();
        bool inArrangements = false;
        List<int> currentChannel = new();

        foreach (string line in lines)
        {
            string trimmed = line.Trim();

            // Start of channel arrangements section
            if (trimmed.StartsWith("channel_arrangements:"))
            {
                inArrangements = true;
                continue;
            }

            // End of arrangements section
            if (inArrangements && (trimmed.StartsWith("instrument_data:") || trimmed.Contains("Instrument parameter table")))
                break;

            if (!inArrangements)
                continue;

            // New channel comment
            if (trimmed.StartsWith("; channel"))
            {
                // A channel comment with nothing gathered before it adds no empty channel, so the
                // count reflects only channels that have words.
                if (currentChannel.Count > 0)
                {
                    // A copy is added because the same list is cleared and reused for the next
                    // channel.
                    arrangements.Add(new(currentChannel));
                    currentChannel.Clear();
                }
                continue;
            }

            // Parse segment indices (one per dc.w)
            if (trimmed.Length > 0)
            {
                MatchCollection hexWords = HexWordRegex().Matches(trimmed);
                foreach (Match match in hexWords)
                {
                    int value = Convert.ToInt32(match.Groups[1].Value, 16);
                    currentChannel.Add(value);
                }
            }
        }

        if (currentChannel.Count > 0)
            arrangements.Add(currentChannel);

        return arrangements;
    }

    /// <summary>
    /// Parses instrument data table.
    /// Format: dc.w &lt;unused&gt;,&lt;volume&gt;,&lt;pitch slide&gt;,&lt;volume slide&gt;; comment
    /// </summary>
    private static List<InstrumentParseData> ParseInstrumentData(string[] lines)
    {
        List<InstrumentParseData> data = new();
        bool inData = false;

        foreach (string line in lines)
        {
            string trimmed = line.Trim();

            // Start of instrument data
            if (trimmed.StartsWith("instrument_data:"))
            {
                inData = true;
                continue;
            }

            // End of instrument data section
            if (inData && (trimmed.EndsWith(":") && !trimmed.StartsWith(";") && !trimmed.StartsWith("dc.")))
                break;

            // Parse instrument entry
            if (inData)
            {
                // Lines need four comma-separated integers and a ';' comment; any other line in
                // the section is skipped.
                Match match = InstrumentDataRegex().Match(trimmed);
                if (match.Success)
                {
                    data.Add(new InstrumentParseData
                    {
                        Unused = int.Parse(match.Groups[1].Value),
                        Volume = int.Parse(match.Groups[2].Value),
                        PitchSlide = int.Parse(match.Groups[3].Value),
                        VolumeSlide = int.Parse(match.Groups[4].Value),
                        Comment = match.Groups[5].Value.Trim()
                    });
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Parses generation data (waveform/mixing parameters).
    /// Format: dc.w ARCH_SINE,ARCH_SAW,8,0; comment
    /// </summary>
    private static List<GenerationParseData> ParseGenerationData(string[] lines)
    {
        List<GenerationParseData> data = new();
        bool inData = false;

        foreach (string line in lines)
        {
            string trimmed = line.Trim();

            // Start of generation data
            if (trimmed.StartsWith("generationData:"))
            {
                inData = true;
                continue;
            }

            // End of generation data section
            if (inData && (trimmed.EndsWith(":") && !trimmed.StartsWith(";") && !trimmed.StartsWith("dc.")))
                break;

            // Parse generation entry: dc.w ARCH_SINE,ARCH_SAW,8,0; comment
            if (inData)
            {
                Match match = GenerationDataRegex().Match(trimmed);
                if (match.Success)
                {
                    data.Add(new GenerationParseData
                    {
                        PrimaryType = ParseWaveformType(match.Groups[1].Value),
                        SecondaryType = ParseWaveformType(match.Groups[2].Value),
                        MixAmount = int.Parse(match.Groups[3].Value),
                        SecondaryShift = int.Parse(match.Groups[4].Value),
                        Comment = match.Groups[5].Value.Trim()
                    });
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Maps ASM waveform names to Tricky enum.
    /// </summary>
    private static WaveformType ParseWaveformType(string name)
    {
        // Any name other than the four known ones becomes Sine.
        return name.ToUpperInvariant() switch
        {
            "SINE" => WaveformType.Sine,
            "SQUARE" => WaveformType.Square,
            "SAW" => WaveformType.Saw,
            "NOISE" => WaveformType.Noise,
            _ => WaveformType.Sine
        };
    }

    /// <summary>
    /// Maps secondary shift value to period index.
    /// </summary>
    private static int ShiftToPeriodIndex(int shift)
    {
        // Shift 1 and any value above 5 map to index 0, the same as shift 0.
        return shift switch
        {
            0 => 0,
            2 => 1,
            3 => 2,
            4 => 3,
            5 => 4,
            _ => 0
        };
    }

    /// <summary>
    /// Extracts instrument name from comment.
    /// Format: "Arpeggio [v1.4]" -> "Arpeggio"
    /// </summary>
    private static string ExtractInstrumentName(string comment)
    {
        int bracketIdx = comment.IndexOf('[');
        // A bracket at position 0 is not treated as a suffix, so the whole comment is kept.
        if (bracketIdx > 0)
            return comment.Substring(0, bracketIdx).Trim();
        return comment.Trim();
    }

    /// <summary>
    /// Applies parsed data to the current project state.
    /// Populates MusicData and InstrumentBank with imported data.
    /// </summary>
    private static void ApplyImportedData(
        string projectName,
        List<(int period, string noteName)> noteTable,
        List<List<(int instrumentIndex, int noteIndex)>> segments,
        List<List<int>> channelArrangements,
        List<InstrumentParseData> instruments,
        List<GenerationParseData> generationData)
    {
        // Start from a fresh project
        MusicData.NewProject();
        MusicData.CurrentProjectName = projectName;

        // Apply instrument data for each imported instrument (up to 8)
        for (int i = 0; i < instruments.Count && i < InstrumentModel.MaxInstruments; i++)
        {
            InstrumentModel inst = InstrumentBank.GetInstrument(i);

            // Initialize from import data
            InstrumentParseData instData = instruments[i];
            // An instrument with no generation row gets default values: the first waveform enum
            // value, mix 0 and shift 0.
            GenerationParseData genData = i < generationData.Count ? generationData[i] : default;

            inst.Name = ExtractInstrumentName(instData.Comment);
            inst.Volume = instData.Volume;
            // The sign is flipped and the value divided by 4 with truncation toward zero; for
            // example 10 becomes -2.
            inst.PitchSlide = -instData.PitchSlide / 4;      // Amiga ÷4 → Tricky ×1
            // For example, a volume slide of -3 becomes -12.
            inst.VolumeSlide = instData.VolumeSlide * 4;     // Amiga ÷4 → Tricky ×1

            inst.WaveformType = genData.PrimaryType;
            inst.SecondaryWaveformType = genData.SecondaryType;
            inst.MixAmount = genData.MixAmount;
            inst.PeriodMultiplierIndex = ShiftToPeriodIndex(genData.SecondaryShift);

            // Regenerated after all shape and mix fields are set, so it sees the imported values.
            inst.GenerateWaveform();
        }

        // Apply segments - convert Amiga periods to notes
        // First, create enough segments
        while (MusicData.Segments.Count < segments.Count)
            MusicData.Segments.Add(new());

        // Apply segment data (notes and instruments)
        for (int segIdx = 0; segIdx < segments.Count; segIdx++)
        {
            List<(int instrumentIndex, int noteIndex)> asmSegment = segments[segIdx];
            Segment trickySegment = MusicData.Segments[segIdx];

            // Only the first 16 steps of each segment are used; the rest are dropped.
            for (int row = 0; row < asmSegment.Count && row < MusicData.RowsPerSegment; row++)
            {
                (int instrumentIndex, int noteIndex) = asmSegment[row];

                // Convert Amiga note period to a note of the period table
                int note = 0;
                // A note index outside the table becomes note 0.
                if (noteIndex >= 0 && noteIndex < noteTable.Count)
                {
                    int period = noteTable[noteIndex].period;
                    note = PeriodToNote(period);
                }

                // Set note and instrument
                trickySegment.Notes[row] = new()
                {
                    Note = note,
                    Instrument = instrumentIndex
                };
            }
        }

        // Determine max arrangement length from all 4 channels
        int maxArrangementLen = channelArrangements.Max(a => a.Count);
        // The arrangement is only ever lengthened here; false is passed through as
        // SetArrangementLength's second argument.
        if (maxArrangementLen > MusicData.ArrangementLength)
            MusicData.SetArrangementLength(maxArrangementLen, false);

        // Apply channel arrangements
        for (int ch = 0; ch < 4 && ch < channelArrangements.Count; ch++)
        {
            ChannelArrangement channel = MusicData.ChannelArrangements[ch];
            List<int> asmArrangement = channelArrangements[ch];

            // Steps are written from 0; any step beyond the imported length keeps what the fresh
            // project gave it.
            for (int step = 0; step < asmArrangement.Count && step < MusicData.ArrangementLength; step++)
            {
                // Segment indices are copied without any range check against the segment count.
                channel.SegmentIndices[step] = asmArrangement[step];
            }
        }

        // Rebuild caches
        AudioEngine.RebuildAllInstrumentCaches();

        // Clear undo history since this is a fresh import
        UndoManager.Clear();

        // Mark stats dirty
        UIManager.MarkStatsDirty();
    }

    /// <summary>
    /// Converts Amiga period to a note: its index in the MusicData.AmigaPeriods table, or the
    /// closest match.
    /// </summary>
    private static int PeriodToNote(int period)
    {
        // Period 0 is treated as a rest and maps to note 0.
        if (period == 0)
            return 0;

        // Find exact match first
        for (int i = 0; i < MusicData.AmigaPeriods.Length; i++)
        {
            if (MusicData.AmigaPeriods[i] == period)
                return i;
        }

        // Find closest match
        int closestNote = 0;
        int minDiff = int.MaxValue;

        // The search starts at 1, so entry 0 is never picked as the closest match.
        for (int i = 1; i < MusicData.AmigaPeriods.Length; i++)
        {
            int diff = Math.Abs(MusicData.AmigaPeriods[i] - period);
            // Strict less-than keeps the lower index when two entries are equally close.
            if (diff < minDiff)
            {
                minDiff = diff;
                closestNote = i;
            }
        }

        return closestNote;
    }

    /// <summary>
    /// Converts note name (e.g., "C-3", "A#2") to MIDI note number.
    /// Returns 0 if unable to parse.
    /// </summary>
    private static int NoteNameToMidi(string noteName)
    {
        if (string.IsNullOrEmpty(noteName) || noteName == "---")
            return 0;

        // For "C#3" the first two characters are "C#" and the rest, "3", is the octave.
        string noteStr = noteName.Length >= 2 ? noteName.Substring(0, 2) : noteName;
        // Octave 3 is used when the name has no octave digit that parses.
        int octave = 3;

        if (noteName.Length >= 3 && int.TryParse(noteName.Substring(2), out int oct))
            octave = oct;

        int semitone = noteStr.ToUpperInvariant() switch
        {
            "C-" or "C" => 0,
            "C#" => 1,
            "D-" or "D" => 2,
            "D#" => 3,
            "E-" or "E" => 4,
            "F-" or "F" => 5,
            "F#" => 6,
            "G-" or "G" => 7,
            "G#" => 8,
            "A-" or "A" => 9,
            "A#" => 10,
            "B-" or "B" => 11,
            _ => 0
        };

        // For example "A-4" gives (4 + 1) × 12 + 9 = 69 and "C-3" gives 48.
        return (octave + 1) * 12 + semitone;
    }

    // Regex patterns for parsing
    [GeneratedRegex(@"dc\.w\s+(\d+)\s*;\s*\d+\s*=\s*(\S+)")]
    private static partial Regex NoteTableEntryRegex();

    /// <summary>
    /// Finds every "$hex" token on a line, not only those after dc.w.
    /// </summary>
    [GeneratedRegex(@"\$([0-9A-Fa-f]+)")]
    private static partial Regex HexWordRegex();

    [GeneratedRegex(@"dc\.w\s+(-?\d+),\s*(-?\d+),\s*(-?\d+),\s*(-?\d+)\s*;\s*(.+)")]
    private static partial Regex InstrumentDataRegex();

    /// <summary>
    /// Mix and shift must be unsigned integers; a negative value makes the line fail to match and
    /// it is skipped.
    /// </summary>
    [GeneratedRegex(@"dc\.w\s+ARCH_(\w+),\s*ARCH_(\w+),\s*(\d+),\s*(\d+)\s*;\s*(.+)")]
    private static partial Regex GenerationDataRegex();

    [GeneratedRegex(@";\s*Project\s*:\s*(.+)")]
    private static partial Regex ProjectNameRegex();
}
