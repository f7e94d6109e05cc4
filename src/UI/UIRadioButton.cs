using System;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

/// <summary>
/// Radio button has an indicator and is part of a group. 
/// </summary>
public class UIRadioButton : UIComponent, IPropertyEditor
{
    private bool _isHovered;
    private const int RADIUS = 9;
    private const int DIAMETER = 18;
    
    /// <summary>The group this radio button belongs to</summary>
    public string GroupId { get; }
    
    /// <summary>The value this radio button represents when selected</summary>
    public string Value { get; }
    
    /// <summary>Whether this radio button is currently selected</summary>
    public bool Selected { get; private set; }
    
    /// <summary>Reference to the parent UIPropertyBox for group coordination</summary>
    internal UIPropertyBox? PropertyBox { get; set; }
    
    /// <summary>Event fired when this radio button is selected</summary>
    public event Action<UIRadioButton>? OnSelected;

    public bool Enabled { get; set; } = true;
    public UIRadioButton Enable()
    {
        Enabled = true;
        return this;
    }

    private Color _circleColor = new Color(90, 100, 130, 255);
    private Color _hoverColor = new Color(120, 140, 180, 255);
    private Color _dotColor = Color.Yellow;

    public UIRadioButton(string groupId, string value, bool selected = false)
    {
        GroupId = groupId;
        Value = value;
        Selected = selected;
        CanFocus = true;
        
        // Calculate bounds based on text width
        var textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, value, 16, 1.0f);
        // The width is the 18 px circle, an 8 px gap and the label at font size 16.
        float width = 26 + textSize.X; // icon (18) + padding (8) + text width
        Bounds = new Rectangle(0, 0, width, DIAMETER);
    }

    public override void Update()
    {
        // The base Update runs before the Enabled check, so click detection still runs while the
        // button is disabled.
        base.Update();
        if (!Enabled)
            return;
            
        var mousePosition = Raylib.GetMousePosition();
        _isHovered = Raylib.CheckCollisionPointRec(mousePosition, WorldBounds);
        
        // Handle mouse click
        if (_isHovered && Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            // A press while hovering selects; selecting again is allowed and raises OnSelected
            // once more.
            Select();
        }
        
        // Handle keyboard (space key when focused)
        if (HasFocus() && Raylib.IsKeyPressed(KeyboardKey.Space))
        {
            Select();
        }
    }
    
    /// <summary>Selects this radio button and deselects others in the group</summary>
    public void Select()
    {
        // Order matters: this button is set first, then the box clears the others in the group,
        // then listeners run.
        Selected = true;
        PropertyBox?.DeselectOthersInGroup(this);
        OnSelected?.Invoke(this);
    }
    
    /// <summary>Deselects this radio button (called by PropertyBox)</summary>
    internal void Deselect()
    {
        Selected = false;
    }

    private Color GetCircleColor()
    {
        return _isHovered ? _hoverColor : _circleColor;
    }

    public override void Draw()
    {
        Color circleColor = Enabled ? GetCircleColor() : Color.Gray;
        
        // Outer circle
        Raylib.DrawCircle((int)(WorldPosition.X + RADIUS), (int)(WorldPosition.Y + RADIUS), RADIUS, circleColor);
        Raylib.DrawCircleLines((int)(WorldPosition.X + RADIUS), (int)(WorldPosition.Y + RADIUS), RADIUS, Enabled ? Color.Gray : Color.DarkGray);

        // Selection dot
        if (Selected && Enabled)
        {
            Raylib.DrawCircle((int)(WorldPosition.X + RADIUS), (int)(WorldPosition.Y + RADIUS), 6, _dotColor);
        }
        
        // Draw focus border
        if (HasFocus() && Enabled)
        {
            Raylib.DrawCircleLines((int)(WorldPosition.X + RADIUS), (int)(WorldPosition.Y + RADIUS), RADIUS + 2, Color.Yellow);
        }

        Color textColor = Enabled ? (Selected ? UITheme.TextPrimary : UITheme.TextSecondary) : Color.DarkGray;
        // The label starts past the circle and the 8 px gap, 2 px down, so it sits level with the
        // circle.
        var textPosition = new Vector2(WorldPosition.X + DIAMETER + 8, WorldPosition.Y + 2);
        Raylib.DrawTextEx(UITheme.DefaultFont, Value, textPosition, 16, 1.0f, textColor);
        base.Draw();

    }

    public object? GetValue()
    {
        return Selected;
    }

    public void SetValue(object value)
    {
        if (value is bool b)
        {
            // A true value goes through Select, which raises OnSelected; false only clears this
            // button and raises nothing.
            if (b)
                Select();
            else
                Deselect();
        }
    }
}
