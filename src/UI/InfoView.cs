/*
 * Draws an export statistics panel with three usage tables for notes, instruments and segments,
 * all built from ExportDataBuilder on every Draw call. Entries used exactly once are highlighted.
 * Hovering one shows where it sits in the tracker, and clicking it jumps the segment editor there.
 * UpdateStats stores the stats and clears the calculating flag, and MarkStale sets that flag
 * again. While the flag is set, or before any stats arrive, Draw shows only a placeholder message.
 * Update clears the hover state, DrawUsageTable refills it during Draw, and the end of Draw hands
 * it to the component's tooltip, so Update has to run before Draw each frame or a stale tooltip
 * would linger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Raylib_cs;
using TrickyTracker.Export;
using TrickyTracker.Input;
using TrickyTracker.Core;

namespace TrickyTracker.UI;

public class InfoView : UIComponent
{
    /// <summary>
    /// Stays null until UpdateStats is first called, and Draw shows the placeholder until then.
    /// Draw also reads TotalSegments from it.
    /// </summary>
    private ProjectStats? _stats;
    /// <summary>
    /// Set by MarkStale and cleared by UpdateStats. While it is true, Draw skips the tables.
    /// </summary>
    private bool _isCalculating;
    private const int HeaderHeight = 40;
    private const int LineHeight = 20;
    private const int SectionSpacing = 20;
    /// <summary>
    /// Hover state written by DrawUsageTable while drawing and wiped in Update. An empty tooltip
    /// string counts as no tooltip when Draw finishes.
    /// </summary>
    private string? _hoveredItemTooltip;
    private Rectangle _hoveredItemBounds = new Rectangle(0, 0, 0, 0);

    public InfoView()
    {
        RequestFocus();
    }

    public override void ProcessKeyboard()
    {
        if (Raylib.IsKeyPressed(KeyboardKey.Escape))
        {
            // Escape leaves this view and returns to the arrangement view.
            UIManager.ShowArrangement();
        }
    }

    public override void Update()
    {
        if (!Visible) return;
        base.Update();
        _hoveredItemTooltip = null;
        _hoveredItemBounds = new Rectangle(0, 0, 0, 0);
        // Clearing TooltipText here means a tooltip only appears when this frame's Draw finds a
        // hovered row again.
        TooltipText = null;
    }

    public void UpdateLayout(Rectangle bounds)
    {
        Bounds = bounds;
    }

    public void UpdateStats(ProjectStats stats)
    {
        _stats = stats;
        _isCalculating = false;
        // Storing new stats ends the calculating state and also asks UIManager to show
        // optimization hints.
        UIManager.ShowOptimizationHints();
    }

    public void MarkStale()
    {
        _isCalculating = true;
    }

    /// <summary>
    /// Draws one row per item at x, each 18 pixels high, and advances y through the ref parameter
    /// so the caller can continue below the table. A hovered row records its tooltip and bounds. A
    /// click is acted on only for single-use items, and the click is then consumed.
    /// </summary>
    private void DrawUsageTable(IEnumerable<UsageItem> items, float x, ref float y, float cellWidth, Func<UsageItem, (Color Background, Color Text)> getColors, Func<UsageItem, string>? getTooltip = null, Action<UsageItem>? onClickSingleUse = null)
    {
        foreach (UsageItem item in items)
        {
            (Color Background, Color Text) colors = getColors(item);
            Rectangle rect = new Rectangle(x, y, cellWidth, 18);
            Raylib.DrawRectangleRec(rect, colors.Background);
            Raylib.DrawRectangleLinesEx(rect, 1, UITheme.BorderColor);

            Vector2 mousePos = Raylib.GetMousePosition();
            if (Raylib.CheckCollisionPointRec(mousePos, rect))
            {
                if (getTooltip != null)
                {
                    _hoveredItemTooltip = getTooltip(item);
                    _hoveredItemBounds = rect;
                }
                // The click is skipped while UIManager blocks mouse input, so an overlay above the
                // panel does not trigger a jump.
                if (item.Usage == 1 && onClickSingleUse != null && Raylib.IsMouseButtonPressed(MouseButton.Left) && !UIManager.ShouldBlockMouseInput)
                {
                    onClickSingleUse(item);
                    UIManager.ConsumeMouseClick();
                }
            }

            Raylib.DrawTextEx(UITheme.DefaultFont, item.Name, new Vector2(x + 5, y + 2), 16, 1, colors.Text);
            // The count is right-padded to three characters, so 5 becomes "  5x". It is drawn
            // right-aligned with a 5 pixel margin.
            string countText = $"{item.Usage,3}x";
            Vector2 countSize = Raylib.MeasureTextEx(UITheme.DefaultFont, countText, 16, 1);
            Raylib.DrawTextEx(UITheme.DefaultFont, countText, new Vector2(x + cellWidth - countSize.X - 5, y + 2), 16, 1, colors.Text);
            // The 20 pixel step leaves a 2 pixel gap between the 18 pixel rows.
            y += 20;
        }
    }

    public override void Draw()
    {
        if (!Visible) return;
        if (_stats == null || _isCalculating)
        {
            RenderCalculatingMessage();
            return;
        }

        // Export data is rebuilt on every frame, so the tables follow edits even while _stats
        // stays the same.
        var exportData = ExportDataBuilder.Build();

        float padding = 15;
        float leftStartX = Bounds.X + padding;
        float rightStartX = Bounds.X + Bounds.Width - padding;
        float currentY = Bounds.Y + padding;

        // The width fits the longest name and the largest count. With no notes it falls back to
        // 100, and CalculateCellWidth's 170 minimum does not apply to that fallback.
        float noteCellWidth = exportData.NoteEntries.Any()
            ? CalculateCellWidth(exportData.NoteEntries.Select(n => n.Name), exportData.NoteEntries.Max(n => n.UsageCount))
            : 100;

        // Names are cut to 16 characters here, in the rows below and in GetInstrumentLocation, so
        // width, display and name matching all use the same text.
        float instrCellWidth = exportData.InstrumentEntries.Any()
            ? CalculateCellWidth(exportData.InstrumentEntries.Select(i => i.Instrument.Name.Length > 16 ? i.Instrument.Name.Substring(0, 16) : i.Instrument.Name), exportData.InstrumentEntries.Max(i => i.UsageCount))
            : 100;

        // The smaller of the two counts is used, so no label is made for a segment that no longer
        // exists in MusicData.
        int segmentCount = Math.Min(_stats.TotalSegments, MusicData.Segments.Count);
        var segLabels = Enumerable.Range(0, segmentCount).Select(i => $"Seg {i:00}");
        int maxSegCount = exportData.SegmentUsageCounts.Any() ? exportData.SegmentUsageCounts.Values.Max() : 0;
        float segCellWidth = CalculateCellWidth(segLabels, maxSegCount);
        // The segment column is right-aligned: its left edge sits one cell width in from the right
        // padding.
        rightStartX = rightStartX - segCellWidth;
        DrawTextCentered("Export Statistics", Bounds.X, currentY, Bounds.Width, UITheme.TextPrimary);
        currentY = currentY + HeaderHeight;
        DrawSeparator(currentY);
        currentY = currentY + SectionSpacing;

        // The left and right columns keep separate y cursors, so both start just under the
        // separator.
        float leftY = currentY;
        Raylib.DrawTextEx(UITheme.DefaultFont, "Notes:", new Vector2(leftStartX, leftY), 18, 1, UITheme.ArrangementHeaderText);
        leftY = leftY + 25;
        // Entries with NoteId 0 are left out. The rest are listed from most to least used.
        var noteUsageItems = exportData.NoteEntries
            .Where(n => n.NoteId != 0)
            .OrderByDescending(n => n.UsageCount)
            .Select(n => new UsageItem { Name = n.Name, Usage = n.UsageCount });
        DrawUsageTable(noteUsageItems, leftStartX, ref leftY, noteCellWidth,
            item => item.Usage == 1 ? (UITheme.ToastWarningBackground, UITheme.ToastText)
                : (UITheme.DialogTint, UITheme.TextColor),
            item => GetNoteTooltip(item, exportData),
            item => OnClickNoteItem(item, exportData));
        leftY = leftY + SectionSpacing;
        Raylib.DrawTextEx(UITheme.DefaultFont, "Instruments:", new Vector2(leftStartX, leftY), 18, 1, UITheme.ArrangementHeaderText);
        leftY = leftY + 25;
        var instrUsageItems = exportData.InstrumentEntries
            .OrderByDescending(i => i.UsageCount)
            .Select(i =>
            {
                string name = i.Instrument.Name.Length > 16 ? i.Instrument.Name.Substring(0, 16) : i.Instrument.Name;
                return new UsageItem { Name = name, Usage = i.UsageCount };
            });
        DrawUsageTable(instrUsageItems, leftStartX, ref leftY, instrCellWidth,
            item => item.Usage == 1 ? (UITheme.ToastWarningBackground, UITheme.ToastText)
                : (UITheme.DialogTint, UITheme.TextColor),
            item => GetInstrumentTooltip(item, exportData),
            item => OnClickInstrumentItem(item, exportData));

        float rightY = currentY;
        Raylib.DrawTextEx(UITheme.DefaultFont, "Segments:", new Vector2(rightStartX, rightY), 18, 1, UITheme.ArrangementHeaderText);
        rightY = rightY + 25;
        // Segments are ordered by usage count, highest first, then by index. Indices 0 through 6
        // stay listed even when their count is 0, and other segments only appear when used. For
        // example, an unused segment 3 shows dimmed, while an unused segment 9 is hidden.
        var segmentUsageItems = Enumerable.Range(0, segmentCount)
            .OrderByDescending(i => exportData.SegmentUsageCounts.GetValueOrDefault(i, 0))
            .ThenBy(i => i)
            .Select(i => new { Index = i, Count = exportData.SegmentUsageCounts.GetValueOrDefault(i, 0) })
            .Where(t => t.Index <= 0x06 || t.Count != 0)
            .Select(t => new UsageItem { Name = $"Seg {t.Index:00}", Usage = t.Count });
        DrawUsageTable(segmentUsageItems, rightStartX, ref rightY, segCellWidth,
            item => item.Usage switch
            {
                0 => (UITheme.ToastBackground, UITheme.TextDimmed),
                1 => (UITheme.ToastWarningBackground, UITheme.ToastText),
                _ => (UITheme.DialogTint, UITheme.TextColor)
            },
            item => GetSegmentTooltip(item),
            item => OnClickSegmentItem(item));
        
        // Set tooltip if hovering over an item
        if (!string.IsNullOrWhiteSpace(_hoveredItemTooltip))
        {
            TooltipText = _hoveredItemTooltip;
            UIManager.CurrentHover = this;
            // Bounds are only handed over when a row was actually hovered this frame.
            if (_hoveredItemBounds.Width > 0 && _hoveredItemBounds.Height > 0)
            {
                CustomTooltipBounds = _hoveredItemBounds;
            }
        }
        else
        {
            // TooltipText was already cleared in Update, so only the custom bounds need resetting
            // here.
            CustomTooltipBounds = null;
        }
    }

    /// <summary>
    /// Returns the widest label plus 10, plus the widest count text plus 10, with a minimum of 170.
    /// For example, a 60 pixel label and a 30 pixel count give 110, which is raised to 170.
    /// </summary>
    private static float CalculateCellWidth(IEnumerable<string> labels, int maxCount)
    {
        float maxLabelWidth = 0;
        foreach (string label in labels)
        {
            Vector2 size = Raylib.MeasureTextEx(UITheme.DefaultFont, label, 16, 1);
            if (size.X > maxLabelWidth) maxLabelWidth = size.X;
        }
        string countStr = $"{maxCount,3}x";
        Vector2 countSize = Raylib.MeasureTextEx(UITheme.DefaultFont, countStr, 16, 1);
        return Math.Max(170f, maxLabelWidth + 10 + countSize.X + 10);
    }

    private void RenderCalculatingMessage()
    {
        // The text is placed about half a line above the vertical middle so it looks centred.
        float y = Bounds.Y + Bounds.Height / 2;
        DrawTextCentered("Calculating statistics...", Bounds.X, y - 10, Bounds.Width, UITheme.TextColor);
    }

    private void DrawSeparator(float y)
    {
        float startX = Bounds.X + 10;
        float endX = Bounds.X + Bounds.Width - 10;
        Color separatorColor = Raylib.Fade(UITheme.BorderColor, 0.5f);
        Raylib.DrawLine((int)startX, (int)y, (int)endX, (int)y, separatorColor);
    }

    private static void DrawTextCentered(string text, float x, float y, float width, Color color)
    {
        float fontSize = 18;
        Vector2 size = Raylib.MeasureTextEx(UITheme.DefaultFont, text, fontSize, 1);
        // If the text is wider than the given width, textX ends up left of x.
        float textX = x + (width - size.X) / 2;
        Raylib.DrawTextEx(UITheme.DefaultFont, text, new Vector2(textX, y), fontSize, 1, color);
    }

    /// <summary>
    /// Returns null unless the item is used exactly once. Otherwise it scans segments in order for
    /// a non-empty note with the same display name, then channels 0 to 3 for the first arrangement
    /// column that plays that segment. The row is that column times RowsPerSegment plus the note's
    /// index, so column 2 and note 5 give 2 * RowsPerSegment + 5.
    /// </summary>
    private (int Row, int Col)? GetNoteLocation(UsageItem item, ExportDataBuilder.ExportData exportData)
    {
        if (item.Usage != 1) return null;
        for (int segIndex = 0; segIndex < MusicData.Segments.Count; segIndex++)
        {
            Segment segment = MusicData.Segments[segIndex];
            for (int noteIndex = 0; noteIndex < segment.Notes.Length; noteIndex++)
            {
                NoteData note = segment.Notes[noteIndex];
                // A Note value of 0 is an empty cell and is never matched.
                if (note.Note > 0)
                {
                    string noteName = MusicData.NoteNames[note.Note];
                    if (noteName == item.Name)
                    {
                        // If no channel plays this segment, the scan moves on to later notes and
                        // segments instead of returning.
                        for (int ch = 0; ch < 4; ch++)
                        {
                            ChannelArrangement? arr = MusicData.ChannelArrangements[ch];
                            if (arr == null) continue;
                            for (int colIndex = 0; colIndex < arr.SegmentIndices.Length; colIndex++)
                            {
                                if (arr.SegmentIndices[colIndex] == segIndex)
                                {
                                    int row = colIndex * MusicData.RowsPerSegment + noteIndex;
                                    return (Row: row, Col: ch);
                                }
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    private string GetNoteTooltip(UsageItem item, ExportDataBuilder.ExportData exportData)
    {
        var location = GetNoteLocation(item, exportData);
        if (!location.HasValue) return string.Empty;
        int row = location.Value.Row;
        int col = location.Value.Col;
        // The column is shown 1-based, while the row is shown as computed.
        return $"{item.Name} only used once\nIn row {row} col {col + 1}";
    }

    private void OnClickNoteItem(UsageItem item, ExportDataBuilder.ExportData exportData)
    {
        var location = GetNoteLocation(item, exportData);
        if (!location.HasValue) return;
        // Moves the segment editor to the found cell and switches input to segment editing. With
        // no location, nothing happens.
        TrickyTracker.Editing.SegmentEditor.JumpToTrackerPosition(location.Value.Row, location.Value.Col);
        InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
    }

    /// <summary>
    /// Works the same way as GetNoteLocation, but matches the note's instrument name, cut to 16
    /// characters like the table labels.
    /// </summary>
    private (int Row, int Col)? GetInstrumentLocation(UsageItem item, ExportDataBuilder.ExportData exportData)
    {
        if (item.Usage != 1) return null;
        for (int segIndex = 0; segIndex < MusicData.Segments.Count; segIndex++)
        {
            Segment segment = MusicData.Segments[segIndex];
            for (int noteIndex = 0; noteIndex < segment.Notes.Length; noteIndex++)
            {
                NoteData note = segment.Notes[noteIndex];
                // Notes hold bank slots 0..7; empty cells and other values never produce a
                // location.
                if (note.Note > 0 && note.Instrument >= 0 && note.Instrument < InstrumentModel.MaxInstruments)
                {
                    // A slot with no instrument returns null and is passed over.
                    InstrumentModel? instrument = InstrumentBank.GetInstrument(note.Instrument);
                    if (instrument != null)
                    {
                        string instrName = instrument.Name.Length > 16 ? instrument.Name.Substring(0, 16) : instrument.Name;
                        if (instrName == item.Name)
                        {
                            for (int ch = 0; ch < 4; ch++)
                            {
                                ChannelArrangement? arr = MusicData.ChannelArrangements[ch];
                                if (arr == null) continue;
                                for (int colIndex = 0; colIndex < arr.SegmentIndices.Length; colIndex++)
                                {
                                    if (arr.SegmentIndices[colIndex] == segIndex)
                                    {
                                        int row = colIndex * MusicData.RowsPerSegment + noteIndex;
                                        return (Row: row, Col: ch);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return null;
    }

    private string GetInstrumentTooltip(UsageItem item, ExportDataBuilder.ExportData exportData)
    {
        var location = GetInstrumentLocation(item, exportData);
        if (!location.HasValue) return string.Empty;
        int row = location.Value.Row;
        int col = location.Value.Col;
        return $"{item.Name} only used once\nIn row {row} col {col + 1}";
    }

    private void OnClickInstrumentItem(UsageItem item, ExportDataBuilder.ExportData exportData)
    {
        var location = GetInstrumentLocation(item, exportData);
        if (!location.HasValue) return;
        TrickyTracker.Editing.SegmentEditor.JumpToTrackerPosition(location.Value.Row, location.Value.Col);
        InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
    }

    private (int Row, int Col)? GetSegmentLocation(UsageItem item)
    {
        if (item.Usage != 1) return null;
        // Drops the four-character "Seg " prefix, so "Seg 07" parses to 7.
        string segmentName = item.Name.Substring(4);
        if (!int.TryParse(segmentName, out int segIndex)) return null;
        for (int ch = 0; ch < 4; ch++)
        {
            ChannelArrangement? arr = MusicData.ChannelArrangements[ch];
            if (arr == null) continue;
            for (int colIndex = 0; colIndex < arr.SegmentIndices.Length; colIndex++)
            {
                if (arr.SegmentIndices[colIndex] == segIndex)
                {
                    // Points at the first row of the segment's first arrangement column, scanning
                    // channels 0 to 3.
                    int row = colIndex * MusicData.RowsPerSegment;
                    return (Row: row, Col: ch);
                }
            }
        }
        return null;
    }

    private string GetSegmentTooltip(UsageItem item)
    {
        var location = GetSegmentLocation(item);
        if (!location.HasValue) return string.Empty;
        int row = location.Value.Row;
        int col = location.Value.Col;
        return $"{item.Name} only used once\nIn row {row} col {col + 1}";
    }

    private void OnClickSegmentItem(UsageItem item)
    {
        var location = GetSegmentLocation(item);
        if (!location.HasValue) return;
        TrickyTracker.Editing.SegmentEditor.JumpToTrackerPosition(location.Value.Row, location.Value.Col);
        InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
    }

    /// <summary>
    /// One table row: the display text and how many times it is used, which decides its colour and
    /// whether it can be clicked.
    /// </summary>
    private struct UsageItem
    {
        public string Name;
        public int Usage;
    }
}
