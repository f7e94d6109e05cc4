/*
 * Lays out a row or column of buttons inside a tinted, outlined panel, giving each visible button
 * an equal share of the space left after padding and gaps. Layout reruns when a button is added,
 * when the direction changes or when SetBounds is called. The spacing and padding setters only
 * store values, so set them before those calls.
 */
using System.Collections.Generic;
using System.Linq;
using Raylib_cs;

namespace TrickyTracker.UI;

public class UIButtonPanel : UIComponent
{
    private readonly List<UIButton> _buttons = new();
    private float _buttonSpacing = 5.0f;
    private float _padding = 5.0f;
    private bool _isVertical = false;

    public UIButtonPanel SetSpacing(float spacing)
    {
        _buttonSpacing = spacing;
        return this;
    }

    public UIButtonPanel SetPadding(float padding)
    {
        _padding = padding;
        return this;
    }

    public UIButtonPanel SetVertical(bool vertical)
    {
        _isVertical = vertical;
        LayoutButtons();
        return this;
    }

    public UIButtonPanel AddButton(UIButton button)
    {
        _buttons.Add(button);
        AddChild(button);
        LayoutButtons();
        return this;
    }

    private void LayoutButtons()
    {
        if (_buttons.Count == 0) return;

        // Filter to visible buttons only
        var visibleButtons = _buttons.Where(b => b.Visible).ToList();
        if (visibleButtons.Count == 0) return;

        if (_isVertical)
        {
            float buttonHeight = (Bounds.Height - _padding * 2 - _buttonSpacing * (visibleButtons.Count - 1)) / visibleButtons.Count;
            float buttonWidth = Bounds.Width - _padding * 2;
            
            for (int i = 0; i < visibleButtons.Count; i++)
            {
                float x = _padding;
                float y = _padding + i * (buttonHeight + _buttonSpacing);
                visibleButtons[i].Bounds = new Rectangle(x, y, buttonWidth, buttonHeight);
            }
        }
        else
        {
            // Example: width 200, padding 5, spacing 5 and three buttons give (200 - 10 - 10) / 3
            // = 60 each, at x 5, 70 and 135; these positions are relative to the panel because
            // children add their parent's world position.
            float buttonWidth = (Bounds.Width - _padding * 2 - _buttonSpacing * (visibleButtons.Count - 1)) / visibleButtons.Count;
            float buttonHeight = Bounds.Height - _padding * 2;
            
            for (int i = 0; i < visibleButtons.Count; i++)
            {
                float x = _padding + i * (buttonWidth + _buttonSpacing);
                float y = _padding;
                visibleButtons[i].Bounds = new Rectangle(x, y, buttonWidth, buttonHeight);
            }
        }
    }

    /// <summary>
    /// Use this rather than assigning Bounds directly, since this class does not relayout from the
    /// Bounds setter.
    /// </summary>
    public void SetBounds(Rectangle bounds)
    {
        Bounds = bounds;
        LayoutButtons();
    }

    public override void Draw()
    {
        Raylib.DrawRectangleRec(WorldBounds, UITheme.DialogTint);
        Raylib.DrawRectangleLinesEx(WorldBounds, 1.0f, UITheme.OutlineNeutral);
        base.Draw();
    }
}
