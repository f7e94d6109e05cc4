/*
 * Clickable text button that is sized once from its measured text plus padding. Each frame it
 * tracks whether the mouse is over it and runs its click callback on a left press inside its world
 * bounds. It draws a filled, outlined box with the text centred, and the Set methods return the
 * button so calls can be chained after construction.
 */
using System;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

public class UIButton : UIComponent
{
    private string _text;
    private readonly Action? _onClick;
    private Color _backgroundColor;
    private Color _hoverColor;
    private Color _textColor;
    private Color _borderColor;
    private bool _isHovered;
    private const int FontSize = 16;
    private const float PaddingX = 12;
    private const float PaddingY = 6;

    public UIButton(string text, Action? onClick = null)
    {
        _text = text;
        _onClick = onClick;
        _backgroundColor = UITheme.ToolbarButtonDefault;
        _hoverColor = UITheme.ToolbarButtonHovered;
        _textColor = UITheme.TextPrimary;
        _borderColor = UITheme.OutlineNeutral;
        RecalculateSize();
    }

    private void RecalculateSize()
    {
        var measured = Raylib.MeasureTextEx(UITheme.DefaultFont, _text, FontSize, 1.0f);
        // Only a button whose width is still zero gets sized, so bounds set earlier are kept; e.g.
        // text measuring 40 by 16 gives a 64 by 28 button (12 padding left and right, 6 top and
        // bottom).
        if (Bounds.Width == 0)
        {
            Bounds = new Rectangle(
                Bounds.X,
                Bounds.Y,
                measured.X + PaddingX * 2,
                measured.Y + PaddingY * 2
            );
        }
    }

    /// <summary>
    /// Only the drawn text changes; the size measured in the constructor is not recomputed.
    /// </summary>
    public UIButton SetText(string text)
    {
        _text = text;
        return this;
    }

    public UIButton SetColors(Color background, Color hover, Color text)
    {
        _backgroundColor = background;
        _hoverColor = hover;
        _textColor = text;
        return this;
    }

    public UIButton SetTooltip(string tooltip)
    {
        TooltipText = tooltip;
        return this;
    }

    public UIButton SetBorderColor(Color border)
    {
        _borderColor = border;
        return this;
    }

    public override void Update()
    {
        base.Update();
        var mousePosition = Raylib.GetMousePosition();
        _isHovered = Raylib.CheckCollisionPointRec(mousePosition, WorldBounds);
        
        // The callback fires on the press frame, not on release. base.Update has already run its
        // own click detection, and UIButton leaves that OnClick as the empty default.
        if (_isHovered && Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            _onClick?.Invoke();
        }
    }

    public override void Draw()
    {
        Color bg = _isHovered ? _hoverColor : _backgroundColor;
        Raylib.DrawRectangleRec(WorldBounds, bg);
        Raylib.DrawRectangleLinesEx(WorldBounds, 1.0f, _borderColor);
        
        var textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, _text, FontSize, 1.0f);
        // Text is centred in the box, e.g. a 64-wide button with 40-wide text starts the text 12
        // pixels in from the left edge.
        var textX = WorldBounds.X + (WorldBounds.Width - textSize.X) / 2;
        var textY = WorldBounds.Y + (WorldBounds.Height - textSize.Y) / 2;
        
        Raylib.DrawTextEx(
            UITheme.DefaultFont,
            _text,
            new Vector2(textX, textY),
            FontSize,
            1.0f,
            _textColor
        );
    }
}
