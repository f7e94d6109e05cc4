/*
 * Shows the song arrangement as one scrollable grid of four channel columns, where each
 * arrangement position becomes a block of RowsPerSegment rows placed one after another. Update
 * runs the input side: a click switches to segment edit and moves the editing cursor, the wheel
 * moves a target scroll offset, and the drawn offset eases toward that target. During playback the
 * view follows the playhead, and otherwise it follows keyboard cursor moves. Draw reads the same
 * offset to place the blocks, and clips them below the header. Clicks on the round segment
 * indicators are handled inside Draw, not in Update.
 */
using System;
using Raylib_cs;
using System.Numerics;
using TrickyTracker.Core;
using TrickyTracker.Editing;
using TrickyTracker.Input; // Explicit using for InputManager

namespace TrickyTracker.UI
{
    public class PatternView : UIComponent
    {
        /// <summary>
        /// _scrollOffsetPixels is the offset used for drawing and hit testing.
        /// _targetScrollOffsetPixels is where wheel, playhead and cursor following want the view to
        /// be. Update moves the first toward the second.
        /// </summary>
        private float _scrollOffsetPixels = 0;
        private float _targetScrollOffsetPixels = 0;
        private const float ScrollSpeed = 40f;
        private const float SmoothScrollDuration = 0.2f;
        /// <summary>
        /// Time of the latest change to the target. The ease runs for SmoothScrollDuration after
        /// this time, and then the offset snaps to the target.
        /// </summary>
        private float _scrollAnimationStart = 0;

        /// <summary>
        /// These sizes are properties, so a font scale change takes effect on the next frame
        /// without a relayout. At scale 1.5 a row is 36 px tall.
        /// </summary>
        private float RowHeight => 24f * ConfigManager.GetFontScale();
        private float HeaderHeight => 30f * ConfigManager.GetFontScale();
        private float ColumnSpacing => 25f * ConfigManager.GetFontScale();
        private float RowNumberWidth => 40f * ConfigManager.GetFontScale();
        private float TimeColumnWidth => 60f * ConfigManager.GetFontScale();

        /// <summary>
        /// The width left over after the row number column, the time column, 20 px of padding and
        /// the four gaps that follow the channel columns is split evenly across those columns.
        /// </summary>
        private float ColumnWidth => (Bounds.Width - RowNumberWidth - TimeColumnWidth - 20 -
                                      ColumnSpacing * 4) / 4;

        /// <summary>
        /// Maps a left click in the grid to a channel, an arrangement position and a row, and
        /// writes them into the editors. Update calls it before the scroll easing, so it uses the
        /// offset that was drawn last frame.
        /// </summary>
        private void HandleMouseClick()
        {
            if (!Raylib.IsMouseButtonPressed(MouseButton.Left) || UIManager.ShouldBlockMouseInput)
                return;

            Vector2 mousePos = Raylib.GetMousePosition();
            if (!Raylib.CheckCollisionPointRec(mousePos, Bounds))
                return;

            // Check if click is in the pattern grid area (not header)
            if (mousePos.Y < Bounds.Y + HeaderHeight)
                return;

            // The grid draws rows from HeaderHeight, each highlighted from 2 px above its top.
            // Half a row less 2 here cancels the half row added below, so at any font scale a
            // click lands on the highlighted row under it.
            float startX = Bounds.X + 10;
            float startY = Bounds.Y + HeaderHeight + RowHeight / 2 - 2;

            // Calculate which row was clicked
            int clickedGlobalRow = (int)((mousePos.Y + _scrollOffsetPixels - startY + RowHeight / 2) / RowHeight);
            // Worked example at scale 1 with Bounds.Y 0: startY is 30 + 12 - 2 = 40. A click at y
            // 55 gives (55 - 40 + 12) / 24 = 1.1, so row 1. Row 1 is drawn at y 54 and highlighted
            // from y 52. A click at y 51 gives 23 / 24, which truncates to row 0.
            if (clickedGlobalRow < 0)
                return;

            // The global row splits into a block and a row inside it. With 16 rows per segment,
            // global row 37 is position 2, row 5.
            int clickedPosition = clickedGlobalRow / MusicData.RowsPerSegment;
            int clickedRow = clickedGlobalRow % MusicData.RowsPerSegment;

            // Clicks below the last block do nothing.
            if (clickedPosition >= MusicData.ArrangementLength)
                return;

            // Determine which channel was clicked horizontally
            float relativeX = mousePos.X - (startX + RowNumberWidth);
            // Clicks over the row number column are ignored.
            if (relativeX < 0)
                return;

            // Each channel owns its column plus the gap to its right. Example: width 800 at scale
            // 1 gives ColumnWidth (800 - 40 - 60 - 20 - 100) / 4 = 145 and a stride of 170, so
            // relativeX 400 is channel 2. Clicks over the time column give an index of 4 or more
            // and are rejected.
            int channelIndex = (int)(relativeX / (ColumnWidth + ColumnSpacing));
            if (channelIndex < 0 || channelIndex >= 4)
                return;

            float relativeColX = relativeX - channelIndex * (ColumnWidth + ColumnSpacing);
            // The indicator circle has radius 10 and sits at ColumnWidth + 5 on a block's first
            // row. Everything right of ColumnWidth - 30 on that row is left to
            // DrawSegmentIndicators, so cycling a segment does not also move the cursor.
            float indicatorOffset = ColumnWidth - 30;
            if (clickedRow == 0 && relativeColX > indicatorOffset)
                return; // Clicked on the segment indicator

            // Get the segment index at clicked position
            int clickedSegment = MusicData.ChannelArrangements[channelIndex].SegmentIndices[clickedPosition];

            // Move cursor to clicked position
            SegmentEditor.CurrentChannel = channelIndex;
            // The segment comes from this channel's arrangement slot, so the editor targets the
            // segment that the clicked cell shows.
            SegmentEditor.CurrentSegment = clickedSegment;
            SegmentEditor.CurrentRow = clickedRow;
            ArrangementEditor.CurrentPosition = clickedPosition;
        }

        public PatternView() { }

        // Initializes the bounds for the pattern view
        public void UpdateLayout(Rectangle bounds)
        {
            // Only Bounds is stored. Every other piece of geometry is derived from it when used.
            Bounds = bounds;
        }

        /// <summary>
        /// Order per frame: mode switch, click to cursor, wheel, easing, then playhead or cursor
        /// following. Following runs last so it can override the target set by the wheel in the
        /// same frame.
        /// </summary>
        public override void Update()
        {
            // Update mouse handling
            base.Update();

            // If clicking anywhere in Pattern View , make it active
            bool inPatternView = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), Bounds);
            // This also fires on header clicks, since the header lies inside Bounds.
            if (inPatternView && Raylib.IsMouseButtonPressed(MouseButton.Left))
            {
                if (!UIManager.ShouldBlockMouseInput)
                {
                    // Switch to segment edit mode
                    InputManager.CurrentMode = InputManager.EditorMode.SegmentEdit;
                }
            }

            // Handle mouse clicks for cursor movement
            HandleMouseClick();
            
            // Calculate total content height for proper scrolling
            float totalContentHeight = MusicData.ArrangementLength * RowHeight * MusicData.RowsPerSegment;
            // The header is excluded, because only the area below it scrolls.
            float visibleHeight = Bounds.Height - HeaderHeight;

            // Handle mouse scrolling
            Rectangle scrollableBounds = new Rectangle(
                Bounds.X,
                Bounds.Y + HeaderHeight,
                Bounds.Width,
                Bounds.Height - HeaderHeight
            );

            // The wheel only acts while the pointer is over the grid area below the header.
            if (Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), scrollableBounds))
            {
                float scrollAmount = Raylib.GetMouseWheelMove();
                if (Math.Abs(scrollAmount) > 0.01f)
                {
                    // Wheel up gives a positive amount, which lowers the offset by 40 px per
                    // notch. The clamp stops at the last row, and when the content is shorter than
                    // the view maxScroll is 0.
                    _targetScrollOffsetPixels -= scrollAmount * ScrollSpeed;
                    float maxScroll = Math.Max(0, totalContentHeight - visibleHeight);
                    _targetScrollOffsetPixels = Math.Clamp(_targetScrollOffsetPixels, 0, maxScroll);
                    // Every notch restarts the ease from the offset reached so far.
                    _scrollAnimationStart = (float)Raylib.GetTime();
                }
            }

            // Smooth scroll animation
            float elapsed = (float)Raylib.GetTime() - _scrollAnimationStart;
            // Each frame moves the offset by a fraction t of the remaining gap, and t rises from 0
            // to 1 over 0.2 s. At 0.1 s, t is 1 - 0.5³ = 0.875. Because t is applied to what is
            // left, the steps compound.
            if (elapsed < SmoothScrollDuration)
            {
                float t = elapsed / SmoothScrollDuration;
                t = 1 - (1 - t) * (1 - t) * (1 - t); // Ease out cubic
                _scrollOffsetPixels += (_targetScrollOffsetPixels - _scrollOffsetPixels) * t;
            }
            else
            {
                // After the duration the offset lands exactly on the target.
                _scrollOffsetPixels = _targetScrollOffsetPixels;
            }

            // Keep playback cursor visible - highest priority
            if (AudioEngine.IsPlaying)
            {
                // Playback following takes priority. While playing, keyboard moves do not scroll,
                // and their flag stays set.
                EnsurePlayheadVisible(visibleHeight, totalContentHeight);
            }
            else
            {
                // Only auto-scroll on explicit keyboard movement
                if (SegmentEditor.WasCursorMovedByKeyboard)
                {
                    // The flag is cleared after use, so each keyboard move triggers at most one
                    // scroll adjustment.
                    EnsureCursorVisible(visibleHeight, totalContentHeight);
                    SegmentEditor.ResetKeyboardMovementFlag();
                }
            }
        }

        public override void Draw()
        {
            Color baseBg = UITheme.BackgroundColor;
            Color flashBg = UITheme.ArrangementRowSelected;
            // The background tints toward flashBg through the inherited blend.
            Color bg = GetFlashBlendedColor(baseBg, flashBg);
            Raylib.DrawRectangleRec(Bounds, bg); // Clear background
            Raylib.DrawRectangleLinesEx(Bounds, 1, UITheme.BorderColor); // Border

            // The header is drawn before scissor mode starts, so the grid cannot paint over it.
            DrawHeader();

            // Set scissor mode for clipping
            Raylib.BeginScissorMode((int)Bounds.X, (int)Bounds.Y + (int)HeaderHeight,
                                   (int)Bounds.Width, (int)Bounds.Height - (int)HeaderHeight);
            
            // Clipping hides blocks that are scrolled partly above the header. Indicator clicks
            // are also processed in this call.
            DrawPatternGrid();
            
            Raylib.EndScissorMode();

            // Draw scrollbar
            base.Draw();
        }

        private void DrawHeader()
        {
            // Header padding is fixed and does not scale with the font.
            float startX = Bounds.X;
            float startY = Bounds.Y;

            // Song name
            string songName = MusicData.CurrentProjectName;
            Color songColor = InputManager.CurrentMode == InputManager.EditorMode.SegmentEdit
                ? UITheme.ArrangementHeaderText
                : UITheme.TextPrimary;

            Raylib.DrawTextEx(UITheme.DefaultFont, songName,
                            new Vector2(startX + 10, startY + 8),
                            UITheme.ScaleFont(18), 1, songColor);
        }

        /// <summary>
        /// Draws each channel's segment number for a block and changes it on click. A left click
        /// moves to the adjacent index in the +1 direction and writes only if the index changed. A
        /// right click moves in the -1 direction and writes unconditionally.
        /// </summary>
        private void DrawSegmentIndicators(float startX, float y, int position)
        {
            if (position >= MusicData.ArrangementLength)
                return;

            for (int ch = 0; ch < 4; ch++)
            {
                // This is the same column formula HandleMouseClick uses, so hits and drawing line
                // up.
                float channelX = startX + RowNumberWidth + ch * (ColumnWidth + ColumnSpacing);

                // Get segment for this channel and position
                int segIndex = MusicData.ChannelArrangements[ch].SegmentIndices[position];
                // The center sits 5 px past the column's right edge, halfway down the block's
                // first row.
                Vector2 indPos = new Vector2(channelX + ColumnWidth + 5, y + RowHeight / 2);
                float indicatorRadius = 10;

                // Check mouse interaction with segment indicator
                Vector2 mousePos = Raylib.GetMousePosition();
                bool mouseOnIndicator = Raylib.CheckCollisionPointCircle(mousePos, indPos, indicatorRadius);

                if (mouseOnIndicator && !UIManager.ShouldBlockMouseInput && Raylib.IsMouseButtonPressed(MouseButton.Left))
                {
                    int next = MusicData.GetAdjacentSegmentIndex(segIndex, +1);
                    if (next != segIndex)
                    {
                        MusicData.SetArrangementSegmentIndex(ch, position, next);
                    }
                }
                else if (mouseOnIndicator && !UIManager.ShouldBlockMouseInput && Raylib.IsMouseButtonPressed(MouseButton.Right))
                {
                    int prev = MusicData.GetAdjacentSegmentIndex(segIndex, -1);
                    MusicData.SetArrangementSegmentIndex(ch, position, prev);
                }

                // Draw indicator
                Color indColor = mouseOnIndicator ? new Color(255, 255, 255, 255) : UITheme.TextPrimary;
                Raylib.DrawCircleV(indPos, indicatorRadius, indColor);
                Raylib.DrawCircleLines((int)indPos.X, (int)indPos.Y, indicatorRadius, UITheme.BorderColor);

                // The raw index is shown, with no offset.
                string numberText = segIndex.ToString();
                Vector2 numSize = Raylib.MeasureTextEx(UITheme.DefaultFont, numberText, UITheme.ScaleFont(15), 1);
                Vector2 numPos = new Vector2(indPos.X - numSize.X / 2, indPos.Y - numSize.Y / 2);

                Raylib.DrawTextEx(UITheme.DefaultFont, numberText, numPos,
                                UITheme.ScaleFont(15), 1, new Color(47, 37, 34, 255));
            }
        }

        private void DrawPatternGrid()
        {
            float startX = Bounds.X + 10;
            // This is the real top of the grid. HandleMouseClick shifts its own startY by half a
            // row less 2.
            float startY = Bounds.Y + HeaderHeight;

            // Calculate visible range and only draw what's needed
            int firstVisibleBlock = (int)(_scrollOffsetPixels / (RowHeight * MusicData.RowsPerSegment));
            // Adding 2 covers the partial blocks at the top and bottom edges.
            int visibleBlocks = (int)((Bounds.Height - HeaderHeight) / (RowHeight * MusicData.RowsPerSegment)) + 2;

            for (int pos = firstVisibleBlock; pos < Math.Min(firstVisibleBlock + visibleBlocks, MusicData.ArrangementLength); pos++)
            {
                // Blocks sit back to back, shifted up by the scroll offset.
                float blockY = startY + pos * RowHeight * MusicData.RowsPerSegment - _scrollOffsetPixels;

                DrawPatternBlock(pos, blockY, startX, startY);
            }
        }

        private void DrawPatternBlock(int position, float blockY, float startX, float startY)
        {
            // Alternating block background
            Color blockColor = position % 2 == 0 ? UITheme.SegmentBgLight : UITheme.SegmentBgDark;

            // Draw continuous column backgrounds for all channels in this block
            for (int ch = 0; ch < 4; ch++)
            {
                // Each background starts half a gap left of the column and spans a full stride, so
                // neighbouring channels tile without seams.
                float channelX = startX + RowNumberWidth + ch * (ColumnWidth + ColumnSpacing);
                float columnSpacing = ColumnWidth + ColumnSpacing;
                Raylib.DrawRectangleRec(new Rectangle(
                    channelX - ColumnSpacing / 2, blockY, columnSpacing, RowHeight * MusicData.RowsPerSegment
                ), blockColor);
            }

            // Draw rows for this block
            for (int row = 0; row < MusicData.RowsPerSegment; row++)
            {
                // Rows outside the view are skipped. Clipping would hide them anyway, but this
                // avoids the work.
                float rowY = blockY + row * RowHeight;

                // Only draw visible rows
                if (rowY < startY - RowHeight || rowY > Bounds.Y + Bounds.Height)
                    continue;

                // Numbering and time continue across blocks instead of restarting at each segment.
                int globalRow = position * MusicData.RowsPerSegment + row;
                // The whole row is highlighted in segment edit. The channel only matters for the
                // cell cursor.
                bool isCursorRow = InputManager.CurrentMode == InputManager.EditorMode.SegmentEdit &&
                                  position == ArrangementEditor.CurrentPosition &&
                                  row == SegmentEditor.CurrentRow;
                // This is true for at most one row, the one currently playing.
                bool isPlayingRow = AudioEngine.IsPlaying &&
                                   position == AudioEngine.CurrentArrangementPosition &&
                                   row == AudioEngine.CurrentRowInSegment;

                DrawPatternRow(position, row, rowY, startX, globalRow, isCursorRow, isPlayingRow);
            }

            // Draw segment indicators after all rows so they appear on top and remain easy to click
            DrawSegmentIndicators(startX, blockY, position);
        }

        /// <summary>
        /// Highlights are drawn first so the numbers and notes stay on top.
        /// </summary>
        private void DrawPatternRow(int position, int row, float rowY, float startX,
                                   int globalRow, bool isCursorRow, bool isPlayingRow)
        {
            // Draw row background highlights
            DrawRowHighlights(startX, rowY, isCursorRow, isPlayingRow);

            // Row number
            DrawRowNumber(startX, rowY, globalRow, isPlayingRow);

            // Elapsed time
            DrawElapsedTime(startX, rowY, globalRow);

            // Channel columns
            for (int ch = 0; ch < 4; ch++)
            {
                float channelX = startX + RowNumberWidth + ch * (ColumnWidth + ColumnSpacing);

                // Get segment for this channel and position
                int segmentIndex = MusicData.ChannelArrangements[ch].SegmentIndices[position];

                // The cell cursor needs both the cursor row and the current channel.
                bool isInColumn = InputManager.CurrentMode == InputManager.EditorMode.SegmentEdit &&
                                 isCursorRow && ch == SegmentEditor.CurrentChannel;

                // Mute is read per channel, so a mute dims that column in every block.
                bool isMuted = AudioEngine.IsChannelMuted(ch);

                // Draw note cell
                DrawNoteCell(channelX, rowY, segmentIndex, row, isInColumn, isPlayingRow, isMuted);

                // Column separator
                if (ch < 3)
                {
                    // Separators run down the middle of each gap. None follows the last channel.
                    float separatorX = channelX + ColumnWidth + ColumnSpacing / 2;
                    Raylib.DrawLineEx(new Vector2(separatorX, rowY - 2),
                                     new Vector2(separatorX, rowY + RowHeight - 2), 1, UITheme.BorderColor);
                }
            }
        }

        private void DrawRowHighlights(float startX, float rowY, bool isCursorRow, bool isPlayingRow)
        {
            // The bar spans the number column and all four strides. It starts 2 px above the row
            // because text is drawn at +4. The cursor tint is drawn after the playing tint, so it
            // covers it.
            Rectangle rowBounds = new Rectangle(startX - 5, rowY - 2,
                                                    (ColumnWidth + ColumnSpacing) * 4 + RowNumberWidth + 10,
                                                    RowHeight);
            if (isPlayingRow)
            {
                Raylib.DrawRectangleRec(rowBounds, UITheme.ArrangementRowPlaying);
            }

            if (isCursorRow)
            {
                Raylib.DrawRectangleRec(rowBounds, UITheme.SelectedColumnBgLight);
            }
        }

        private static void DrawRowNumber(float startX, float rowY, int globalRow, bool isPlayingRow)
        {
            // D2 only pads to two digits, so rows from 100 up print wider.
            string rowNumber = globalRow.ToString("D2");
            Color numberColor = isPlayingRow ? UITheme.ArrangementRowPlaying : UITheme.RowNumberText;

            Raylib.DrawTextEx(UITheme.DefaultFont, rowNumber,
                            new Vector2(startX, rowY + 4),
                            UITheme.ScaleFont(15), 1, numberColor);
        }

        /// <summary>
        /// Assumes a fixed 50 Hz tick and 8 ticks per row, so each row is 0.16 s whatever the song
        /// sets. Row 100 gives 800 ticks, 1600 hundredths, shown as 00:16.00. Row 375 gives
        /// 01:00.00.
        /// </summary>
        private void DrawElapsedTime(float startX, float rowY, int globalRow)
        {
            // Calculate elapsed time in mm:ss.xx format
            // Engine: 50Hz ticks, speed=8 ticks per row
            int speed = 8;
            int totalTicks = globalRow * speed;
            int totalHundredths = totalTicks * 100 / 50; // 1 tick = 2 hundredths
            int minutes = totalHundredths / 6000;
            int seconds = totalHundredths / 100 % 60;
            int hundredths = totalHundredths % 100;

            string timeStr = $"{minutes:D2}:{seconds:D2}.{hundredths:D2}";

            // Position after the channel columns
            float timeX = startX + RowNumberWidth + (ColumnWidth + ColumnSpacing) * 4 + 10;

            Raylib.DrawTextEx(UITheme.DefaultFont, timeStr,
                            new Vector2(timeX, rowY + 4),
                            UITheme.ScaleFont(13), 1, UITheme.TextSecondary);
        }

        private void DrawNoteCell(float x, float y, int segmentIndex, int row,
                                bool isCursor, bool isPlayingRow, bool isMuted)
        {
            // Make sure segment exists
            MusicData.EnsureSegmentExists(segmentIndex);
            // The index is still range-checked after the ensure call, so negative indices draw
            // nothing.
            if (segmentIndex < 0 || segmentIndex >= MusicData.Segments.Count)
                return;

            NoteData noteData = MusicData.Segments[segmentIndex].Notes[row];

            // Muted overlay
            if (isMuted)
            {
                // The overlay is drawn under the text, 5 px narrower than the column.
                Raylib.DrawRectangleRec(new Rectangle(x - 2, y - 2, ColumnWidth - 5, RowHeight),
                                        UITheme.PatternMutedOverlay);
            }

            // Playing row marker - visual outline
            if (isPlayingRow)
            {
                Raylib.DrawRectangleLinesEx(new Rectangle(x - 2, y - 2, ColumnWidth - 5, RowHeight), 1,
                                           UITheme.ArrangementRowPlaying);
            }

            // Draw cursor
            if (isCursor)
            {
                // The cursor box extends 1 px past the cell on each side and has a 2 px outline.
                Rectangle cursorRect = new Rectangle(x - 3, y - 3, ColumnWidth, RowHeight + 2);
                Raylib.DrawRectangleRec(cursorRect, UITheme.PatternCursorCell);
                Raylib.DrawRectangleLinesEx(cursorRect, 2, Color.RayWhite);
            }

            // Note text
            string noteText;
            Color noteColor;

            // A note-off is checked before emptiness, so it shows XXX even if it also counts as
            // empty.
            if (noteData.IsNoteOff)
            {
                noteText = "XXX";
                noteColor = UITheme.TextSecondary;
            }
            else if (noteData.IsEmpty)
            {
                noteText = "---";
                noteColor = UITheme.TextSecondary;
            }
            else
            {
                // A note outside the name table shows ERR in the error color instead of indexing
                // out of range.
                if (noteData.Note < 0 || noteData.Note >= MusicData.NoteNames.Length)
                {
                    // Instruments are shown one-based, so index 0 prints 01.
                    noteText = $"{noteData.Instrument + 1:D2}:ERR";
                    noteColor = UITheme.TextError;
                }
                else
                {
                    string name = MusicData.NoteNames[noteData.Note];
                    noteText = $"{noteData.Instrument + 1:D2}:{name}";
                    noteColor = GetInstrumentColor(noteData.Instrument);
                }
            }

            if (isMuted)
            {
                // A muted note is dimmed to a third per channel, for example 210 becomes 70. Alpha
                // is kept.
                noteColor = new Color((byte)(noteColor.R / 3), (byte)(noteColor.G / 3), (byte)(noteColor.B / 3), noteColor.A);
            }

            Raylib.DrawTextEx(UITheme.DefaultFont, noteText,
                            new Vector2(x, y + 4),
                            UITheme.ScaleFont(15), 1, noteColor);
        }

        private static Color GetInstrumentColor(int instrumentIndex)
        {
            // Out-of-range instruments fall back to the primary text color. The modulo wraps the
            // palette if it has fewer colors than MaxInstruments.
            if (instrumentIndex < 0 || instrumentIndex >= InstrumentModel.MaxInstruments)
                return UITheme.TextPrimary;

            return UITheme.InstrumentColors[instrumentIndex % UITheme.InstrumentColors.Length];
        }

        /// <summary>
        /// Keeps the playhead inside the middle third of the view. When it leaves, the target is
        /// set so the playhead sits on the third boundary it crossed.
        /// </summary>
        private void EnsurePlayheadVisible(float visibleHeight, float totalContentHeight)
        {
            var maxScroll = Math.Max(0, totalContentHeight - visibleHeight);

            // Calculate the full global row directly from current playback position
            int curGlobalRow =
                AudioEngine.CurrentArrangementPosition * MusicData.RowsPerSegment + AudioEngine.CurrentRowInSegment;

            // Negative playback positions are ignored.
            if (curGlobalRow < 0) return;

            // Calculate playhead position in pixels
            float playheadY = curGlobalRow * RowHeight + RowHeight * 0.5f;

            // Define margins (keep playhead within visible range with padding)
            float topMargin = _scrollOffsetPixels + visibleHeight / 3f;
            // Example: visibleHeight 600 at offset 0 gives margins of 200 and 400. Row 20 centers
            // at 492, so the target becomes 92 and the playhead lands on the 400 line. The margins
            // use the drawn offset, so the check can fire again, and restart the ease, until the
            // offset catches up.
            float bottomMargin = _scrollOffsetPixels + visibleHeight - visibleHeight / 3f;

            // If playhead is outside the safe range, scroll to it with a short animation
            if (playheadY < topMargin)
            {
                // Playhead is above the visible area - scroll up
                float offset = playheadY - visibleHeight / 3f;
                // Near the top the offset goes negative and clamps to 0.
                _targetScrollOffsetPixels = Math.Clamp(offset, 0, maxScroll);
                _scrollAnimationStart = (float)Raylib.GetTime();
            }
            else if (playheadY > bottomMargin)
            {
                // Playhead is below the visible area - scroll down
                float offset = playheadY - (visibleHeight - visibleHeight / 3f);
                _targetScrollOffsetPixels = Math.Clamp(offset, 0, maxScroll);
                _scrollAnimationStart = (float)Raylib.GetTime();
            }
        }

        /// <summary>
        /// Uses the same middle-third rule as EnsurePlayheadVisible, applied to the editing cursor.
        /// </summary>
        private void EnsureCursorVisible(float visibleHeight, float totalContentHeight)
        {
            // Calculate the maximum valid scroll
            var maxScroll = Math.Max(0, totalContentHeight - visibleHeight);

            // Calculate full global row directly from cursor position
            int cursorGlobalRow =
                ArrangementEditor.CurrentPosition * MusicData.RowsPerSegment + SegmentEditor.CurrentRow;

            // A negative cursor position leaves the scroll unchanged.
            if (cursorGlobalRow < 0) return;

            // Calculate cursor position in pixels
            float cursorY = cursorGlobalRow * RowHeight + RowHeight * 0.5f;

            // Define margins (keep cursor within visible range with padding)
            float topMargin = _scrollOffsetPixels + visibleHeight / 3f;
            float bottomMargin = _scrollOffsetPixels + visibleHeight - visibleHeight / 3f;

            // If cursor is outside the safe range, scroll to it with a short animation
            if (cursorY < topMargin)
            {
                // Cursor is above the visible area - scroll up
                float offset = cursorY - visibleHeight / 3f;
                _targetScrollOffsetPixels = Math.Clamp(offset, 0, maxScroll);
                _scrollAnimationStart = (float)Raylib.GetTime();
            }
            else if (cursorY > bottomMargin)
            {
                // Cursor is below the visible area - scroll down
                float offset = cursorY - (visibleHeight - visibleHeight / 3f);
                _targetScrollOffsetPixels = Math.Clamp(offset, 0, maxScroll);
                _scrollAnimationStart = (float)Raylib.GetTime();
            }
        }
    }
}
