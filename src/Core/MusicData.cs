namespace TrickyTracker.Core;

/// <summary>
/// The song in memory: the segment pool, the four channel arrangements that place segments, and
/// the pacing table. Every edit that goes through a Set* method saves an undo snapshot first.
/// </summary>
public static class MusicData
{
    public const int RowsPerSegment = Segment.Length;

    /// <summary>
    /// The compression score stores an arrangement entry in one byte, so segment ids stop at 255.
    /// </summary>
    private const int MaxSegmentIndex = 255;
    public const int MaxArrangementLength = 256;
    private const int DefaultArrangementLength = 16;
    private const int DefaultPacing = 8;

    /// <summary>
    /// Index 0 is "no note". Notes 1..48 are four octaves from C-2 to B-5; note 13 (C-3, period
    /// 856) plays at pitch x1.0.
    /// </summary>
    public static readonly int[] AmigaPeriods =
    [
        0,
        1712, 1616, 1525, 1440, 1357, 1281, 1209, 1141, 1077, 1017, 961, 907,
        856, 808, 762, 720, 678, 640, 604, 570, 538, 508, 480, 453,
        428, 404, 381, 360, 339, 320, 302, 285, 269, 254, 240, 226,
        214, 202, 190, 180, 170, 160, 151, 143, 135, 127, 120, 113
    ];

    private static readonly string[] _pitchNames = ["C-", "C#", "D-", "D#", "E-", "F-", "F#", "G-", "G#", "A-", "A#", "B-"];

    /// <summary>
    /// "---" for note 0, then "C-2", "C#2" ... "B-5", one name per AmigaPeriods entry.
    /// </summary>
    public static readonly string[] NoteNames =
        ["---", .. Enumerable.Range(0, AmigaPeriods.Length - 1).Select(i => _pitchNames[i % 12] + (2 + i / 12))];

    public static List<Segment> Segments { get; } = [];
    public static ChannelArrangement[] ChannelArrangements { get; } = [new(0), new(0), new(0), new(0)];

    /// <summary>
    /// Rows of the arrangement; every channel's SegmentIndices covers exactly this many. Setting it
    /// assigns the arrangement cursor again, so that its setter clamps it into the new length.
    /// </summary>
    public static int ArrangementLength
    {
        get;
        private set
        {
            field = value;
            Editing.ArrangementEditor.CurrentPosition = Editing.ArrangementEditor.CurrentPosition;
        }
    }

    /// <summary>
    /// 50 Hz frames each segment row lasts, 0..0x20; a 0 row takes no time.
    /// </summary>
    public static int[] PacingTable { get; } = new int[RowsPerSegment];
    public static string CurrentProjectName { get; set; } = "";

    /// <summary>
    /// One empty segment, all four channels on segment 0, 8-frame rows and default instruments.
    /// </summary>
    public static void NewProject()
    {
        Segments.Clear();
        Segments.Add(new Segment());
        foreach (ChannelArrangement channel in ChannelArrangements)
        {
            channel.SegmentIndices = new int[DefaultArrangementLength];
        }
        ArrangementLength = DefaultArrangementLength;
        Array.Fill(PacingTable, DefaultPacing);
        CurrentProjectName = "";
        InstrumentBank.ResetToDefaults();
    }

    /// <summary>
    /// Adds empty segments until index exists. Negative ids and ids past the hard cap are ignored,
    /// so callers check the range afterwards.
    /// </summary>
    public static void EnsureSegmentExists(int index)
    {
        if (index < 0 || index > MaxSegmentIndex) return;
        while (Segments.Count <= index)
        {
            Segments.Add(new Segment());
        }
    }

    /// <summary>
    /// Writes one cell; note 0 empties it and -1 is a note-off.
    /// </summary>
    public static void SetSegmentNote(int segmentIndex, int row, int instrument, int note)
    {
        EnsureSegmentExists(segmentIndex);
        if (segmentIndex < 0 || segmentIndex >= Segments.Count || row < 0 || row >= RowsPerSegment) return;

        Editing.UndoManager.SaveSnapshot();
        Segments[segmentIndex].Notes[row] = new NoteData(instrument, note);
    }

    public static void SetArrangementSegmentIndex(int channel, int position, int segmentIndex)
    {
        if (channel < 0 || channel >= ChannelArrangements.Length || position < 0 || position >= ArrangementLength) return;
        if (segmentIndex < 0 || segmentIndex > MaxSegmentIndex) return;

        Editing.UndoManager.SaveSnapshot();
        EnsureSegmentExists(segmentIndex);
        ChannelArrangements[channel].SegmentIndices[position] = segmentIndex;
    }

    public static void SetPacingValue(int row, int value)
    {
        if (row < 0 || row >= PacingTable.Length || value < 0 || value > 0x20) return;

        Editing.UndoManager.SaveSnapshot();
        PacingTable[row] = value;
    }

    /// <summary>
    /// The highest id worth offering: one past the last segment that holds a note, or the last
    /// arranged one if higher. One fresh segment is reachable, and arranging it does not open the
    /// next; never past the hard cap.
    /// </summary>
    public static int GetSoftMaxSegmentIndex()
    {
        int max = 0;
        for (int i = 0; i < Segments.Count; i++)
        {
            if (Segments[i].Notes.Any(n => !n.IsEmpty)) max = i + 1;
        }
        foreach (ChannelArrangement channel in ChannelArrangements)
        {
            for (int position = 0; position < ArrangementLength; position++)
            {
                max = Math.Max(max, channel.SegmentIndices[position]);
            }
        }
        return Math.Min(max, MaxSegmentIndex);
    }

    /// <summary>
    /// Steps current by delta within 0..soft max: wrapping around when CycleSegmentIds is set,
    /// clamped otherwise so no empty segment is reached by accident.
    /// </summary>
    public static int GetAdjacentSegmentIndex(int current, int delta)
    {
        int max = GetSoftMaxSegmentIndex();
        int next = current + delta;
        if (ConfigManager.GetCycleSegmentIds())
        {
            int count = max + 1;
            return ((next % count) + count) % count;
        }
        return Math.Clamp(next, 0, max);
    }

    /// <summary>
    /// Resizes all four channels to length (1..256); new rows play segment 0. Callers that have
    /// already taken their own snapshot pass false.
    /// </summary>
    public static void SetArrangementLength(int length, bool saveSnapshot)
    {
        length = Math.Clamp(length, 1, MaxArrangementLength);
        if (saveSnapshot) Editing.UndoManager.SaveSnapshot();

        foreach (ChannelArrangement channel in ChannelArrangements)
        {
            int[] indices = channel.SegmentIndices;
            Array.Resize(ref indices, length);
            channel.SegmentIndices = indices;
        }
        ArrangementLength = length;
    }

    /// <summary>
    /// Drops trailing segments that hold nothing and that no channel arranges; one always stays.
    /// </summary>
    public static void PruneTrailingEmptySegments()
    {
        while (Segments.Count > 1)
        {
            int last = Segments.Count - 1;
            bool arranged = ChannelArrangements.Any(c => c.SegmentIndices.Contains(last));
            if (arranged || Segments[last].Notes.Any(n => !n.IsEmpty)) break;
            Segments.RemoveAt(last);
        }
    }

    /// <summary>
    /// True when a note in a segment that the arrangement plays uses the instrument.
    /// </summary>
    public static bool IsInstrumentUsed(int instrumentIndex)
    {
        foreach (int segmentIndex in ChannelArrangements.SelectMany(c => c.SegmentIndices).Distinct())
        {
            if (segmentIndex >= 0 && segmentIndex < Segments.Count &&
                Segments[segmentIndex].Notes.Any(n => n.Note > 0 && n.Instrument == instrumentIndex))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A deep copy of the song and instruments in the .tt layout: segments[s][row] = [instrument,
    /// note], channelSegments[ch] = that channel's arrangement.
    /// </summary>
    public static ProjectData ExportToJson()
    {
        return new ProjectData
        {
            segments = Segments.Select(s => s.Notes.Select(n => new[] { n.Instrument, n.Note }).ToArray()).ToArray(),
            channelSegments = ChannelArrangements.Select(c => c.SegmentIndices.ToArray()).ToArray(),
            pacingTable = PacingTable.ToArray(),
            instruments = InstrumentBank.Instruments.Select(i => new InstrumentData
            {
                name = i.Name,
                type = (int)i.WaveformType,
                volume = i.Volume,
                vslide = i.VolumeSlide,
                pslide = i.PitchSlide,
                secondaryType = (int)i.SecondaryWaveformType,
                mix = i.MixAmount,
                periodIndex = i.PeriodMultiplierIndex
            }).ToArray()
        };
    }

    /// <summary>
    /// Replaces the song with a deep copy of project. What older files leave out takes its default:
    /// pacing from playbackSpeedShift, default instruments, Sine for secondaryType -1, and channels
    /// shorter than the longest padded with segment 0.
    /// </summary>
    public static void LoadFromJson(ProjectData project)
    {
        Segments.Clear();
        foreach (int[][] rows in project.segments)
        {
            var segment = new Segment();
            for (int row = 0; row < Math.Min(rows.Length, RowsPerSegment); row++)
            {
                segment.Notes[row] = new NoteData(rows[row][0], rows[row][1]);
            }
            Segments.Add(segment);
        }
        EnsureSegmentExists(0);

        int length = Math.Clamp(project.channelSegments.Select(c => c.Length).DefaultIfEmpty(1).Max(), 1, MaxArrangementLength);
        for (int ch = 0; ch < ChannelArrangements.Length; ch++)
        {
            int[] indices = new int[length];
            if (ch < project.channelSegments.Length)
            {
                int[] source = project.channelSegments[ch];
                Array.Copy(source, indices, Math.Min(source.Length, length));
            }
            ChannelArrangements[ch].SegmentIndices = indices;
        }
        ArrangementLength = length;

        for (int row = 0; row < PacingTable.Length; row++)
        {
            PacingTable[row] = project.pacingTable != null && row < project.pacingTable.Length
                ? project.pacingTable[row]
                : 1 << project.playbackSpeedShift;
        }

        if (project.instruments.Length == 0)
        {
            InstrumentBank.ResetToDefaults();
            return;
        }
        for (int i = 0; i < Math.Min(project.instruments.Length, InstrumentBank.Instruments.Count); i++)
        {
            InstrumentData data = project.instruments[i];
            InstrumentModel instrument = InstrumentBank.Instruments[i];
            instrument.Name = data.name;
            instrument.WaveformType = (WaveformType)data.type;
            instrument.SecondaryWaveformType = data.secondaryType < 0 ? WaveformType.Sine : (WaveformType)data.secondaryType;
            instrument.Volume = data.volume;
            instrument.VolumeSlide = data.vslide;
            instrument.PitchSlide = data.pslide;
            instrument.MixAmount = data.mix;
            instrument.PeriodMultiplierIndex = data.periodIndex;
            instrument.GenerateWaveform();
        }
    }
}
