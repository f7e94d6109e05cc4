/*
 * Text label drawn at its world position in the theme font. Its text is fixed, set directly, or
 * pulled from a provider function on each Update.
 */
using System;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

public class UILabel : UIComponent
{
    private string _text;
    private int _fontSize;
    private Color _textColor;
    private Func<string>? _textProvider;

    public UILabel(string text, int fontSize = 14, Color? textColor = null)
    {
        _text = text;
        _fontSize = fontSize;
        _textColor = textColor ?? UITheme.TextPrimary;
    }

    public string CurrentText => _text;
    public int FontSize => _fontSize;
    public Color Color 
    { 
        get => _textColor; 
        set => _textColor = value; 
    }

    public void SetText(string text)
    {
        _text = text;
    }

    public void SetTextProvider(Func<string> provider)
    {
        _textProvider = provider;
    }

    public override void Update()
    {
        // Once a provider is set, it overwrites any SetText value every frame, before the base
        // update runs.
        if (_textProvider != null) _text = _textProvider();
        base.Update();
    }

    public override void Draw()
    {
        
        // Draw text
        Raylib.DrawTextEx(
            UITheme.DefaultFont,
            _text,
            WorldPosition,
            _fontSize,
            1.0f,
            _textColor
        );
       // Text drawing ignores the Bounds width and height, so the drawn text and the clickable
       // area given by Bounds are independent of each other.
       base.Draw();
    }

    internal void SetFontSize(int size)
    {
        _fontSize = size;
    }
}
