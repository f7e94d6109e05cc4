/*
 * Builds an export snapshot of the global MusicData song. It counts how often the four channel
 * arrangements reference each segment, and how often each note value and each instrument appears
 * in segment cells. Each set is sorted by descending count, then ascending ID, to assign compact
 * export indices. The note and instrument maps feed the segment encoder, which turns each used
 * segment into ushort word pairs and merges identical ones; the segment map then rewrites the
 * arrangements. Build must keep this order because each stage consumes the maps of the one before.
 * BuildUnfoldedChannelData reuses the note and instrument maps to emit flat per-channel word
 * streams.
 */
using TrickyTracker.Core;

namespace TrickyTracker.Export;

/// <summary>
/// Assembles usage-aware remap tables for export from the Core music data model:
/// <list type="number">
/// <item><term>Instruments</term> — Collected from every cell that holds a note, in all segments (with a silent placeholder when used segments contain note-offs).</item>
/// <item><term>Notes</term> — Collected from all cells in both used and unused segments.</item>
/// <item><term>Segments</term> — Deduplicated by reusing segments whose encoded instrument and note words are identical.</item>
/// </list>
/// Orders are by descending usage count with ID as a tiebreaker.
/// </summary>
public static class ExportDataBuilder
{
    /// <summary>
    /// Key for the synthesized silent instrument that note-offs play; it is negative so it cannot
    /// collide with real instrument IDs, which CollectInstrumentUsageCounts clamps to
    /// 0..MaxInstruments-1.
    /// </summary>
    private const int SilentInstrumentId = -1;

    /// <summary>
    /// Builds the complete export model from TrickyTracker music memory while preserving playback behavior.
    /// </summary>
    public static ExportData Build()
    {
        Dictionary<int, int> segmentUsageCounts = CollectSegmentUsageCounts();
        Dictionary<int, int> noteUsageCounts = CollectNoteUsageCounts();
        Dictionary<int, int> instrumentUsageCounts = CollectInstrumentUsageCounts();
        // Copied from the real instrument keys before the silent ID is added, so UsedInstruments
        // gains -1 only when note-offs exist, while InstrumentUsageCounts never holds it.
        HashSet<int> usedInstrumentSourceIds = new(instrumentUsageCounts.Keys);
        IReadOnlyList<NoteEntry> noteEntries = BuildNoteEntries(noteUsageCounts);
        // Offsets follow the sorted note entries, so the most-used note gets offset 0 and the
        // least-used gets the highest offset.
        IReadOnlyDictionary<int, byte> noteOffsets = BuildNoteOffsetMap(noteEntries);

        // Counted once per distinct used segment, not weighted by repeats: a segment with 2
        // note-offs referenced 3 times adds 2. This count becomes the silent instrument's sort
        // weight.
        int noteOffCount = CountNoteOffsInUsedSegments(segmentUsageCounts);

        // The instrument remap must exist before segments are encoded, because every cell's
        // instrument word is looked up in it, including the silent entry.
        IReadOnlyList<InstrumentEntry> instrumentEntries = BuildInstrumentEntries(
            instrumentUsageCounts,
            noteOffCount,
            out IReadOnlyDictionary<int, int> instrumentRemap);

        if (noteOffCount > 0)
        {
            usedInstrumentSourceIds.Add(SilentInstrumentId);
        }

        // Segment encoding needs both the note offsets and the instrument remap, and its segment
        // remap is then needed to rewrite the channel arrangements.
        IReadOnlyList<SegmentWordData> segments = BuildSegmentWordTable(
            noteOffsets,
            instrumentRemap,
            segmentUsageCounts,
            out IReadOnlyDictionary<int, int> segmentRemap,
            out IReadOnlyList<(int OriginalIndex, int DuplicateOfOriginalIndex)> deduplicatedSegments);

        IReadOnlyList<int[]> channelArrangements = BuildChannelArrangements(segmentRemap);
        int arrangementLength = MusicData.ArrangementLength;
        // Yields log2 of the length only for powers of two, for example 64 gives 6; any other
        // length, such as 48, gives 0.
        int arrangementLengthShift = GetArrangementLengthShift(arrangementLength);

        IReadOnlyList<GenerationEntry> generationEntries = BuildGenerationEntries(
            instrumentEntries,
            out IReadOnlySet<WaveformType> usedArchetypes,
            out IReadOnlyDictionary<WaveformType, int> archetypeRemap);

        return new ExportData(
            NoteEntries: noteEntries,
            NoteOffsetMap: noteOffsets,
            InstrumentEntries: instrumentEntries,
            InstrumentRemapTable: instrumentRemap,
            Segments: segments,
            SegmentRemapTable: segmentRemap,
            ChannelArrangements: channelArrangements,
            UsedInstruments: usedInstrumentSourceIds,
            InstrumentUsageCounts: instrumentUsageCounts,
            SegmentUsageCounts: segmentUsageCounts,
            NoteUsageCounts: noteUsageCounts,
            DeduplicatedSegments: deduplicatedSegments,
            ArrangementLength: arrangementLength,
            ArrangementLengthShift: arrangementLengthShift,
            GenerationEntries: generationEntries,
            UsedArchetypes: usedArchetypes,
            ArchetypeRemapTable: archetypeRemap);
    }

    /// <summary>
    /// Reports whether any segment referenced by an arrangement contains a note-off, returning at
    /// the first one found.
    /// </summary>
    private static bool HasNoteOffsInUsedSegments(Dictionary<int, int> segmentUsageCounts)
    {
        foreach (int sourceSegmentIndex in segmentUsageCounts.Keys)
        {
            Segment usedSegment = MusicData.Segments[sourceSegmentIndex];
            foreach (NoteData note in usedSegment.Notes)
            {
                if (note.IsNoteOff)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static int CountNoteOffsInUsedSegments(Dictionary<int, int> segmentUsageCounts)
    {
        int count = 0;
        foreach (int segmentIndex in segmentUsageCounts.Keys)
        {
            // Arrangements can reference indices outside Segments; these are skipped here and in
            // the segment table, so they get no remap entry and BuildChannelArrangements writes 0
            // for them.
            if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
            {
                continue;
            }

            foreach (NoteData note in MusicData.Segments[segmentIndex].Notes)
            {
                if (note.IsNoteOff)
                {
                    count++;
                }
            }
        }

        return count;
    }

    private static IReadOnlyList<SegmentWordData> BuildSegmentWordTable(
        IReadOnlyDictionary<int, byte> noteOffsets,
        IReadOnlyDictionary<int, int> instrumentRemap,
        Dictionary<int, int> segmentUsageCounts,
        out IReadOnlyDictionary<int, int> segmentRemap,
        out IReadOnlyList<(int OriginalIndex, int DuplicateOfOriginalIndex)> deduplicatedSegments)
    {
        // Most-used segments come first and get the lowest table indices; among identical
        // segments, the first one kept is the most-used (lowest ID on ties).
        List<int> orderedSegmentIds = segmentUsageCounts.Keys
            .OrderByDescending(id => segmentUsageCounts[id])
            .ThenBy(id => id)
            .ToList();

        Dictionary<int, ushort[]> wordsBySourceSegmentIndex = new();
        foreach (int sourceSegmentIndex in orderedSegmentIds)
        {
            if (sourceSegmentIndex < 0 || sourceSegmentIndex >= MusicData.Segments.Count)
            {
                continue;
            }

            Segment sourceSegment = MusicData.Segments[sourceSegmentIndex];
            // Two words per row, instrument word then note word; with 32 rows a segment would hold
            // 64 words.
            ushort[] words = new ushort[MusicData.RowsPerSegment * 2];
            for (int row = 0; row < MusicData.RowsPerSegment; row++)
            {
                NoteData note = sourceSegment.Notes[row];
                ushort instrumentWord = GetInstrumentOffsetWord(note.Instrument, instrumentRemap);
                ushort noteWord = GetNoteTableOffsetWord(note.Note, noteOffsets);

                // A note-off replaces both words: the silent instrument's export index and note
                // word 0, which is the offset of the most-used note.
                if (note.IsNoteOff)
                {
                    instrumentWord = GetInstrumentOffsetWord(SilentInstrumentId, instrumentRemap);
                    noteWord = 0;
                }
                else if (note.Note == 0)
                {
                    // The note word stays note 0's offset, whose period 0 sounds nothing, since
                    // offset 0 belongs to the most-used note.
                    instrumentWord = 0;
                }

                int baseWordIndex = row * 2;
                words[baseWordIndex] = instrumentWord;
                words[baseWordIndex + 1] = noteWord;
            }

            wordsBySourceSegmentIndex[sourceSegmentIndex] = words;
        }

        List<SegmentWordData> segments = new();
        Dictionary<int, int> mutableSegmentRemap = new();
        // The comma-joined word list serves as a content key: two segments share a key exactly
        // when their word arrays are equal.
        Dictionary<string, int> tableIndicesByWordKey = new();
        Dictionary<string, int> originalIndicesByWordKey = new();
        List<(int OriginalIndex, int DuplicateOfOriginalIndex)> dedupedSegments = new();

        int nextSegmentEntryIndex = 0;
        foreach (int sourceSegmentIndex in orderedSegmentIds)
        {
            if (!wordsBySourceSegmentIndex.TryGetValue(sourceSegmentIndex, out ushort[]? words))
            {
                continue;
            }

            string wordsKey = string.Join(",", words);
            // For a duplicate, the source maps to the existing table index and is recorded against
            // the source index that first produced those words. No entry is added and the next
            // index is not advanced. Example: segment 3 (used 5), segment 1 (used 2) and segment 7
            // (used 2), where 7 has the same words as 3, are visited as 3, 1, 7. This gives 3→0,
            // 1→1, 7→0 and the pair (7, 3).
            if (tableIndicesByWordKey.TryGetValue(wordsKey, out int existingTableIndex))
            {
                mutableSegmentRemap[sourceSegmentIndex] = existingTableIndex;
                dedupedSegments.Add((sourceSegmentIndex, originalIndicesByWordKey[wordsKey]));
                continue;
            }

            int usageCount = segmentUsageCounts[sourceSegmentIndex];
            // SegmentIndex here stores the export table position, not the source segment index.
            segments.Add(new SegmentWordData(nextSegmentEntryIndex, words, usageCount));
            tableIndicesByWordKey[wordsKey] = nextSegmentEntryIndex;
            originalIndicesByWordKey[wordsKey] = sourceSegmentIndex;
            mutableSegmentRemap[sourceSegmentIndex] = nextSegmentEntryIndex;
            nextSegmentEntryIndex++;
        }

        segmentRemap = mutableSegmentRemap;
        deduplicatedSegments = dedupedSegments;
        return segments;
    }

    private static Dictionary<int, int> CollectSegmentUsageCounts()
    {
        Dictionary<int, int> segmentUsageCounts = new();
        // Four channels are read, and every arrangement slot counts, so a segment's count is its
        // total number of references across all channels.
        for (int channel = 0; channel < 4; channel++)
        {
            for (int arrangementIndex = 0; arrangementIndex < MusicData.ArrangementLength; arrangementIndex++)
            {
                int segmentIndex = MusicData.ChannelArrangements[channel].SegmentIndices[arrangementIndex];
                segmentUsageCounts.TryGetValue(segmentIndex, out int currentUsageCount);
                segmentUsageCounts[segmentIndex] = currentUsageCount + 1;
            }
        }

        return segmentUsageCounts;
    }

    private static Dictionary<int, int> CollectInstrumentUsageCounts()
    {
        Dictionary<int, int> usageCounts = new();
        foreach (Segment segment in MusicData.Segments)
        {
            foreach (NoteData note in segment.Notes)
            {
                // Only cells with a note value above 0 count toward instrument usage; empty cells
                // do not pull an instrument into the export.
                if (note.Note <= 0)
                {
                    continue;
                }

                // Out-of-range instrument values fold onto the nearest bound, so a value above the
                // bank size is counted as instrument MaxInstruments-1 and a negative one as 0.
                int sourceInstrumentId = Math.Clamp(note.Instrument, 0, InstrumentModel.MaxInstruments - 1);
                usageCounts.TryGetValue(sourceInstrumentId, out int count);
                usageCounts[sourceInstrumentId] = count + 1;
            }
        }

        return usageCounts;
    }

    private static Dictionary<int, int> CollectNoteUsageCounts()
    {
        // Seeding note 0 guarantees it has an entry and an offset even when no cell holds it, so
        // empty cells always resolve in the note table.
        Dictionary<int, int> usageCounts = new() { [0] = 1 };
        foreach (Segment segment in MusicData.Segments)
        {
            foreach (NoteData note in segment.Notes)
            {
                // Clamping to the period table keeps BuildNoteEntries' period lookup in range;
                // negative values count as note 0.
                int noteId = Math.Clamp(note.Note, 0, MusicData.AmigaPeriods.Length - 1);
                usageCounts.TryGetValue(noteId, out int count);
                usageCounts[noteId] = count + 1;
            }
        }

        return usageCounts;
    }

    private static IReadOnlyList<NoteEntry> BuildNoteEntries(Dictionary<int, int> noteUsageCounts)
    {
        List<int> ordered = noteUsageCounts.Keys
            .OrderByDescending(id => noteUsageCounts[id])
            .ThenBy(id => id)
            .ToList();

        List<NoteEntry> entries = new(ordered.Count);
        foreach (int noteId in ordered)
        {
            int period = MusicData.AmigaPeriods[noteId];
            // Falls back to a generated name when the name table is shorter than the period table.
            string noteName = noteId >= 0 && noteId < MusicData.NoteNames.Length ? MusicData.NoteNames[noteId] : $"Note{noteId}";
            int usageCount = noteUsageCounts[noteId];
            entries.Add(new NoteEntry(noteId, period, noteName, usageCount));
        }

        return entries;
    }

    private static IReadOnlyList<InstrumentEntry> BuildInstrumentEntries(
        Dictionary<int, int> instrumentUsageCounts,
        int silentUsageCount,
        out IReadOnlyDictionary<int, int> instrumentRemap)
    {
        // The copy keeps the silent weight out of the caller's usage counts, which are exported as
        // is.
        Dictionary<int, int> usageForSort = new(instrumentUsageCounts);
        if (silentUsageCount > 0)
        {
            usageForSort[SilentInstrumentId] = silentUsageCount;
        }

        // On equal counts the silent ID -1 sorts before every real ID: with 4 note-offs and
        // instrument 2 used 4 times, the silent instrument gets export index 0.
        List<int> orderedSourceIds = usageForSort.Keys
            .OrderByDescending(id => usageForSort[id])
            .ThenBy(id => id)
            .ToList();

        List<InstrumentEntry> instruments = new(orderedSourceIds.Count);
        Dictionary<int, int> mutableInstrumentRemap = new();

        int nextInstrumentIndex = 0;
        foreach (int sourceInstrumentId in orderedSourceIds)
        {
            if (sourceInstrumentId == SilentInstrumentId)
            {
                // The silent instrument is a fresh model with zero volume, no slides and its
                // waveform samples cleared to zero, so it sounds nothing whatever its waveform
                // type.
                InstrumentModel silentInstrument = new()
                {
                    Name = "Silent",
                    Volume = 0,
                    VolumeSlide = 0,
                    PitchSlide = 0,
                    WaveformType = WaveformType.Sine
                };
                Array.Clear(silentInstrument.Waveform, 0, silentInstrument.Waveform.Length);

                int count = usageForSort[SilentInstrumentId];
                instruments.Add(new InstrumentEntry(SilentInstrumentId, nextInstrumentIndex, silentInstrument, count));
                mutableInstrumentRemap[SilentInstrumentId] = nextInstrumentIndex;
                nextInstrumentIndex++;
                continue;
            }

            InstrumentModel instrument = InstrumentBank.GetInstrument(sourceInstrumentId);
            // Real IDs here always come from instrumentUsageCounts, so the 0 fallback only guards
            // the lookup.
            int usageCount = instrumentUsageCounts.TryGetValue(sourceInstrumentId, out int foundCount) ? foundCount : 0;

            instruments.Add(new InstrumentEntry(sourceInstrumentId, nextInstrumentIndex, instrument, usageCount));
            mutableInstrumentRemap[sourceInstrumentId] = nextInstrumentIndex;
            nextInstrumentIndex++;
        }

        instrumentRemap = mutableInstrumentRemap;
        return instruments;
    }

    private static IReadOnlyList<GenerationEntry> BuildGenerationEntries(
        IReadOnlyList<InstrumentEntry> instrumentEntries,
        out IReadOnlySet<WaveformType> usedArchetypes,
        out IReadOnlyDictionary<WaveformType, int> archetypeRemap)
    {
        List<GenerationEntry> entries = new(instrumentEntries.Count);
        HashSet<WaveformType> usedSet = [];

        foreach (InstrumentEntry entry in instrumentEntries)
        {
            InstrumentModel instrument = entry.Instrument;
            WaveformType primary = instrument.WaveformType;
            WaveformType secondary = instrument.SecondaryWaveformType;
            int mix = instrument.MixAmount;
            int periodMult = instrument.PeriodMultiplier;

            // Convert period multiplier to bit shift
            int shift = 0;
            int value = periodMult;
            while (value > 1)
            {
                value >>= 1;
                shift++;
            }

            usedSet.Add(primary);
            usedSet.Add(secondary);

            // The mix amount and the computed shift go in as the record's fourth and fifth values,
            // keyed by the instrument's export index.
            entries.Add(new GenerationEntry(entry.ExportIndex, primary, secondary, mix, shift));
        }

        usedArchetypes = usedSet;

        // Build sequential remap table
        var remap = new Dictionary<WaveformType, int>();
        // Archetype IDs are assigned in this fixed order, using only the types in use: if only Saw
        // and Sine are used, Sine gets 0 and Saw gets 1. Types outside these four get no remap
        // entry.
        var canonicalOrder = new[] { WaveformType.Sine, WaveformType.Square, WaveformType.Saw, WaveformType.Noise };
        int nextId = 0;
        foreach (var type in canonicalOrder)
        {
            if (usedSet.Contains(type))
            {
                remap[type] = nextId++;
            }
        }

        archetypeRemap = remap;
        return entries;
    }

    private static IReadOnlyDictionary<int, byte> BuildNoteOffsetMap(IReadOnlyList<NoteEntry> noteEntries)
    {
        Dictionary<int, byte> map = new(noteEntries.Count);
        for (int exportNoteIndex = 0; exportNoteIndex < noteEntries.Count; exportNoteIndex++)
        {
            // Maps each source note ID to its position in the sorted note list; that position is
            // the note word written into segment data.
            map[noteEntries[exportNoteIndex].NoteId] = (byte)exportNoteIndex;
        }

        return map;
    }

    private static IReadOnlyList<int[]> BuildChannelArrangements(
        IReadOnlyDictionary<int, int> segmentRemap)
    {
        List<int[]> channels = new(4);

        for (int channel = 0; channel < 4; channel++)
        {
            int[] remappedIndices = new int[MusicData.ArrangementLength];

            for (int arrangementIndex = 0; arrangementIndex < MusicData.ArrangementLength; arrangementIndex++)
            {
                int sourceSegmentIndex = MusicData.ChannelArrangements[channel].SegmentIndices[arrangementIndex];
                // Sources with no remap entry, which are out-of-range indices, become export
                // segment 0.
                remappedIndices[arrangementIndex] = segmentRemap.TryGetValue(sourceSegmentIndex, out int exportSegmentIndex)
                    ? exportSegmentIndex
                    : 0;
            }

            channels.Add(remappedIndices);
        }

        return channels;
    }

    private static int GetArrangementLengthShift(int arrangementLength)
    {
        // n & (n - 1) clears the lowest set bit, so it is zero only for powers of two; zero,
        // negative and other lengths give shift 0.
        if (arrangementLength <= 0 || (arrangementLength & (arrangementLength - 1)) != 0)
        {
            return 0;
        }

        int shift = 0;
        int value = arrangementLength;
        while (value > 1)
        {
            value >>= 1;
            shift++;
        }

        return shift;
    }

    /// <summary>
    /// Tries the exact ID first, so the silent ID -1 resolves. Otherwise it clamps and retries, and
    /// returns 0 if that also misses. For example, with 64 instruments, ID 99 retries as 63.
    /// </summary>
    private static ushort GetInstrumentOffsetWord(int instrumentId, IReadOnlyDictionary<int, int> instrumentRemap)
    {
        if (instrumentRemap.TryGetValue(instrumentId, out int exportInstrumentIndex))
        {
            return (ushort)exportInstrumentIndex;
        }

        int clampedInstrumentId = Math.Clamp(instrumentId, 0, InstrumentModel.MaxInstruments - 1);
        return (ushort)(instrumentRemap.TryGetValue(clampedInstrumentId, out int fallbackIndex) ? fallbackIndex : 0);
    }

    /// <summary>
    /// Unknown note IDs map to 0, the offset of the most-used note.
    /// </summary>
    private static ushort GetNoteTableOffsetWord(int noteId, IReadOnlyDictionary<int, byte> noteOffsets)
    {
        if (!noteOffsets.TryGetValue(noteId, out byte tableIndex))
        {
            return 0;
        }

        return tableIndex;
    }

    /// <summary>
    /// Produces unfolded per-channel data covering every arrangement position and row
    /// (two ushort words per cell: export instrument index, export note table index).
    /// </summary>
    public static IReadOnlyList<ushort[]> BuildUnfoldedChannelData(
        IReadOnlyDictionary<int, byte> noteOffsets,
        IReadOnlyDictionary<int, int> instrumentRemap)
    {
        // Each channel gets one cell per row of every arrangement slot, and twice that many words
        // because each cell takes two.
        int unfoldedLength = MusicData.ArrangementLength * MusicData.RowsPerSegment;
        List<ushort[]> channels = new(4);

        for (int channel = 0; channel < 4; channel++)
        {
            ushort[] data = new ushort[unfoldedLength * 2];

            int dataIndex = 0;
            for (int arrIndex = 0; arrIndex < MusicData.ArrangementLength; arrIndex++)
            {
                int segIndex = MusicData.ChannelArrangements[channel].SegmentIndices[arrIndex];
                // An out-of-range segment index plays a newly constructed Segment instead of
                // throwing.
                Segment segment = segIndex >= 0 && segIndex < MusicData.Segments.Count ? MusicData.Segments[segIndex] : new Segment();
                for (int row = 0; row < MusicData.RowsPerSegment; row++)
                {
                    NoteData note = segment.Notes[row];
                    // As in the segment table, a note-off plays the silent instrument and cells
                    // with note 0 get instrument word 0.
                    ushort instWord = note.Note == 0
                        ? (ushort)0
                        : GetInstrumentOffsetWord(note.IsNoteOff ? SilentInstrumentId : note.Instrument, instrumentRemap);
                    // Here the note word is always the looked-up offset of the cell's note value,
                    // including for note-offs.
                    ushort noteWord = GetNoteTableOffsetWord(note.Note, noteOffsets);

                    data[dataIndex++] = instWord;
                    data[dataIndex++] = noteWord;
                }
            }

            channels.Add(data);
        }

        return channels;
    }

    /// <summary>
    /// One row of the export note table: source note ID, its period, display name and cell count.
    /// </summary>
    public sealed record NoteEntry(int NoteId, int Period, string Name, int UsageCount);

    /// <summary>
    /// InstrumentId is the source bank ID, or -1 for the silent instrument; ExportIndex is its
    /// position in the sorted table.
    /// </summary>
    public sealed record InstrumentEntry(int InstrumentId, int ExportIndex, InstrumentModel Instrument, int UsageCount);

    public sealed record SegmentWordData(int SegmentIndex, ushort[] Words, int UsageCount);

    /// <summary>
    /// One waveform-generation row per exported instrument, in the same order as InstrumentEntries.
    /// </summary>
    public sealed record GenerationEntry(int ExportIndex, WaveformType Primary, WaveformType Secondary, int MixShift, int SecondaryShift);

    /// <summary>
    /// Bundles every table and map produced by Build; BuildUnfoldedChannelData can be called with
    /// its NoteOffsetMap and InstrumentRemapTable.
    /// </summary>
    public sealed record ExportData(
        IReadOnlyList<NoteEntry> NoteEntries,
        IReadOnlyDictionary<int, byte> NoteOffsetMap,
        IReadOnlyList<InstrumentEntry> InstrumentEntries,
        IReadOnlyDictionary<int, int> InstrumentRemapTable,
        IReadOnlyList<SegmentWordData> Segments,
        IReadOnlyDictionary<int, int> SegmentRemapTable,
        IReadOnlyList<int[]> ChannelArrangements,
        IReadOnlySet<int> UsedInstruments,
        IReadOnlyDictionary<int, int> InstrumentUsageCounts,
        IReadOnlyDictionary<int, int> SegmentUsageCounts,
        IReadOnlyDictionary<int, int> NoteUsageCounts,
        IReadOnlyList<(int OriginalIndex, int DuplicateOfOriginalIndex)> DeduplicatedSegments,
        int ArrangementLength,
        int ArrangementLengthShift,
        IReadOnlyList<GenerationEntry> GenerationEntries,
        IReadOnlySet<WaveformType> UsedArchetypes,
        IReadOnlyDictionary<WaveformType, int> ArchetypeRemapTable);
}
