/*
 * Builds a small panel with a title and three full-width buttons stacked vertically: two call
 * UIManager export methods and one asks UIManager to hide the panel. The constructor only creates
 * and attaches the children. UpdateLayout must run before the panel is shown to give the panel and
 * its children sizes and positions, and Draw then paints the background and border before the
 * children.
 */
using Raylib_cs;

namespace TrickyTracker.UI;

/// <summary>
/// Modal panel that offers project export formats.
/// </summary>
public class ExportPanel : UIComponent
{
    private readonly UIButton _exportAsmButton;
    private readonly UIButton _exportBinaryButton;
    private readonly UIButton _cancelButton;
    private readonly UILabel _titleLabel;

    private const int TopMargin = 20;
    private const int BottomMargin = 12;
    private const int ButtonHeight = 28;
    private const int ButtonSpacing = 10;
    private const int PanelMinWidth = 400;

    public ExportPanel()
    {
        BackgroundColor = new Color(50, 50, 60, 255);
        BorderColor = Color.Gray;
        BorderWidth = 2;

        // Title label
        _titleLabel = new UILabel("Export Project", 16, UITheme.TextPrimary);
        AddChild(_titleLabel);

        // Export to Assembly button
        _exportAsmButton = new UIButton("Export to Assembly (.s)", () => UIManager.ExportProjectAssembly());
        _exportAsmButton.SetTooltip("Export as 68k assembly (code + data split)");
        AddChild(_exportAsmButton);

        // Export to Binary button
        _exportBinaryButton = new UIButton("Export to Binary (detached)", () => UIManager.ExportProjectBinary());
        _exportBinaryButton.SetTooltip("Export as binary detached format");
        AddChild(_exportBinaryButton);

        // Cancel button
        _cancelButton = new UIButton("Cancel", () => UIManager.HideExportPanel());
        AddChild(_cancelButton);
    }

    /// <summary>
    /// Update layout based on container bounds (call after window is ready).
    /// </summary>
    public void UpdateLayout(Rectangle containerBounds)
    {
        // With an 800 by 600 container the width is max(400, 760) = 760; containers narrower than
        // 440 fall back to the 400 minimum.
        int panelWidth = Math.Max(PanelMinWidth, (int)containerBounds.Width - 40);
        // Top margin, 40 for the title, three buttons, two gaps and bottom margin: 20 + 40 + 84 +
        // 20 + 12 = 176.
        int panelHeight = TopMargin + 40 + ButtonHeight * 3 + ButtonSpacing * 2 + BottomMargin;

        // Centers horizontally: x = 20 for an 800-wide container, but (300 - 400) / 2 = -50 for a
        // 300-wide one, so the panel overhangs both edges.
        int panelX = (int)((containerBounds.Width - panelWidth) / 2);
        int panelY = (int)((containerBounds.Height) * 0.2f);

        Bounds = new Rectangle(panelX, panelY, panelWidth, panelHeight);

        int yOffset = TopMargin;

        // Title
        _titleLabel.Bounds = new Rectangle(15, yOffset, panelWidth - 30, 25);
        yOffset += 40;

        // Buttons
        int buttonWidth = panelWidth - 30;
        _exportAsmButton.At(15, yOffset).Size(buttonWidth, ButtonHeight);
        yOffset += ButtonHeight + ButtonSpacing;

        _exportBinaryButton.At(15, yOffset).Size(buttonWidth, ButtonHeight);
        yOffset += ButtonHeight + ButtonSpacing;

        // The cancel button spans 136 to 164, leaving the 12-pixel bottom margin inside the 176
        // height.
        _cancelButton.At(15, yOffset).Size(buttonWidth, ButtonHeight);
    }

    public override void Draw()
    {
        if (!Visible) return;

        // Draw panel background and border
        Raylib.DrawRectangleRec(WorldBounds, BackgroundColor);
        Raylib.DrawRectangleLinesEx(WorldBounds, BorderWidth, BorderColor);

        // Draw children (buttons)
        base.Draw();
    }
}
