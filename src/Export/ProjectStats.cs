/*
 * Summarizes the current project's export size and usage. Calculate builds the export data once
 * through ExportDataBuilder, derives byte counts from fixed per-entry sizes, scans
 * MusicData.Segments for the last slot that holds notes or is referenced, and packs the results
 * into an init-only stats object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrickyTracker.Core;

namespace TrickyTracker.Export;

public sealed class ProjectStats
{
    public int TotalSegments { get; init; }       // Total segment slots (up to last non-empty)
    public int UsedSegments { get; init; }        // Segments referenced by arrangement
    public int UniqueSegments { get; init; }      // After deduplication
    /// <summary>
    /// Counts referenced segments that were folded into an identical one; e.g. 10 used and 7 unique
    /// gives 3.
    /// </summary>
    public int DeduplicatedCount => UsedSegments - UniqueSegments;

    public int ArrangementBytes { get; init; }
    public int SegmentDataBytes { get; init; }
    public int TotalRawBytes => ArrangementBytes + SegmentDataBytes;
    /// <summary>
    /// Calculate never sets this, so it stays null there.
    /// </summary>
    public int? EstimatedCompressedBytes { get; init; }

    public int UsedInstruments { get; init; }
    public int UsedNotes { get; init; }

    public IReadOnlyList<(int Duplicate, int Canonical)> Deduplications { get; init; } = [];

    /// <summary>Calculate stats from the current project state.</summary>
    public static ProjectStats Calculate()
    {
        var data = ExportDataBuilder.Build();

        // Four bytes per arrangement entry and 64 per unique segment; e.g. length 16 gives 64
        // bytes.
        var arrangementBytes = data.ArrangementLength * 4;
        var segmentDataBytes = data.Segments.Count * 64;

        var usedSegments = new HashSet<int>(data.SegmentUsageCounts.Keys);
        int lastNonEmpty = -1;

        for (int i = 0; i < MusicData.Segments.Count; i++)
        {
            var seg = MusicData.Segments[i];
            bool isNonEmpty = false;
            foreach (var n in seg.Notes)
            {
                // A note-off or any note value above zero marks the slot as non-empty.
                if (n.IsNoteOff || n.Note > 0) { isNonEmpty = true; break; }
            }
            
            if (isNonEmpty || usedSegments.Contains(i))
            {
                lastNonEmpty = i;
            }
        }

        // A project with every slot empty still reports one slot; e.g. last index 4 gives 5.
        int totalSegments = lastNonEmpty >= 0 ? lastNonEmpty + 1 : 1;

        return new ProjectStats
        {
            TotalSegments = totalSegments,
            UsedSegments = data.SegmentUsageCounts.Count,
            UniqueSegments = data.Segments.Count,
            ArrangementBytes = arrangementBytes,
            SegmentDataBytes = segmentDataBytes,
            Deduplications = data.DeduplicatedSegments,
            UsedInstruments = data.UsedInstruments.Count,
            UsedNotes = data.NoteUsageCounts.Count
        };
    }
}
