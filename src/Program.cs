/*
 * Runs the tracker from start to exit. Settings are loaded and a new project is created before the
 * window opens at the saved size. Audio and UI then start, and the help, changelog or update
 * status is queued. Each frame picks the theme from the recording state, updates input, audio and
 * UI in that order, then renders. The loop ends on a real window close or RequestQuit. After that
 * the window size and settings are saved, and audio shuts down before the window closes.
 */
using TrickyTracker.Core;
using TrickyTracker.Input;
using TrickyTracker.UI;
using Raylib_cs;

namespace TrickyTracker;

internal static class Program
{
    /// <summary>
    /// Set once after the startup update check and cleared on first use, so the status is raised a
    /// single time, inside the first frame after UIManager.Update.
    /// </summary>
    private static bool _showStartupUpdateStatus = false;
    
    public static bool ShouldQuit { get; private set; } = false;
    
    /// <summary>
    /// Takes effect at the next loop check, so the current frame finishes and the shutdown save
    /// still runs.
    /// </summary>
    public static void RequestQuit()
    {
        ShouldQuit = true;
    }
    
    [STAThread]
    public static void Main()
    {
        ConfigManager.Load();
        MusicData.NewProject();
        
        var title = "TrickyTracker";
        var windowWidth = ConfigManager.GetWindowWidth();
        var windowHeight = ConfigManager.GetWindowHeight();
        
        Raylib.InitWindow(windowWidth, windowHeight, title);
        // Escape closes modals, the browser and the info view, so it must not be raylib's exit key.
        Raylib.SetExitKey(KeyboardKey.Null);
        
        if (ConfigManager.IsFullscreen())
        {
            Raylib.ToggleBorderlessWindowed();
        }
        
        Raylib.SetTargetFPS(60);

        AudioEngine.Initialize();
        UIManager.Initialize();

        ShowChangelogOnStartup();

        // Check for updates on startup
        if (ConfigManager.GetAutoCheckForUpdates())
        {
            // Startup blocks for at most ten seconds. On timeout Wait returns false, and the
            // status is still flagged for display.
            UpdateChecker.CheckForUpdatesAsync().Wait(TimeSpan.FromSeconds(10));
            _showStartupUpdateStatus = true;
        }
        
        var shouldClose = false;
        while (!shouldClose && !ShouldQuit)
        {
            // Update recording theme color
            UITheme.Current = InputManager.IsRecording 
                ? UITheme.Recording 
                : UITheme.Default;
            
            var deltaTime = Raylib.GetFrameTime();

            InputManager.Update();
            AudioEngine.Update(deltaTime);
            UIManager.Update();

            if (_showStartupUpdateStatus)
            {
                UIManager.ShowStartupUpdateStatus();
                UpdateChecker.StartupNotificationShown = true;
                _showStartupUpdateStatus = false;
            }
            
            Raylib.BeginDrawing();
            Raylib.ClearBackground(UITheme.BackgroundColor);
            
            UIManager.Render();
            
            Raylib.EndDrawing();

            // Escape does not close the window, only a real close request does
            shouldClose = Raylib.WindowShouldClose() && !Raylib.IsKeyPressed(KeyboardKey.Escape);
        }

        // Save current window size before closing (only if not fullscreen)
        try
        {
            // Skipped in borderless mode, so the stored size stays the last windowed size rather
            // than the full screen.
            if (!Raylib.IsWindowState(ConfigFlags.BorderlessWindowMode))
            {
                ConfigManager.SetInt("WindowWidth", Raylib.GetScreenWidth());
                ConfigManager.SetInt("WindowHeight", Raylib.GetScreenHeight());
            }
            ConfigManager.Save();
        }
        catch
        {
            // Ignore save errors on shutdown
        }

        AudioEngine.Shutdown();
        Raylib.CloseWindow();
    }
    
    private static void ShowChangelogOnStartup()
    {
        // On the first run the help modal is shown and the method returns, so the changelog never
        // appears on that run.
        if (ConfigManager.IsFirstRun)
        {
            // Show manual on first run
            UIManager.ToggleHelpModal();
            return;
        }
        
        if (!ConfigManager.ShowChangelogOnStartup())
        {
            return;
        }
        
        // Load and show changelog
        var changelogPath = "data/changelog.txt";
        if (File.Exists(changelogPath))
        {
            try
            {
                var changelogText = File.ReadAllText(changelogPath);
                UIManager.ShowModal(new ChangelogModal(changelogText));
            }
            catch
            {
                // Ignore errors
            }
        }
    }
}
