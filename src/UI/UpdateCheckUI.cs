/*
 * Shows a fixed-size button that starts an update check when clicked and reports the result as a
 * toast. Update watches for the click and launches UpdateChecker's async check. Draw paints the
 * button with hover feedback and centered text. A continuation attached to the check shows the
 * outcome.
 */
namespace TrickyTracker.UI;

using System.Numerics;
using Raylib_cs;
using TrickyTracker.Core;

public class UpdateCheckUI : UIComponent
{
    private const int ButtonWidth = 100;
    private const int ButtonHeight = 24;

    private bool _isChecking;
    private string _statusText = "Check now";

    public UpdateCheckUI()
    {
        Bounds = new Rectangle(0, 0, ButtonWidth, ButtonHeight);
    }

    public override void Draw()
    {
        // Nothing is drawn until layout has given the button a non-empty world size.
        if (WorldBounds.Width <= 0 || WorldBounds.Height <= 0)
        {
            return;
        }

        var rect = new Rectangle(WorldBounds.X, WorldBounds.Y, ButtonWidth, ButtonHeight);
        var isHovered = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), rect);
        var color = isHovered && !_isChecking ? UITheme.ToolbarButtonHovered : UITheme.ToolbarButtonDefault;

        Raylib.DrawRectangleRounded(rect, 0.2f, 4, color);
        Raylib.DrawRectangleRoundedLines(rect, 0.2f, 4, UITheme.BorderColor);

        var fontSize = UITheme.ScaleFont(13);
        var textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, _statusText, fontSize, 1.0f);
        // Centers the text in the fixed 100x24 box: text measured at 60 px wide starts 20 px from
        // the left edge.
        var textPos = new Vector2(
            WorldBounds.X + (ButtonWidth - textSize.X) / 2.0f,
            WorldBounds.Y + (ButtonHeight - textSize.Y) / 2.0f);

        Raylib.DrawTextEx(UITheme.DefaultFont, _statusText, textPos, fontSize, 1.0f, UITheme.TextPrimary);
    }

    private UpdateChecker.CheckStatus _lastNotifiedStatus;

    public override void Update()
    {
        // A click starts a check only when neither this button's flag nor UpdateChecker's own
        // status shows a check in progress, so repeated clicks do not start a second one.
        if (!_isChecking && UpdateChecker.CurrentStatus != UpdateChecker.CheckStatus.Checking)
        {
            var rect = new Rectangle(WorldBounds.X, WorldBounds.Y, ButtonWidth, ButtonHeight);
            var isHovered = Raylib.CheckCollisionPointRec(Raylib.GetMousePosition(), rect);
            if (isHovered && Raylib.IsMouseButtonPressed(MouseButton.Left) && !UIManager.ShouldBlockMouseInput)
            {
                _isChecking = true;
                // The cache and the startup-notification flag are cleared before the check starts,
                // so the toast reports the result of this new check.
                UpdateChecker.ResetCache();
                UpdateChecker.StartupNotificationShown = false;
                UpdateChecker.CheckForUpdatesAsync().ContinueWith(_ =>
                {
                    _isChecking = false;
                    ShowUpdateStatusToast();
                });
            }
        }
    }

    private void ShowUpdateStatusToast()
    {
        _lastNotifiedStatus = UpdateChecker.CurrentStatus;

        // An error message takes precedence over any status. Otherwise UpToDate gives a notice,
        // UpdateAvailable with a known version gives a warning, and any other status shows no
        // toast.
        if (!string.IsNullOrEmpty(UpdateChecker.ErrorMessage))
        {
            UIManager.Toast(UpdateChecker.ErrorMessage, level: ToastManager.Severity.Error);
            return;
        }

        if (UpdateChecker.CurrentStatus == UpdateChecker.CheckStatus.UpToDate)
        {
            UIManager.Toast("Up to date", level: ToastManager.Severity.Notice);
            return;
        }

        if (UpdateChecker.CurrentStatus == UpdateChecker.CheckStatus.UpdateAvailable && UpdateChecker.LatestVersion != null)
        {
            UIManager.Toast($"New version {UpdateChecker.LatestVersion.Version} available", level: ToastManager.Severity.Warning);
        }
    }

    /// <summary>
    /// Stays 24 regardless of the font scale applied to the label.
    /// </summary>
    public override float GetPreferredHeight() => ButtonHeight;
}
