/*
 * Shows a fixed 600 by 400 info box centred on screen over a dimmed backdrop, with a title,
 * centred text lines and a close hint. Cancelling only hides it. The bounds are computed in the
 * constructor from the screen size at that moment, while Draw reads the screen size again for the
 * overlay.
 */
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI
{
    public class AboutModal : UIModal
    {
        public AboutModal()
        {
            RecalculateBounds();
        }

        protected override void RecalculateBounds()
        {
            var screenW = Raylib.GetScreenWidth();
            var screenH = Raylib.GetScreenHeight();
            float modalW = 600f;
            float modalH = 400f;
            // On a 1280x720 screen, X is (1280-600)/2 = 340 and Y is (720-400)/2 = 160. A screen
            // narrower than 600 gives a negative X.
            Bounds = new Rectangle((screenW - modalW) / 2f, (screenH - modalH) / 2f, modalW, modalH);
        }

        protected override void OnCancel()
        {
            Hide();
        }

        public override void Draw()
        {
            if (!IsVisible) return;

            var screenW = Raylib.GetScreenWidth();
            var screenH = Raylib.GetScreenHeight();

            // Dim overlay
            Raylib.DrawRectangle(0, 0, screenW, screenH, UITheme.ModalOverlayBackground);
            
            // Modal background
            Raylib.DrawRectangleRec(Bounds, UITheme.BackgroundColor);
            Raylib.DrawRectangleLinesEx(Bounds, 2f, UITheme.OutlineLight);

            // Title
            float titleY = Bounds.Y + 60f;
            string title = "TrickyTracker";
            Vector2 titleSize = Raylib.MeasureTextEx(UITheme.DefaultFont, title, 32f, 1f);
            Raylib.DrawTextEx(UITheme.DefaultFont, title, new Vector2(Bounds.X + Bounds.Width / 2f - titleSize.X / 2f, titleY), 
                32f, 1f, new Color(200, 180, 255, 255));

            // Content
            titleY += 50f;
            var lines = new[]
            {
                "A compact music tracker intended for creating",
                "compression-friendly music for Amiga intros.",
                "",
                "Created by Jane Doe (Example Crew)",
                "while developing the Example Crew intro '5 percent'.",
                "",
                "Get the latest version at:",
                "https://tracker.example/trickytracker",
                "",
                "Contact: contact@tracker.example"
            };

            foreach (var line in lines)
            {
                // Blank entries add a 10-pixel gap instead of the 22-pixel line step.
                if (string.IsNullOrEmpty(line))
                {
                    titleY += 10f;
                    continue;
                }

                Vector2 lineSize = Raylib.MeasureTextEx(UITheme.DefaultFont, line, 15f, 1f);
                Raylib.DrawTextEx(UITheme.DefaultFont, line, 
                    new Vector2(Bounds.X + Bounds.Width / 2f - lineSize.X / 2f, titleY), 
                    15f, 1f, UITheme.TextPrimary);
                // With seven text lines and three blanks, the last line lands at offset 272 and
                // the cursor ends at 294, clear of the hint drawn at 360.
                titleY += 22f;
            }

            // Close instruction
            string closeText = "Press ESC to close";
            Vector2 closeSize = Raylib.MeasureTextEx(UITheme.DefaultFont, closeText, 14f, 1f);
            Raylib.DrawTextEx(UITheme.DefaultFont, closeText, 
                new Vector2(Bounds.X + Bounds.Width / 2f - closeSize.X / 2f, Bounds.Y + Bounds.Height - 40f), 
                14f, 1f, UITheme.TextSecondary);
        }
    }
}
