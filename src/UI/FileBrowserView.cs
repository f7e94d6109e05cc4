/*
 * Shows a scrollable list of the current directory's entries, filtered to *.tt files, and passes a
 * chosen path to a callback. It works either for loading or, in save mode, for saving under a
 * typed name. Update handles the cursor blink, mouse wheel and clicks each frame, while
 * ProcessKeyboard handles arrow keys, Enter, Escape, F2 and filename typing. Both input paths
 * share _items, _selectedIndex and _scrollOffset, which RefreshItems rebuilds from the
 * FileSystemBrowser after a directory change or rename. Every list measurement is derived from
 * Bounds, so UpdateLayout must supply it before rows and clicks line up, and choosing or
 * cancelling ends with UIManager.ShowArrangement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Raylib_cs;
using TrickyTracker.Core;

namespace TrickyTracker.UI
{
    /// <summary>
    /// File browser view for loading projects
    /// </summary>
    public class FileBrowserView : UIComponent
    {
        /// <summary>
        /// Tracks the current directory and produces its entry list; all path and item data shown
        /// here comes from it.
        /// </summary>
        private readonly FileSystemBrowser _browser;
        /// <summary>
        /// Entries currently shown; RefreshItems replaces the whole list, so an index into it only
        /// holds until the next refresh.
        /// </summary>
        private List<FileSystemItem> _items = new();
        /// <summary>
        /// Index into _items of the highlighted row, kept within 0..Count-1, and 0 when the list is
        /// empty.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Index of the first item drawn; rows from here up to here plus GetMaxVisibleItems are on
        /// screen.
        /// </summary>
        private int _scrollOffset;
        private readonly Action<string>? _onFileSelected;
        private readonly bool _isSaveMode;
        /// <summary>
        /// Text of the save-mode name field, without extension; typing stops adding characters at
        /// 50.
        /// </summary>
        private string _filename = "";
        /// <summary>
        /// Seconds into the current blink cycle; it wraps to 0 after one second, and the cursor is
        /// drawn while it is under CursorBlinkSpeed / 2, so for the first 0.25 s of each second.
        /// </summary>
        private float _cursorBlinkTimer;
        private const float CursorBlinkSpeed = 0.5f;
        /// <summary>
        /// Item index and time of the previous single click; -1 means no earlier click can complete
        /// a double-click.
        /// </summary>
        private int _lastClickedIndex = -1;
        private float _lastClickTime;
        private const float DoubleClickThreshold = 0.3f; // 300ms
        
        private const int RowHeight = 20;
        /// <summary>
        /// Header and footer heights are reserved at the top and bottom, and the list fills the
        /// space between them.
        /// </summary>
        private const int HeaderHeight = 70;
        private const int FooterHeight = 60;

        public FileBrowserView(string initialPath = "./data", Action<string>? onFileSelected = null, bool isSaveMode = false, string defaultFilename = "")
        {
            // The browser starts at the given path and lists files matching the *.tt pattern.
            _browser = new FileSystemBrowser(initialPath, "*.tt");
            _onFileSelected = onFileSelected;
            _isSaveMode = isSaveMode;
            _filename = defaultFilename;
            // Items are loaded before Bounds is known; row counts and scroll limits are worked out
            // from Bounds each time they are used.
            RefreshItems();
            RequestFocus();
        }

        public void UpdateLayout(Rectangle bounds)
        {
            Bounds = bounds;
        }

        private void RefreshItems()
        {
            _items = _browser.GetItems();
            // Clamping keeps the old selection where possible: with 5 items and selection 8 it
            // becomes 4, and with no items it becomes 0. Scrolling restarts at the top whatever
            // the selection.
            _selectedIndex = Math.Clamp(_selectedIndex, 0, Math.Max(0, _items.Count - 1));
            _scrollOffset = 0;
        }

        private int GetMaxVisibleItems()
        {
            // Whole rows between header and footer: a view 400 pixels high gives (400 - 70 - 60) /
            // 20 = 13.5, truncated to 13.
            return (int)((Bounds.Height - HeaderHeight - FooterHeight) / RowHeight);
        }

        private void EnsureSelectionVisible()
        {
            int maxVisible = GetMaxVisibleItems();
            
            // Scrolls only as far as needed: up so the selection is the first row, or down so it
            // is the last visible row. Example: 13 rows visible, offset 0, selection 13 gives
            // offset 13 - 13 + 1 = 1.
            if (_selectedIndex < _scrollOffset)
            {
                _scrollOffset = _selectedIndex;
            }
            else if (_selectedIndex >= _scrollOffset + maxVisible)
            {
                _scrollOffset = _selectedIndex - maxVisible + 1;
            }
        }

        public override void Update()
        {
            // Update cursor blink for filename field
            if (_isSaveMode)
            {
                _cursorBlinkTimer += Raylib.GetFrameTime();
                if (_cursorBlinkTimer > 1.0f)
                    _cursorBlinkTimer = 0;
            }
            
            // Mouse wheel scrolling
            if (Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), Bounds))
            {
                float wheel = Raylib.GetMouseWheelMove();
                if (Math.Abs(wheel) > 0.01f)
                {
                    // A positive wheel value, from rolling up, lowers the offset toward the top.
                    // The clamp keeps it between 0 and Count - maxVisible, so with 30 items and 13
                    // rows it stays within 0..17.
                    _scrollOffset -= (int)wheel;
                    int maxVisible = GetMaxVisibleItems();
                    int maxScroll = Math.Max(0, _items.Count - maxVisible);
                    _scrollOffset = Math.Clamp(_scrollOffset, 0, maxScroll);
                }
            }
            
            // Clicks are handled here every frame, while keys go through ProcessKeyboard.
            HandleMouseInput();
            base.Update();
        }

        public override void ProcessKeyboard()
        {
            HandleKeyboardInput();
        }

        private void HandleMouseInput()
        {
            if (Raylib.IsMouseButtonPressed(MouseButton.Left))
            {
                Vector2 mousePos = Raylib.GetMousePosition();
                // Only clicks inside the horizontal bounds and between the header and footer can
                // pick an item.
                float fileListY = Bounds.Y + HeaderHeight;
                float fileListBottom = Bounds.Y + Bounds.Height - FooterHeight;

                // Check if mouse is within the file list area
                if (mousePos.X < Bounds.X || mousePos.X > Bounds.X + Bounds.Width ||
                    mousePos.Y < fileListY || mousePos.Y > fileListBottom)
                {
                    return;
                }

                // Calculate which item was clicked
                int clickedRow = (int)((mousePos.Y - fileListY) / RowHeight);
                // Row under the pointer plus the scroll offset: a click 45 pixels below the list
                // top with offset 5 is row 2, which is item 7. Clicks below the last item are
                // ignored.
                int clickedIndex = clickedRow + _scrollOffset;

                if (clickedIndex < 0 || clickedIndex >= _items.Count)
                {
                    return;
                }

                // Check for double-click
                float currentTime = (float)Raylib.GetTime();
                // A double-click needs the same item clicked twice within DoubleClickThreshold
                // seconds, measured with Raylib.GetTime.
                bool isDoubleClick = (clickedIndex == _lastClickedIndex && 
                                     (currentTime - _lastClickTime) < DoubleClickThreshold);

                // Set selection
                _selectedIndex = clickedIndex;

                if (isDoubleClick)
                {
                    // Double-click: fully open the item
                    FileSystemItem item = _items[clickedIndex];
                    HandleItemSelection(item);
                    // Clearing the record stops a third quick click from counting as another
                    // double-click.
                    _lastClickedIndex = -1; // Reset double-click detection
                    _lastClickTime = 0;
                }
                else
                {
                    // Single-click: just select the item
                    _lastClickedIndex = clickedIndex;
                    _lastClickTime = currentTime;
                }
            }
        }

        private void HandleKeyboardInput()
        {
            // Escape returns at once, so no other key pressed in the same frame is processed.
            if (Raylib.IsKeyPressed(KeyboardKey.Escape))
            {
                CancelAndClose();
                return;
            }

            // Up and Down are checked separately, so both can act in one frame; in save mode each
            // move copies the newly selected file's name into the field.
            if (Raylib.IsKeyPressed(KeyboardKey.Up))
            {
                NavigateUp();
                if (_isSaveMode)
                {
                    PopulateFilenameFromSelection();
                }
            }
            if (Raylib.IsKeyPressed(KeyboardKey.Down))
            {
                NavigateDown();
                if (_isSaveMode)
                {
                    PopulateFilenameFromSelection();
                }
            }
            if (Raylib.IsKeyPressed(KeyboardKey.Enter) || Raylib.IsKeyPressed(KeyboardKey.KpEnter))
            {
                SelectCurrentItem();
            }
            if (Raylib.IsKeyPressed(KeyboardKey.F2))
            {
                RenameSelectedItem();
            }

            // Text input for filename in save mode
            if (_isSaveMode)
            {
                // In save mode, typed characters go to the name field every frame, whichever row
                // is selected.
                HandleFilenameTextInput();
            }
        }
        
        private void PopulateFilenameFromSelection()
        {
            if (_items.Count == 0 || _selectedIndex >= _items.Count)
                return;
            
            FileSystemItem selectedItem = _items[_selectedIndex];
            // Directories and the parent entry leave the field as it was; a file named song.tt
            // sets it to song.
            if (!selectedItem.IsDirectory && !selectedItem.IsParentDirectory)
            {
                // Extract filename without extension
                _filename = Path.GetFileNameWithoutExtension(selectedItem.Name);
            }
        }

        private void HandleFilenameTextInput()
        {
            // Handle backspace
            if (Raylib.IsKeyPressed(KeyboardKey.Backspace))
            {
                if (_filename.Length > 0)
                {
                    // Backspace removes one character per press, because IsKeyPressed fires once
                    // per press and not while the key is held.
                    _filename = _filename.Substring(0, _filename.Length - 1);
                }
            }

            // Handle character input
            int key = Raylib.GetCharPressed();
            // GetCharPressed returns queued characters one at a time and 0 once the queue is
            // empty, so the loop takes everything typed this frame. Codes 32 to 125 are kept;
            // other codes, and anything past 50 characters, are dropped.
            while (key > 0)
            {
                if (key >= 32 && key <= 125 && _filename.Length < 50)
                {
                    _filename += (char)key;
                }
                key = Raylib.GetCharPressed();
            }
        }

        private void NavigateUp()
        {
            _selectedIndex = Math.Max(0, _selectedIndex - 1);
            EnsureSelectionVisible();
        }

        private void NavigateDown()
        {
            // On an empty list the selection stays 0, as in the refresh above.
            _selectedIndex = Math.Clamp(_selectedIndex + 1, 0, Math.Max(0, _items.Count - 1));
            EnsureSelectionVisible();
        }

        private void SelectCurrentItem()
        {
            // In save mode with filename typed, save the file
            if (_isSaveMode && !string.IsNullOrWhiteSpace(_filename))
            {
                // A non-blank name takes precedence over the selection, so while the field holds
                // text Enter saves in the current directory rather than opening a selected
                // directory. Example: the name song in ./data gives ./data/song.tt, and a name
                // already ending in .tt is kept as typed.
                string fullPath = Path.Combine(_browser.CurrentPath, _filename);
                // Add .tt extension if not present
                if (!fullPath.EndsWith(".tt"))
                {
                    fullPath += ".tt";
                }
                // The callback receives the full path, then the view switches back to the
                // arrangement; without a callback only the switch happens.
                _onFileSelected?.Invoke(fullPath);
                UIManager.ShowArrangement();
                return;
            }

            // In load mode or if no filename typed, handle directory/file selection
            if (_items.Count == 0 || _selectedIndex >= _items.Count)
                return;

            FileSystemItem item = _items[_selectedIndex];
            HandleItemSelection(item);
        }

        private void HandleItemSelection(FileSystemItem item)
        {
            // Entries flagged IsDirectory are entered in both modes; other entries load in load
            // mode but only fill the name field in save mode.
            if (item.IsDirectory)
            {
                NavigateToDirectory(item);
                return;
            }
            
            // In save mode, populate filename from selection and don't select file
            if (_isSaveMode)
            {
                PopulateFilenameFromSelection();
                return;
            }

            // In load mode, select the file
            SelectFile(item);
        }

        private void NavigateToDirectory(FileSystemItem directory)
        {
            // Selection and list are reset only if the browser accepts the path; otherwise the
            // current listing stays as it is.
            if (_browser.NavigateTo(directory.FullPath))
            {
                _selectedIndex = 0;
                RefreshItems();
            }
        }

        private void SelectFile(FileSystemItem file)
        {
            // Ends the same way as a save: the callback gets the file's full path, then the
            // arrangement is shown.
            _onFileSelected?.Invoke(file.FullPath);
            UIManager.ShowArrangement();
        }

        private static void CancelAndClose()
        {
            // The view closes without calling the callback, which is what makes this a cancel.
            UIManager.ShowArrangement();
        }

        private void RenameSelectedItem()
        {
            if (_items.Count == 0 || _selectedIndex >= _items.Count)
                return;

            var item = _items[_selectedIndex];

            // Only files can be renamed
            if (item.IsParentDirectory || item.IsDirectory)
                return;

            // Show rename modal
            var filenameWithoutExt = Path.GetFileNameWithoutExtension(item.Name);

            // The modal edits only the base name, and the original extension is put back on
            // confirm, so song.tt renamed to tune becomes tune.tt in the same directory.
            var extension = Path.GetExtension(item.Name);

            var renameModal = new UITextInputModal(
                "Rename File",
                filenameWithoutExt,
                maxLength: 50,
                onConfirm: (newName) =>
                {
                    // A blank entry leaves the file untouched.
                    if (string.IsNullOrWhiteSpace(newName))
                        return;

                    try
                    {
                        var directory = Path.GetDirectoryName(item.FullPath) ?? "";
                        var newPath = Path.Combine(directory, newName + extension);

                        // File.Move throws if the target already exists or the source cannot be
                        // moved; the catch writes the message to the console and skips the
                        // refresh.
                        File.Move(item.FullPath, newPath);
                        // The item list is reloaded so the new name appears, and the scroll
                        // position returns to the top.
                        RefreshItems();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Failed to rename: {ex.Message}");
                    }
                }
            );

            UIManager.ShowModal(renameModal);
        }

        public override void Draw()
        {
            // Painting order sets the layering: background, header, list, footer, and child
            // components last, on top.
            DrawBackground();
            DrawHeader();
            DrawFileList();
            DrawFooter();
            base.Draw();
        }

        private void DrawBackground()
        {
            Raylib.DrawRectangleRec(Bounds, UITheme.BackgroundColor);
            Raylib.DrawRectangleLinesEx(Bounds, 1, UITheme.BorderColor);
        }

        private void DrawHeader()
        {
            // Title
            string title = "Browse Files";
            float titleSize = 18;
            Vector2 titleMeasure = Raylib.MeasureTextEx(UITheme.DefaultFont, title, titleSize, 1);
            // The title is centred by measuring its width at size 18 and splitting the leftover
            // width evenly.
            float titleX = Bounds.X + (Bounds.Width - titleMeasure.X) / 2;
            Raylib.DrawTextEx(UITheme.DefaultFont, title,
                new Vector2(titleX, Bounds.Y + 10), titleSize, 1, UITheme.ArrangementHeaderText);

            // Separator line
            float separatorY = Bounds.Y + 40;
            Raylib.DrawLine((int)(Bounds.X + 10), (int)separatorY, (int)(Bounds.X + Bounds.Width - 10), (int)separatorY,
                Raylib.Fade(UITheme.BorderColor, 0.5f));

            // Current path (smaller)
            string currentPath = _browser.GetDisplayPath();
            // The separator at 40 and the path at 50 both fall inside the 70-pixel header.
            Vector2 pathPos = new Vector2(Bounds.X + 10, Bounds.Y + 50);
            Raylib.DrawTextEx(UITheme.DefaultFont, currentPath, pathPos, 16, 1, UITheme.TextSecondary);
        }

        private void DrawFileList()
        {
            float listY = Bounds.Y + HeaderHeight;
            float listBottom = Bounds.Y + Bounds.Height - FooterHeight;
            int maxVisible = GetMaxVisibleItems();

            // Only items from the scroll offset up to the visible row count are drawn; Count caps
            // endIndex, so a short list draws fewer rows.
            int endIndex = Math.Min(_scrollOffset + maxVisible, _items.Count);
            for (int i = _scrollOffset; i < endIndex; i++)
            {
                int rowIndex = i - _scrollOffset;
                float y = listY + rowIndex * RowHeight;
                // A row whose bottom would reach into the footer is not drawn, and neither is any
                // row after it.
                if (y + RowHeight > listBottom)
                    break;

                DrawFileItem(_items[i], i, y);
            }
        }

        private void DrawFileItem(FileSystemItem item, int index, float y)
        {
            bool isSelected = (index == _selectedIndex);

            // Selection highlight
            if (isSelected)
            {
                // The highlight starts 2 pixels above the row and is inset 5 pixels from each side
                // of the view.
                Raylib.DrawRectangleRec(
                    new Rectangle(Bounds.X + 5, y - 2, Bounds.Width - 10, RowHeight),
                    new Color(60, 80, 120, 255));
            }

            // Icon
            float iconSize = 12;
            float iconX = Bounds.X + 12;
            float iconY = y + 2;

            Rectangle icon = new Rectangle(iconX, iconY, iconSize, iconSize);

            // Draw icon by item type
            if (item.IsDirectory || item.IsParentDirectory)
            {
                // Directory icon (yellowish folder)
                Raylib.DrawRectangleRec(icon, new Color(220, 180, 50, 255));
            }
            else
            {
                // File icon (gray doc)
                Raylib.DrawRectangleRec(icon, new Color(160, 160, 160, 255));
            }

            // Border
            Raylib.DrawRectangleLinesEx(icon, 1, UITheme.BorderColor);

            // Item name
            Color textColor = isSelected ? UITheme.TextPrimary : UITheme.GridText;
            Vector2 textPos = new Vector2(Bounds.X + 30, y);
            Raylib.DrawTextEx(UITheme.DefaultFont, item.Name, textPos, 16, 1, textColor);
        }

        private void DrawFooter()
        {
            float footerY = Bounds.Y + Bounds.Height - FooterHeight;

            if (_isSaveMode)
            {
                // Filename input
                Vector2 labelPos = new Vector2(Bounds.X + 10, footerY + 5);
                Raylib.DrawTextEx(UITheme.DefaultFont, "Filename:", labelPos, 16, 1, UITheme.TextPrimary);

                float inputX = Bounds.X + 80;
                float inputY = footerY + 3;
                float inputWidth = Bounds.Width - 90;
                float inputHeight = 20;

                Rectangle inputRect = new Rectangle(inputX, inputY, inputWidth, inputHeight);
                Color inputBg = UITheme.SelectedColumnBgLight;
                Raylib.DrawRectangleRec(inputRect, inputBg);
                Raylib.DrawRectangleLinesEx(inputRect, 2, UITheme.BorderColor);

                // Draw filename text with cursor
                bool showCursor = _cursorBlinkTimer < (CursorBlinkSpeed / 2);
                // The underscore is appended to the text, so the cursor sits after the last
                // character.
                string displayText = _filename + (showCursor ? "_" : "");
                Vector2 textPos = new Vector2(inputX + 5, inputY + 3);
                Raylib.DrawTextEx(UITheme.DefaultFont, displayText, textPos, 16, 1, UITheme.TextPrimary);

                // Instructions
                float hintY = footerY + 28;
                Vector2 hintPos = new Vector2(Bounds.X + 10, hintY);
                string hint = "Enter: Save  Esc: Cancel";
                Raylib.DrawTextEx(UITheme.DefaultFont, hint, hintPos, 13, 1, UITheme.TextSecondary);
            }
            else
            {
                // Load mode - just instructions
                float hintY = Bounds.Y + Bounds.Height - 25;
                Vector2 hintPos = new Vector2(Bounds.X + 10, hintY);
                string hint = "Enter: Select  Esc: Cancel";
                Raylib.DrawTextEx(UITheme.DefaultFont, hint, hintPos, 13, 1, UITheme.TextSecondary);
            }
        }
    }
}
