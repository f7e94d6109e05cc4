/*
 * Focusable 20-pixel checkbox that toggles on a mouse click, or on Space while focused, and raises
 * OnChanged with the new state. GetValue and SetValue expose that state as a bool. Mouse clicks
 * reach OnClick through the base class click detection. When disabled it ignores input and draws
 * grey, with no check mark or focus border.
 */
using System.Numerics;
using Raylib_cs;
using System;

namespace TrickyTracker.UI;

public class UICheckbox : UIComponent, IPropertyEditor
{
    private bool _isHovered;
    private const int CHECKBOX_SIZE = 20;
    public bool Checked { get; set; }
    public event Action<bool>? OnChanged;

    public bool Enabled { get; set; } = true;
    public UICheckbox Enable()
    {
        Enabled = true;
        return this;
    }

    private Color _checkboxColor = Color.Gray;
    private Color _checkedColor = Color.Green;
    private Color _hoverColor = Color.LightGray;
    private Color _borderColor = new Color(90, 100, 130, 180);

    public UICheckbox(bool initialValue = false)
    {
        Checked = initialValue;
        CanFocus = true;
        Bounds = new Rectangle(0, 0, CHECKBOX_SIZE, CHECKBOX_SIZE);
    }

    public override void Update()
    {
        base.Update();
        // base.Update still runs first so children and tooltip tracking keep working; its click
        // path is blocked separately inside OnClick.
        if (!Enabled)
            return;
            
        

        var mousePosition = Raylib.GetMousePosition();
        _isHovered = Raylib.CheckCollisionPointRec(mousePosition, WorldBounds);
        if (HasFocus() && Raylib.IsKeyPressed(KeyboardKey.Space))
        {
            Toggle();
        } 
    }

    /// <summary>
    /// A second click within the base double-click window arrives through OnDoubleClick, whose
    /// default calls this again, so two quick clicks toggle twice and end where they started.
    /// </summary>
    protected override void OnClick()
    {
        if (!Enabled)
            return;
        Toggle();
        Console.WriteLine($"Checkbox toggled to {Checked}, Enabled {Enabled}");
    }

    public void Toggle()
    {
        Checked = !Checked;
        OnChanged?.Invoke(Checked);
    }

    private Color GetBoxColor()
    {
        return _isHovered ? _hoverColor : _checkboxColor;
    }

    public override void Draw()
    {
        Color boxColor = Enabled ? GetBoxColor() : Color.Gray;
        Raylib.DrawRectangleRec(WorldBounds, boxColor);
        Raylib.DrawRectangleLinesEx(WorldBounds, 2.0f, Enabled ? _borderColor : Color.DarkGray);

        if (Checked && Enabled)
        {
            // Check mark for checked
            Vector2 start1 = new Vector2(WorldPosition.X + 4, WorldPosition.Y + CHECKBOX_SIZE / 2);
            Vector2 end1 = new Vector2(WorldPosition.X + CHECKBOX_SIZE / 2, WorldPosition.Y + CHECKBOX_SIZE - 6);
            Vector2 start2 = new Vector2(WorldPosition.X + CHECKBOX_SIZE - 4, WorldPosition.Y + 4);
            
            // With the 20-pixel box the two strokes run from (4,10) to (10,14) and on to (16,4),
            // measured from the top-left corner.
            Raylib.DrawLineEx(start1, end1, 3.0f, _checkedColor);
            Raylib.DrawLineEx(end1, start2, 3.0f, _checkedColor);
        }
        
        // Draw focus border
        if (HasFocus() && Enabled)
        {
            // The focus outline sits 2 pixels outside the box on every side.
            Raylib.DrawRectangleLinesEx(new Rectangle(WorldPosition.X - 2, WorldPosition.Y - 2, Bounds.Width + 4, Bounds.Height + 4), 1.0f, Color.Yellow);
        }
        base.Draw();
    }

    public object? GetValue()
    {
        return Checked;
    }

    /// <summary>
    /// The state is set without raising OnChanged, and values that are not bools are ignored.
    /// </summary>
    public void SetValue(object value)
    {
        if (value is bool b)
        {
            Checked = b;            
        }
    }
}
