/*
 * Shows a modal panel listing keyboard shortcuts grouped by section, drawn over a dimming overlay
 * that covers the whole screen. Its content comes from the static table of sections and
 * key/description pairs, which DrawShortcuts walks in order and splits across two columns by a
 * running line count. The constructor sets a first position from a fixed screen size,
 * RecalculateBounds recentres the panel on the actual screen, and cancelling hides it.
 */
using System.Linq;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI
{
    /// <summary>
    /// Modal dialog showing help and keyboard shortcuts
    /// </summary>
    public class HelpModal : UIModal
    {
        /// <summary>
        /// Each entry is a section title with its key and description pairs; sections and rows are
        /// drawn in array order, and adding rows moves the column split.
        /// </summary>
        private static readonly (string Section, (string Key, string Description)[] Shortcuts)[] Shortcuts =
        {
            ("Global",
            [
                ("F4", "Show this help"),
                ("F5", "Toggle Play/Stop"),
                ("Right Shift", "Play from beginning"),
                ("Ctrl+F5", "Play from cursor"),
                ("Ctrl+Right Shift", "Resume from cursor"),
                ("F6", "Rewind"),
                ("Space", "Toggle recording"),
                ("Tab", "Switch editor mode"),
                ("Ctrl+N", "New project"),
                ("Ctrl+O", "Open project"),
                ("Ctrl+S", "Save project"),
                ("Ctrl+E", "Export to assembly"),
                ("Ctrl+Z", "Undo"),
                ("Ctrl+Y", "Redo")
            ]),
            ("Instruments",
            [
                ("1-8", "Select instrument"),
                ("Shift+1-4", "Mute/unmute channel"),
                ("F1/F2", "Previous/Next octave")
            ]),
            ("Tracker",
            [
                ("Arrow Keys", "Move cursor"),
                ("Page Up/Down", "Jump 16 rows"),
                ("Z-M, Comma, Period", "Piano white keys"),
                ("S, D, G, H, J, L", "Piano black keys"),
                ("T", "Note-off (kill note)"),
                ("Delete/Backspace", "Clear note"),
                ("Enter", "Preview current row"),
                ("Ctrl+C", "Copy segment"),
                ("Ctrl+V", "Paste segment"),
                ("Ctrl+X", "Clear segment"),
                ("Ctrl+1-8", "Change note instrument"),
                ("F8/F9", "Transpose semitone down/up"),
                ("Shift+F8/F9", "Transpose octave down/up")
            ]),
            ("Arrangement",
            [
                ("Arrow Keys", "Navigate"),
                ("0-9, A-F", "Set segment ID"),
                ("Delete", "Clear position"),
                ("C", "Copy row"),
                ("P", "Paste row")
            ]),
            ("Sample Editor",
            [
                ("Click waveform", "Select instrument"),
                ("R", "Rename instrument"),
                ("Drag knobs", "Adjust parameters")
            ])
        };

        private const float Padding = 20;
        private const float LineHeight = 20;
        private const float SectionSpacing = 10;

        public HelpModal()
        {
            // Calculate centered position
            int screenWidth = 1200;
            int screenHeight = 1024;
            float modalWidth = 800;
            float modalHeight = 620;
            
            // Centres the panel on a fixed 1200 by 1024 area: (1200 - 800) / 2 = 200 and (1024 -
            // 620) / 2 = 202 give the top-left corner.
            Bounds = new Rectangle(
                (screenWidth - modalWidth) / 2,
                (screenHeight - modalHeight) / 2,
                modalWidth,
                modalHeight
            );
        }

        public override void Draw()
        {
            // While the modal is hidden nothing is drawn, not even the overlay.
            if (!IsVisible) return;

            // The overlay uses the live screen size, so it covers the window even when Bounds came
            // from the fixed size in the constructor.
            int screenWidth = Raylib.GetScreenWidth();
            int screenHeight = Raylib.GetScreenHeight();
            
            // Draw overlay
            Raylib.DrawRectangle(0, 0, screenWidth, screenHeight, UITheme.ModalOverlayBackground);
            
            // Draw panel
            Raylib.DrawRectangleRec(Bounds, UITheme.BackgroundColor);
            Raylib.DrawRectangleLinesEx(Bounds, 2, UITheme.OutlineLight);
            
            // Draw title
            string title = "Keyboard Shortcuts";
            Raylib.DrawTextEx(UITheme.DefaultFont, title, new Vector2(Bounds.X + Padding, Bounds.Y + Padding), 20, 1, UITheme.ArrangementHeaderText);
            
            // Draw shortcut sections in two columns
            DrawShortcuts();
        }

        private void DrawShortcuts()
        {
            // Content starts 60 pixels below the panel top, under the title, and the second column
            // starts at the panel's midpoint plus Padding.
            float sectionY = Bounds.Y + Padding + 40;
            float column1X = Bounds.X + Padding;
            float column2X = Bounds.X + Bounds.Width / 2 + Padding;
            // Every header and every shortcut counts as one line. With the current table that is
            // 15 + 4 + 14 + 6 + 4 = 43 lines, so halfway is 21.
            int halfway = Shortcuts.Sum(s => s.Shortcuts.Length + 1) / 2;
        
            float currentX = column1X;
            float currentY = sectionY;
            int shortcutCount = 0;
            bool firstColumn = true;
        
            foreach (var (section, shortcuts) in Shortcuts)
            {
                // Check if we need to switch columns
                if (shortcutCount >= halfway && firstColumn)
                {
                    currentX = column2X;
                    currentY = sectionY;
                    firstColumn = false;
                }
            
                // Section header
                Raylib.DrawTextEx(UITheme.DefaultFont, section, new Vector2(currentX, currentY), 18, 1, UITheme.ArrangementHeaderText);
                currentY += LineHeight + 5;
            
                shortcutCount++;
            
                // Shortcuts
                foreach (var (key, description) in shortcuts)
                {
                    // Check if we need to switch columns mid-section
                    if (shortcutCount >= halfway && firstColumn)
                    {
                        currentX = column2X;
                        currentY = sectionY;
                        firstColumn = false;
                    }
                
                    // Key box
                    string keyText = key;
                    // The key box fits the measured key text plus 5 pixels on each side, and the
                    // description starts 10 pixels after the box.
                    Vector2 keySize = Raylib.MeasureTextEx(UITheme.DefaultFont, keyText, 16, 1);
                    Rectangle keyBox = new Rectangle(currentX, currentY, keySize.X + 10, 20);
                    Raylib.DrawRectangleRec(keyBox, UITheme.KeyBoxBackground);
                    Raylib.DrawRectangleLinesEx(keyBox, 1, UITheme.OutlineLight);
                    Raylib.DrawTextEx(UITheme.DefaultFont, keyText, new Vector2(currentX + 5, currentY + 2), 16, 1, UITheme.TextPrimary);
                
                    // Description
                    Raylib.DrawTextEx(UITheme.DefaultFont, description, new Vector2(currentX + keySize.X + 20, currentY + 2), 16, 1, UITheme.TextSecondary);
                
                    currentY += LineHeight;
                    shortcutCount++;
                }
            
                // The gap between sections does not add to shortcutCount, so it does not move the
                // column split.
                currentY += SectionSpacing;
            }
        
            // Footer
            string footer = "Press ESC or F4 to close";
            Vector2 footerSize = Raylib.MeasureTextEx(UITheme.DefaultFont, footer, 16, 1);
            // The footer is centred and placed 30 pixels above the panel bottom, wherever the
            // columns end.
            Raylib.DrawTextEx(UITheme.DefaultFont, footer,
                new Vector2(Bounds.X + (Bounds.Width - footerSize.X) / 2, Bounds.Y + Bounds.Height - 30),
                16, 1, UITheme.TextSecondary);
        }

        protected override void RecalculateBounds()
        {
            // Centered modal: a standard 700x600 size on the current screen
            int screenWidth = Raylib.GetScreenWidth();
            int screenHeight = Raylib.GetScreenHeight();
            float modalWidth = 700;
            float modalHeight = 600;

            // Example: a 1280 by 720 screen gives the top-left corner (290, 60).
            Bounds = new Rectangle(
                (screenWidth - modalWidth) / 2,
                (screenHeight - modalHeight) / 2,
                modalWidth,
                modalHeight
            );
        }
        
        protected override void OnCancel()
        {
            // Cancelling only hides the modal; the instance and its bounds are kept.
            Hide();
        }
    }
}
