using System;
using System.Numerics;
using Raylib_cs;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.Input;

namespace TrickyTracker.UI;

/// <summary>
/// UI component for viewing and editing arrangement sequences
/// </summary>
public class ArrangementView : UIComponent
{
    private readonly UILabel _titleLabel;

    // Scrolling
    private int _scrollOffset = 0;
    private bool _manualScrollActive = false;

    // Highlight animation
    private int? _movedRowPosition = null;      // Which position to highlight
    private float _moveHighlightIntensity = 0f; // 1.0 = full highlight, 0.0 = none
    private const float MoveHighlightDuration = 0.6f;

    /// <summary>
    /// Cell width comes from the panel width on every use, so the grid keeps filling the panel when
    /// the window is resized.
    /// </summary>
    private float CellWidth => CalculateCellWidth();
    private float CellHeight => 22 * ConfigManager.GetFontScale();
    private float HeaderHeight => 30 * ConfigManager.GetFontScale();
    private float MarginLeft => 40 * ConfigManager.GetFontScale();
    /// <summary>
    /// Example at font scale 1 and a panel 600 wide: 600 - 40 - 180 - 20 = 360, split over 4
    /// channels gives 90 per cell. The 30 floor keeps cells usable in very narrow panels.
    /// </summary>
    private float CalculateCellWidth()
    {
        // 180 covers the per-row button strip: 44 + 44 + 4 * 20 for the buttons plus 5 gaps of 2
        // gives 178.
        const float fixedRowButtonsWidth = 180;
        const float fixedMargin = 20;
        const int channels = 4;

        float availableWidth = Bounds.Width - MarginLeft - fixedRowButtonsWidth - fixedMargin;
        return Math.Max(availableWidth / channels, 30f);
    }
    private int _maxVisibleRows = 1;

    public ArrangementView()
    {
        _titleLabel = new UILabel("Arrangement", 20, UITheme.TextPrimary);
        AddChild(_titleLabel);

        // Subscribe to row change events
        ArrangementEditor.RowChanged += OnRowChanged;
    }

    /// <summary>
    /// Only the bounds and title are set here; cell sizes are recomputed from Bounds on every use,
    /// so a resize needs no other step.
    /// </summary>
    public void UpdateLayout(Rectangle bounds)
    {
        Bounds = bounds;

        // Scale title label with fonts
        _titleLabel.Bounds = new Rectangle(bounds.X + 10, bounds.Y + 10, 200f, 30f);
    }

    /// <summary>
    /// Only MoveUp and MoveDown start the flash; startPos is taken as the row to highlight, and
    /// other operations leave any running flash alone.
    /// </summary>
    private void OnRowChanged(int startPos, int endPos, ArrangementEditor.RowOperation operation)
    {
        if (operation == ArrangementEditor.RowOperation.MoveUp ||
            operation == ArrangementEditor.RowOperation.MoveDown)
        {
            _movedRowPosition = startPos;
            _moveHighlightIntensity = 1.0f;
        }
    }

    public override void Update()
    {
        if (!Visible) return;

        base.Update();

        // Animate highlight fade
        if (_moveHighlightIntensity > 0f)
        {
            // Each frame lowers the intensity by frameTime / 0.6, so a full flash fades in about
            // 0.6 seconds whatever the frame rate. At 60 fps that is about 0.028 per frame.
            _moveHighlightIntensity -= Raylib.GetFrameTime() / MoveHighlightDuration;
            if (_moveHighlightIntensity < 0f)
            {
                _moveHighlightIntensity = 0f;
                // Clearing the position when the fade ends keeps a later flash from lighting up a
                // row left over from an older move.
                _movedRowPosition = null;
            }
        }

        // Mouse click handling
        bool mouseOverArrangement = Raylib.CheckCollisionPointRec(
            Raylib.GetMousePosition(), Bounds);

        if (mouseOverArrangement && Raylib.IsMouseButtonPressed(MouseButton.Left)
            && !UIManager.ShouldBlockMouseInput)
        {
            var mouse = Raylib.GetMousePosition();
            int? hitRow = HitTestRowNumber(mouse);

            if (hitRow.HasValue)
            {
                // A click on a row number jumps the segment editor to that arrangement row and
                // switches to segment editing.
                SegmentEditor.JumpToArrangement(hitRow.Value);
                InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
                UIManager.ConsumeMouseClick();
                // The early return skips the rest of Update for this frame, so the mode set above
                // is not changed by the later code in the same frame.
                return;
            }
            else
            {
                // A click anywhere else in the panel, including the cells and buttons, puts the
                // editor into arrangement mode.
                InputManager.CurrentMode = InputManager.EditorMode.ArrangementEdit;
            }
        }

        // Update header label color based on mode
        _titleLabel.Color = (InputManager.CurrentMode == InputManager.EditorMode.ArrangementEdit) ?
            UITheme.ArrangementHeaderText : UITheme.TextPrimary;

        // Calculate visible rows
        _maxVisibleRows = Math.Max(1, (int)((Bounds.Height - HeaderHeight - 40) / CellHeight));

        // Handle mouse wheel scrolling
        if (MusicData.ArrangementLength > _maxVisibleRows)
        {
            // Check if mouse is over the arrangement view
            bool mouseOverView = Raylib.CheckCollisionPointRec(
                Raylib.GetMousePosition(), Bounds);

            if (mouseOverView)
            {
                float wheelMove = Raylib.GetMouseWheelMove();
                if (Math.Abs(wheelMove) > 0.01f)
                {
                    // Scroll by arrow key increment (1 row per notch)
                    _scrollOffset -= (int)wheelMove;

                    // Clamp to valid range
                    int maxScroll = MusicData.ArrangementLength - _maxVisibleRows;
                    // Example: 30 rows with 15 visible gives maxScroll 15, so the first shown row
                    // stays between 0 and 15 and the last row is drawn at the bottom. A positive
                    // wheel value scrolls up because it is subtracted.
                    _scrollOffset = Math.Clamp(_scrollOffset, 0, maxScroll);

                    // Enable manual scrolling
                    _manualScrollActive = true;
                }
            }
        }
        else
        {
            // All rows fit - reset scroll and manual flag
            _scrollOffset = 0;
            // With every row on screen there is nothing to scroll, so a stale offset or manual
            // flag cannot hide rows after the arrangement shrinks.
            _manualScrollActive = false;
        }

        // Auto-scroll logic: follow playback (resets manual scroll),
        // otherwise only if no manual scrolling has occurred
        if (AudioEngine.IsPlaying)
        {
            // While playing, the playhead always wins: any manual wheel scroll is dropped so the
            // view keeps following playback.
            EnsureRowVisible(AudioEngine.CurrentArrangementPosition);
            _manualScrollActive = false;
        }
        else if (!_manualScrollActive)
        {
            // Normal auto-scroll when not playing and no manual scrolling
            EnsureRowVisible(ArrangementEditor.CurrentPosition);
        }

        // Reset manual scroll flag if user uses arrow keys
        if (InputManager.CurrentMode == InputManager.EditorMode.ArrangementEdit &&
            (Raylib.IsKeyPressed(KeyboardKey.Up) || Raylib.IsKeyPressed(KeyboardKey.Down) ||
             Raylib.IsKeyPressed(KeyboardKey.Left) || Raylib.IsKeyPressed(KeyboardKey.Right)))
        {
            // Arrow keys move the edit cursor, so following the cursor again takes over from the
            // manual wheel position on the next frame.
            _manualScrollActive = false;
        }
    }

    public override void Draw()
    {
        if (!Visible) return;

        // Background (with flash blend if mode is arrangement edit)
        Color bgColor = GetFlashBlendedColor(UITheme.BackgroundColor, UITheme.ArrangementRowSelected);
        // The background blends toward the selected-row color through the base class flash helper.
        Raylib.DrawRectangleRec(Bounds, bgColor);
        Raylib.DrawRectangleLinesEx(Bounds, 1, UITheme.TextSecondary);

        // Draw title
        base.Draw();

        // Draw selection count if any
        if (ArrangementEditor.HasSelection)
        {
            string selectionInfo = $"[{ArrangementEditor.SelectionLength} rows selected]";
            Vector2 selSize = Raylib.MeasureTextEx(UITheme.DefaultFont, selectionInfo, UITheme.ScaleFont(15f), 1f);
            var selPos = new Vector2(
                Bounds.X + Bounds.Width - selSize.X - 10,
                Bounds.Y + 12);
            Raylib.DrawTextEx(UITheme.DefaultFont, selectionInfo, selPos, UITheme.ScaleFont(15f), 1f, UITheme.TextSecondary);
        }

        // Setup scissor mode to clip arrangement grid to visible area
        Raylib.BeginScissorMode(
            (int)Bounds.X,
            (int)Bounds.Y,
            (int)Bounds.Width,
            (int)Bounds.Height);

        // Draw arrangement grid (4 channels)
        int lastArrangementRowY = DrawArrangementGrid();

        // Restore scissor mode
        Raylib.EndScissorMode();

        // Draw add-row button below arrangement grid
        DrawAddRowButton(lastArrangementRowY);

        // Draw pacing table below arrangement
        DrawPacingGrid(lastArrangementRowY + 150);
    }

    private void DrawAddRowButton(int y)
    {
        const int btnWidth = 100;
        const int btnHeight = 25;
        int x = (int)(Bounds.X + (Bounds.Width - btnWidth) / 2);
        var btnRect = new Rectangle(x, y, btnWidth, btnHeight);

        bool btnHovered = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), btnRect);
        Color btnBg = btnHovered ? UITheme.ToolbarButtonHovered : UITheme.ToolbarButtonDefault;

        Raylib.DrawRectangleRounded(btnRect, 0.3f, 4, btnBg);
        Raylib.DrawRectangleRoundedLines(btnRect, 0.3f, 4, UITheme.BorderColor);

        const string btnText = "Add Row";
        Vector2 textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, btnText, UITheme.ScaleFont(16f), 1f);
        var textPos = new Vector2(
            x + (btnWidth - textSize.X) * 0.5f,
            y + (btnHeight - textSize.Y) * 0.5f);
        Raylib.DrawTextEx(UITheme.DefaultFont, btnText, textPos, UITheme.ScaleFont(16f), 1f, UITheme.TextPrimary);

        if (btnHovered && !UIManager.ShouldBlockMouseInput && Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            // Inserting at ArrangementLength appends the new row after the last one.
            ArrangementEditor.InsertRow(MusicData.ArrangementLength);
            Console.WriteLine("clicked add row");
            UIManager.ConsumeMouseClick();
        }

        if (btnHovered)
        {
            UIManager.CurrentHover = this;
            TooltipText = "Add row to arrangement";
            CustomTooltipBounds = btnRect;
        }
    }

    private int DrawArrangementGrid()
    {
        // Calculate current cell dimensions based on window width
        int startX = (int)Bounds.X + (int)MarginLeft;
        int startY = (int)Bounds.Y + (int)HeaderHeight;

        // Draw column headers (Ch1-Ch4)
        for (int ch = 0; ch < 4; ch++)
        {
            int x = startX + ch * (int)CellWidth;
            int y = startY - 20;

            var pos = new Vector2(x + 9, y);  // Center text in column
            string text = $"Ch{ch + 1}";
            Raylib.DrawTextEx(UITheme.DefaultFont, text, pos, UITheme.ScaleFont(15f), 1f, UITheme.TextSecondary);
        }

        // Draw visible rows only (based on scroll offset)
        int endRow = Math.Min(_scrollOffset + _maxVisibleRows, MusicData.ArrangementLength);
        // Stays 0 if no rows are drawn, so the button and pacing table then move toward the top of
        // the window.
        int lastRowY = 0;  // Track last drawn row for button positioning

        for (int row = _scrollOffset; row < endRow; row++)
        {
            int drawIndex = row - _scrollOffset;  // Position in visible area
            // groupIndex counts the group boundaries from the first visible row, so each group of
            // four gets an extra 6 pixels below it. HitTestRowNumber and DrawSelectionOutline use
            // the same formula so clicks and outlines line up with the drawn rows.
            int groupIndex = row / 4 - _scrollOffset / 4;  // Which group of 4

            // Extra 6px gap after every 4th row creates visual grouping
            int y = startY + drawIndex * (int)CellHeight + groupIndex * 6;
            // The extra 10 pixels leave space between the last row and the add-row button.
            lastRowY = y + (int)CellHeight + 10;  // Track bottom of this row

            bool isPlaybackRow = AudioEngine.IsPlaying && (row == AudioEngine.CurrentArrangementPosition);
            DrawArrangementRow(row, y, startX, isPlaybackRow);
        }

        // Draw green selection outline (property of ArrangementEditor)
        if (ArrangementEditor.HasSelection)
        {
            DrawSelectionOutline(startX, startY, _scrollOffset);
        }

        return lastRowY;
    }

    private void DrawSelectionOutline(int startX, int startY, int scrollOffset)
    {
        int selStart = ArrangementEditor.SelectionStart;
        int selEnd = ArrangementEditor.SelectionEnd;

        // Check visibility - skip if entirely off-screen
        if (selEnd < scrollOffset || selStart >= scrollOffset + _maxVisibleRows)
        {
            // The selection is skipped only when it lies fully above or fully below the visible
            // rows. A partly visible selection is clipped below.
            return;  // Selection entirely off-screen
        }

        // Mint green color (distinct from red edit cursor and blue playhead)
        Color selectionColor = UITheme.ArrangementSelectionBorder;

        // Clamp selection bounds to visible range
        int visibleStart = Math.Max(selStart, scrollOffset);
        // The bottom edge is clamped to the last visible row, so an outline never reaches rows
        // past the panel. For example, scroll 10 with 15 visible rows caps it at row 24.
        int visibleEnd = Math.Min(selEnd, scrollOffset + _maxVisibleRows - 1);

        // Convert to visible row indices
        int startRow = visibleStart - scrollOffset;
        int endRow = visibleEnd - scrollOffset;

        // Calculate group offsets
        int startGroup = visibleStart / 4 - scrollOffset / 4;
        int endGroup = visibleEnd / 4 - scrollOffset / 4;

        // Y positions (adjust for scroll and groups)
        int topY = startY + startRow * (int)CellHeight + startGroup * 6;
        // The bottom edge is the top of the last selected row plus one cell height, so the outline
        // fully encloses that row.
        int bottomY = startY + endRow * (int)CellHeight + endGroup * 6 + (int)CellHeight;

        // X positions (full channel width)
        int left = startX;
        int width = (int)CellWidth * 4;
        int height = bottomY - topY;

        // Draw selection rectangle
        Raylib.DrawRectangleLinesEx(
            new Rectangle(left, topY, width, height),
            3,
            selectionColor
        );
    }

    private void DrawArrangementRow(int position, int y, int startX, bool isPlayheadRow)
    {
        // Row number with color coding
        DrawRowNumber(position, y, isPlayheadRow);

        // Channel cells (highlight if matches current channel)
        for (int channel = 0; channel < 4; channel++)
        {
            DrawArrangementCell(position, channel, y, startX + channel * (int)CellWidth, isPlayheadRow);
        }

        // Buttons: Copy, Paste, Insert, Delete, Up, Down
        DrawRowButtons(position, y, startX, (int)CellWidth);
    }

    private void DrawRowNumber(int position, int y, bool isPlayheadRow)
    {
        // Cursor row: any row that differs from playhead row but matches edit cursor (when stopped)
        bool isCursorRow = !AudioEngine.IsPlaying &&
                           InputManager.CurrentMode == InputManager.EditorMode.SegmentEdit &&
                           position == ArrangementEditor.CurrentPosition;

        var numPos = new Vector2((int)Bounds.X + 10, y + 4);

        // Color coding: Red = cursor, Blue = playing, Gray = inactive
        Color textColor;
        if (isPlayheadRow)
        {
            textColor = UITheme.ArrangementRowPlaying; // Blue (playhead)
        }
        else if (isCursorRow)
        {
            textColor = UITheme.ArrangementEditCursorRowNumber; // Red (edit cursor)
        }
        else
        {
            textColor = UITheme.TextSecondary; // Gray (inactive)
        }

        Raylib.DrawTextEx(UITheme.DefaultFont, $"{position:D2}", numPos, UITheme.ScaleFont(15f), 1f, textColor);
    }

    private void DrawArrangementCell(int position, int channel, int y, int x, bool isPlayheadRow)
    {
        int segmentIndex = ArrangementEditor.GetSegmentIndex(channel, position);
        bool isArrangementCursor = InputManager.CurrentMode == InputManager.EditorMode.ArrangementEdit &&
                      channel == ArrangementEditor.CurrentChannel &&
                      position == ArrangementEditor.CurrentPosition;
        // SelectionStart and SelectionEnd are both inclusive, matching the outline drawn in
        // DrawSelectionOutline.
        bool isInSelection = ArrangementEditor.HasSelection && position >= ArrangementEditor.SelectionStart && position <= ArrangementEditor.SelectionEnd;

        // Segment matching logic: check if this segment will play next in edit mode
        bool isMatchingSegment = false;
        // In segment mode, every cell holding the same segment number as the one being edited gets
        // gold text. This includes cells in other channels and other rows.
        if (InputManager.CurrentMode == InputManager.EditorMode.SegmentEdit)
        {
            // Find what segment the SegmentEditor is currently editing
            int editingChannel = SegmentEditor.CurrentChannel;
            int editingArrangementPos = ArrangementEditor.CurrentPosition;
            int editingSegmentIndex = ArrangementEditor.GetSegmentIndex(editingChannel, editingArrangementPos);

            // Check if this cell matches the editing segment
            isMatchingSegment = (segmentIndex == editingSegmentIndex);
        }

        // Alternating row background color (white pinstripe effect)
        bool isEvenRow = (position % 2 == 0);
        Color bgColor = isEvenRow ? UITheme.ArrangementRowBg : UITheme.ArrangementRowBgAlt;

        // Add additional shading to the second half of each group of 4 rows for stronger visual grouping
        bool isSecondHalfOfGroup = (position % 4 >= 2);
        if (isSecondHalfOfGroup)
        {
            bgColor = new Color(
                (byte)Math.Max(0, bgColor.R - 8),
                (byte)Math.Max(0, bgColor.G - 8),
                (byte)Math.Max(0, bgColor.B - 8),
                bgColor.A
            );
        }

        // Highlight current playback row, override over pinstripe
        if (isPlayheadRow)
        {
            bgColor = UITheme.ArrangementRowPlaying;
        }

        // Tint selection row with silvery-white
        if (isInSelection && !isArrangementCursor)
        {
            Color selectionTint = UITheme.ArrangementSelectionTint;
            bgColor = Color.Lerp(bgColor, selectionTint, 0.5f);
        }

        // Flash animation for moved rows
        if (_movedRowPosition == position && _moveHighlightIntensity > 0f && !isArrangementCursor)
        {
            Color flashColor = UITheme.FlashWhite;
            const float Intensity = .7f;
            // The flash peaks at a 70% blend and fades with the animation intensity.
            bgColor = Color.Lerp(bgColor, flashColor, _moveHighlightIntensity * Intensity);
        }

        // Override background if this is the cursor (takes highest priority)
        Color finalBgColor = isArrangementCursor ? UITheme.ArrangementRowSelected : bgColor;

        Color textColor = isArrangementCursor ? UITheme.TextPrimary : UITheme.GridText;

        // Apply segment matching highlight (overrides text color only)
        if (isMatchingSegment && !isArrangementCursor)
        {
            // Golden text for matching segment
            textColor = UITheme.ArrangementMatchingSegment;
        }

        var rect = new Rectangle(x, y, (int)CellWidth, (int)CellHeight);
        bool mouseOver = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), rect);

        // Hover shading shows even when input is blocked, but clicks are only handled when the
        // mouse is not blocked.
        if (mouseOver && !UIManager.ShouldBlockMouseInput)
        {
            finalBgColor = Color.Lerp(finalBgColor, UITheme.ToolbarButtonHovered, 0.3f);
            HandleCellMouseInput(channel, position, ref segmentIndex);
        }
        else if (mouseOver)
        {
            finalBgColor = Color.Lerp(finalBgColor, UITheme.ToolbarButtonHovered, 0.3f);
        }

        Raylib.DrawRectangle(x, y, (int)CellWidth, (int)CellHeight, finalBgColor);
        Raylib.DrawRectangleLines(x, y, (int)CellWidth, (int)CellHeight, UITheme.BorderColor);

        // Draw 2px red border around arrangement cursor cell (edit mode only)
        if (isArrangementCursor && InputManager.CurrentMode == InputManager.EditorMode.ArrangementEdit)
        {
            Raylib.DrawRectangleLinesEx(
                new Rectangle(x, y, (int)CellWidth, (int)CellHeight),
                2,
                UITheme.ArrangementHeaderText
            );
        }

        string text = $"{segmentIndex:D2}";
        Vector2 textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, text, UITheme.ScaleFont(17f), 1f);
        var textPos = new Vector2(
            x + ((int)CellWidth - textSize.X) / 2f,
            y + 3
        );

        Raylib.DrawTextEx(UITheme.DefaultFont, text, textPos, UITheme.ScaleFont(17f), 1f, textColor);
    }

    private static void HandleCellMouseInput(int channel, int position, ref int segmentIndex)
    {
        // This must match isArrangementCursor in DrawArrangementCell. A click on the cell under
        // the cursor changes its value; a click on any other cell only moves the cursor.
        bool isCursorCell = InputManager.CurrentMode == InputManager.EditorMode.ArrangementEdit &&
                             channel == ArrangementEditor.CurrentChannel &&
                             position == ArrangementEditor.CurrentPosition;

        // Mouse click handling
        if (Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            if (isCursorCell)
            {
                // Cursor click: edit segment
                int nextSegment = MusicData.GetAdjacentSegmentIndex(segmentIndex, 1);  // Next valid
                // The segment is written only if the next valid index differs, so a click with no
                // other segment to step to changes nothing.
                if (nextSegment != segmentIndex)
                {
                    MusicData.SetArrangementSegmentIndex(channel, position, nextSegment);
                }
            }
            else
            {
                // Non-cursor click: move edit cursor
                ArrangementEditor.CurrentChannel = channel;
                ArrangementEditor.CurrentPosition = position;
            }
        }
        else if (Raylib.IsMouseButtonPressed(MouseButton.Right))
        {
            if (isCursorCell)
            {
                // Cursor right-click: edit previous
                int prevSegment = MusicData.GetAdjacentSegmentIndex(segmentIndex, -1);  // Prev valid
                // Right-click writes the previous valid index without checking first whether it
                // differs.
                MusicData.SetArrangementSegmentIndex(channel, position, prevSegment);
            }
            else
            {
                // Non-cursor right-click: also move cursor
                ArrangementEditor.CurrentChannel = channel;
                ArrangementEditor.CurrentPosition = position;
            }
        }
    }

    /// <summary>
    /// Keeps the target row out of the top and bottom thirds of the view when it can. Example: 12
    /// visible rows give a threshold of 4. With offset 0, rows 4 to 7 need no scroll. Target row 20
    /// gives ceil(20 - 7) = 13, clamped to maxScroll.
    /// </summary>
    private void EnsureRowVisible(int targetRow)
    {
        if (MusicData.ArrangementLength <= _maxVisibleRows)
        {
            _scrollOffset = 0;
            return;
        }

        int maxScroll = Math.Max(0, MusicData.ArrangementLength - _maxVisibleRows);
        // The floor of 1 keeps a margin even when only one or two rows fit.
        float scrollThreshold = Math.Max(1, _maxVisibleRows / 3f);
        float visibleStart = _scrollOffset + scrollThreshold;
        float visibleEnd = _scrollOffset + _maxVisibleRows - scrollThreshold - 1;

        // If target is too far above, scroll up (target appears at threshold position)
        if (targetRow < visibleStart)
        {
            // Scrolls so the target lands at the threshold distance from the top. Near the start
            // this goes negative and is clamped to 0.
            int newScroll = (int)Math.Floor(targetRow - scrollThreshold);
            _scrollOffset = Math.Clamp(newScroll, 0, maxScroll);
        }
        // If target is too far below, scroll down (target appears above bottom threshold)
        else if (targetRow > visibleEnd)
        {
            // Calculate scroll to put target one threshold row from bottom
            int newScroll = (int)Math.Ceiling(targetRow - (_maxVisibleRows - scrollThreshold - 1));
            _scrollOffset = Math.Clamp(newScroll, 0, maxScroll);
        }
    }

    private static void DrawRowButtons(int position, int y, int startX, int cellWidth)
    {
        // The buttons begin 20 pixels to the right of the fourth channel column.
        int rightAlignX = startX + cellWidth * 4 + 20;

        // Button configs
        bool canMoveUp = position > 0;
        // The enable flags are worked out again for each row on each frame, so they follow the
        // current length and clipboard state.
        bool canMoveDown = position < MusicData.ArrangementLength - 1;

        const int copyWidth = 44;
        const int pasteWidth = 44;
        const int plusWidth = 20;
        const int minusWidth = 20;
        const int upWidth = 20;
        const int downWidth = 20;
        const int btnHeight = 20;

        var buttonData = new (string, int, Action, Color, bool)[]
        {
            ("Copy", copyWidth, () => ArrangementEditor.CopyRow(position), UITheme.ToolbarButtonDefault, true),
            ("Paste", pasteWidth, () => ArrangementEditor.PasteRow(position), UITheme.ToolbarButtonDefault, ArrangementEditor.HasClipboard()),
            ("+", plusWidth, () => ArrangementEditor.InsertRow(position), UITheme.ToolbarButtonDefault, true),
            ("-", minusWidth, () => ArrangementEditor.DeleteRow(position), UITheme.ToolbarButtonDefault, MusicData.ArrangementLength > 1),
            ("_up_", upWidth, () => ArrangementEditor.MoveRowUp(position), UITheme.ToolbarButtonDefault, canMoveUp),
            ("_down_", downWidth, () => ArrangementEditor.MoveRowDown(position), UITheme.ToolbarButtonDefault, canMoveDown)
        };

        int btnX = rightAlignX;

        for (int i = 0; i < buttonData.Length; i++)
        {
            var (label, width, action, baseColor, isEnabled) = buttonData[i];

            var btnRect = new Rectangle(btnX, y + 1, width, btnHeight);
            bool btnHovered = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), btnRect);

            Color btnBg = btnHovered ? UITheme.ToolbarButtonHovered : baseColor;
            if (!isEnabled)
            {
                // Gray out disabled buttons
                btnBg = Color.Lerp(btnBg, UITheme.BackgroundColor, 0.5f);
            }

            Raylib.DrawRectangleRounded(btnRect, 0.2f, 4, btnBg);
            Raylib.DrawRectangleRoundedLines(btnRect, 0.2f, 4, UITheme.BorderColor);

            // Button text or icon drawing
            Color btnTextColor = isEnabled ? UITheme.TextPrimary : Color.Lerp(UITheme.TextPrimary, UITheme.BackgroundColor, 0.5f);

            // Check if it's an icon placeholder
            if (label == "_up_")
            {
                // Draw triangle icon pointing up
                // 3-point triangle pointing up
                float cx = btnX + width * 0.5f;
                float cy = y + 1 + btnHeight * 0.5f;
                var p1 = new Vector2(cx, cy - 5);
                var p2 = new Vector2(cx - 5, cy + 4);
                var p3 = new Vector2(cx + 5, cy + 4);
                Raylib.DrawTriangle(p1, p2, p3, btnTextColor);
            }
            else if (label == "_down_")
            {
                // Draw triangle icon pointing down
                // 3-point triangle pointing down
                float cx = btnX + width * 0.5f;
                float cy = y + 1 + btnHeight * 0.5f;
                var p1 = new Vector2(cx, cy + 5);
                var p2 = new Vector2(cx + 5, cy - 4);
                var p3 = new Vector2(cx - 5, cy - 4);
                Raylib.DrawTriangle(p1, p2, p3, btnTextColor);
            }
            else
            {
                // Draw text
                Vector2 textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, label, UITheme.ScaleFont(14f), 1f);
                var textPos = new Vector2(
                    btnX + (width - textSize.X) * 0.5f,
                    y + 1 + (btnHeight - textSize.Y) * 0.5f
                );
                Raylib.DrawTextEx(UITheme.DefaultFont, label, textPos, UITheme.ScaleFont(14f), 1f, UITheme.TextPrimary);
            }

            // Click handling uses the same action delegate
            if (btnHovered && isEnabled && !UIManager.ShouldBlockMouseInput &&
                Raylib.IsMouseButtonPressed(MouseButton.Left))
            {
                // The action runs during drawing, so the arrangement can change partway through
                // this frame's row loop.
                action();
            }

            // Buttons sit 2 pixels apart, from left to right.
            btnX += width + 2;
        }
    }

    private void DrawPacingGrid(int startY)
    {
        // Calculate centered position: 8 cells * 32 = 256 width
        int gridWidth = 8 * 32 - 2; // Width of a row: 254
        int centerX = (int)(Bounds.X + (Bounds.Width - gridWidth) / 2f);

        // Draw "Pacing" label centered above the table
        string pacingLabel = "Pacing";
        Vector2 labelSize = Raylib.MeasureTextEx(UITheme.DefaultFont, pacingLabel, UITheme.ScaleFont(20f), 1f);
        var labelPos = new Vector2(
            centerX + (gridWidth - labelSize.X) / 2,
            startY - 25
        );
        Raylib.DrawTextEx(UITheme.DefaultFont, pacingLabel, labelPos, UITheme.ScaleFont(20f), 1f, UITheme.TextPrimary);

        // Draw 2 rows of 8 cells each (centered)
        for (int row = 0; row < 2; row++)
        {
            for (int col = 0; col < 8; col++)
            {
                // Row-major order: the top row holds entries 0 to 7 and the bottom row holds 8 to
                // 15.
                int index = row * 8 + col;
                int x = centerX + (col * 32);  // 32px spacing (no gaps)
                int y = startY + (row * 24);

                var cellRect = new Rectangle(x, y, 30, 22);
                bool cellHovered = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), cellRect);

                Color cellBg = cellHovered ? UITheme.ToolbarButtonHovered : UITheme.BackgroundColor;
                Color cellText = UITheme.TextPrimary;

                Raylib.DrawRectangle(x, y, 30, 22, cellBg);
                Raylib.DrawRectangleLines(x, y, 30, 22, UITheme.BorderColor);

                // Draw value
                string valueText = MusicData.PacingTable[index].ToString();
                Vector2 textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, valueText, UITheme.ScaleFont(15f), 1f);
                var textPos = new Vector2(
                    x + (30 - textSize.X) / 2,
                    y + 3
                );

                Raylib.DrawTextEx(UITheme.DefaultFont, valueText, textPos, UITheme.ScaleFont(15f), 1f, cellText);

                // Handle mouse clicks
                if (cellHovered && !UIManager.ShouldBlockMouseInput)
                {
                    bool isShiftHeld = Raylib.IsKeyDown(KeyboardKey.LeftShift) || Raylib.IsKeyDown(KeyboardKey.RightShift);

                    if (Raylib.IsMouseButtonPressed(MouseButton.Left))
                    {
                        // Left click: Increase
                        int currentValue = MusicData.PacingTable[index];
                        int newValue;

                        if (isShiftHeld)
                        {
                            // Shift+Left: double, capped at 0x20 (0 becomes 1)
                            newValue = Math.Min(currentValue * 2, 0x20);
                            // Doubling 0 would stay at 0, so 0 is stepped to 1 to let repeated
                            // doubling start.
                            if (currentValue == 0) newValue = 0x01; // 0 becomes 1
                        }
                        else
                        {
                            // Normal Left: +1, wrap 0x20 -> 0x00
                            newValue = currentValue + 1;
                            // Plain increment wraps past the top: 32 goes to 0.
                            if (newValue > 0x20) newValue = 0x00;
                        }

                        MusicData.SetPacingValue(index, newValue);
                        UIManager.ConsumeMouseClick();
                    }
                    else if (Raylib.IsMouseButtonPressed(MouseButton.Right))
                    {
                        // Right click: Decrease
                        int currentValue = MusicData.PacingTable[index];
                        int newValue = 0;

                        if (isShiftHeld)
                        {
                            // Shift+Right: halve (0 stays 0)
                            newValue = currentValue / 2;
                        }
                        else
                        {
                            // Right: -1, wrap 0x00 -> 0x20
                            newValue = currentValue - 1;
                            // Plain decrement wraps below 0: 0 goes to 32.
                            if (newValue < 0x00) newValue = 0x20;
                        }

                        MusicData.SetPacingValue(index, newValue);
                        UIManager.ConsumeMouseClick();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Custom per-row hit testing for the row number column
    /// </summary>
    private int? HitTestRowNumber(Vector2 mouse)
    {
        // Only the row-number column is tested: from 10 pixels in, a width of MarginLeft - 20.
        float numX = Bounds.X + 10;
        float numWidth = MarginLeft - 20;

        if (mouse.X < numX || mouse.X > numX + numWidth)
            return null;

        int startY = (int)Bounds.Y + (int)HeaderHeight;
        int endRow = Math.Min(_scrollOffset + _maxVisibleRows, MusicData.ArrangementLength);

        for (int row = _scrollOffset; row < endRow; row++)
        {
            int drawIndex = row - _scrollOffset;
            int groupIndex = row / 4 - _scrollOffset / 4;
            // This must stay identical to the row Y formula in DrawArrangementGrid, including the
            // 6-pixel gap per group, or clicks would land on the wrong row.
            int rowY = startY + drawIndex * (int)CellHeight + groupIndex * 6;
            var rect = new Rectangle(numX, rowY, numWidth, (int)CellHeight);

            if (Raylib.CheckCollisionPointRec(mouse, rect))
                return row;
        }

        // Null for clicks between rows, in the gaps between groups, or below the last row.
        return null;
    }
}
