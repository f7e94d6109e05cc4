/*
 * Draws a fixed-height bar across the top of the window, with a title on the left, a row of
 * toolbar buttons in the middle and a running time on the right. Each button forwards to
 * InputManager, UIManager or Program, so the bar keeps no state beyond its child components.
 * UpdateLayout places the children from the given bounds, UpdateFullscreenState decides whether
 * Quit is shown, and Update rewrites the runtime text every frame from MusicData.
 */
using System;
using System.Numerics;
using Raylib_cs;
using TrickyTracker.Input;
using TrickyTracker.Core;

namespace TrickyTracker.UI
{
    /// <summary>
    /// Header bar with title, runtime, and file operations
    /// </summary>
    public class HeaderBar : UIComponent
    {
        private const float DefaultHeight = 40;

        private readonly UILabel _titleLabel;
        private readonly UILabel _runtimeLabel;

        // Unified toolbar panel
        private readonly UIButtonPanel _toolbarPanel;

        // Individual buttons that need special handling
        private readonly UIButton _quitButton;

        public HeaderBar()
        {
            // The bar starts at full screen width and DefaultHeight; UpdateLayout later replaces
            // these bounds and moves the children.
            Bounds = new Rectangle(0, 0, Raylib.GetScreenWidth(), DefaultHeight);

            // Title
            _titleLabel = new UILabel("TrickyTracker", 20, UITheme.TextPrimary);
            AddChild(_titleLabel);

            // Runtime display (right-aligned)
            _runtimeLabel = new UILabel("00:00", 16, UITheme.TextSecondary);
            AddChild(_runtimeLabel);

            // Unified toolbar panel with all buttons
            _toolbarPanel = new UIButtonPanel()
                .SetSpacing(4)
                .SetPadding(4)
                .SetVertical(false);

            // Playback buttons
            _toolbarPanel.AddButton(new UIButton("Play", InputManager.TogglePlayback)
                .SetTooltip("Play (Space or F5)"))
                .AddButton(new UIButton("Resume", InputManager.PlayFromCursor)
                .SetTooltip("Play from cursor (Ctrl+F5)"))
                .AddButton(new UIButton("Rewind", InputManager.RewindToStart)
                .SetTooltip("Rewind (F6)"))
                .AddButton(new UIButton("Record", InputManager.ToggleRecording)
                .SetTooltip("Record (Space)"))
                // File operation buttons
                .AddButton(new UIButton("New", () => UIManager.CreateNewProject())
                .SetTooltip("New (Ctrl+N)"))
                .AddButton(new UIButton("Load", () => UIManager.ShowFileBrowserForLoad())
                .SetTooltip("Load (Ctrl+O)"))
                .AddButton(new UIButton("Save", () => UIManager.ShowFileBrowserForSave())
                .SetTooltip("Save (Ctrl+S)"))
                .AddButton(new UIButton("Export", () => UIManager.ShowExportPanel())
                .SetTooltip("Export (Ctrl+E)"))
                // Action buttons
                .AddButton(new UIButton("Info", () => UIManager.ShowInfoView())
                .SetTooltip("Project Info (Ctrl+I)"))
                .AddButton(new UIButton("Help", () => UIManager.ToggleHelpModal())
                .SetTooltip("Help (F4)"))
                .AddButton(new UIButton("Config", () => UIManager.ShowConfigView())
                .SetTooltip("Settings (Ctrl+,)"))
                .AddButton(new UIButton("About", () => UIManager.ShowAboutModal())
                .SetTooltip("About TrickyTracker"));

            // Quit is kept in a field because its visibility changes later; it is added last, so
            // it takes the final slot in the panel.
            _quitButton = new UIButton("Quit", () => Program.RequestQuit());
            _quitButton.SetTooltip("Quit (Ctrl+Q)");

            // Quit button - conditionally shown in UpdateFullscreenState()
            _quitButton.Visible = false;
            // The button starts hidden and stays that way until UpdateFullscreenState is called.
            _toolbarPanel.AddButton(_quitButton);


            AddChild(_toolbarPanel);
        }

        public void UpdateFullscreenState()
        {
            // Show quit button only in borderless fullscreen mode (hide when windowed)
            _quitButton.Visible = Raylib.IsWindowState(ConfigFlags.BorderlessWindowMode);
        }

        public void UpdateLayout(Rectangle bounds)
        {
            Bounds = bounds;
            
            // Left side: Title
            _titleLabel.Bounds = new Rectangle(bounds.X + 10, bounds.Y + 10, 120, 30);

            // Center: Toolbar panel
            float toolbarX = bounds.X + 135;
            // The title takes x 10 to 130 and the runtime the last 70 pixels. On a 1200-pixel bar
            // the toolbar spans x 135 to 1120, which is 985 pixels, with 4 pixels trimmed top and
            // bottom.
            float toolbarWidth = bounds.Width - 135 - 80; // Leave space for runtime on right
            Rectangle panelBounds = new Rectangle(toolbarX, bounds.Y + 4, toolbarWidth, bounds.Height - 8);
            _toolbarPanel.SetBounds(panelBounds);

            // Right side: Runtime display
            _runtimeLabel.Bounds = new Rectangle(bounds.X + bounds.Width - 70, bounds.Y + 12, 60, 30);
        }

        public override void Update()
        {
            // Children update first; the runtime label is then rewritten on every frame.
            base.Update();

            // Update runtime display using precise floating point calculation
            int totalSteps = MusicData.ArrangementLength * MusicData.RowsPerSegment;
            // Each step counts as 8 / 50 = 0.16 s. Example: 16 arrangement entries of 64 rows give
            // 1024 steps, or 163.84 s, shown as 02:43. Minutes are not capped, so 100 or more show
            // three digits.
            double secondsPerStep = 8 / 50.0;
            double totalSeconds = totalSteps * secondsPerStep;
            int minutes = (int)(totalSeconds / 60);
            int seconds = (int)(totalSeconds % 60);
            _runtimeLabel.SetText($"{minutes:D2}:{seconds:D2}");
        }

        public override void Draw()
        {
            // Background and outline are drawn before base.Draw, so the labels and buttons appear
            // above them.
            Raylib.DrawRectangleRec(Bounds, UITheme.DialogTint);
            Raylib.DrawRectangleLinesEx(Bounds, 1, UITheme.TextSecondary);
            base.Draw();
        }

        internal float GetHeight()
        {
            // Returns the height from the last bounds set: 40 until UpdateLayout assigns another.
            return Bounds.Height;
        }
    }
}
