using System;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

public class UISlider : UIComponent
{
    private readonly string _label;
    private readonly int _minValue;
    private readonly int _maxValue;
    private readonly Func<int> _getValue;
    private readonly Action<int> _setValue;
    private readonly int? _doubleClickResetValue;
    private readonly Func<int, string>? _valueFormatter;
    
    private bool _isDragging;
    private bool _snapshotTaken;
    private bool _blockDragThisFrame;
    
    private const int fontSize = 14;

    public UISlider(
        string label,
        int minValue,
        int maxValue,
        Func<int> getValue,
        Action<int> setValue,
        int? doubleClickResetValue = null,
        Func<int, string>? valueFormatter = null)
    {
        _label = label;
        _minValue = minValue;
        _maxValue = maxValue;
        _getValue = getValue;
        _setValue = setValue;
        _doubleClickResetValue = doubleClickResetValue;
        _valueFormatter = valueFormatter;
        
        // The default height equals the font size, which is the whole hit area for the wheel and
        // for dragging.
        Bounds = new Rectangle(0, 0, 100, fontSize);
    }

    public override void Update()
    {
        // Mouse position
        Vector2 mousePos = Raylib.GetMousePosition();
        Rectangle sliderBounds = WorldBounds;
        
        // Check if mouse is over the slider area
        bool isMouseOver = Raylib.CheckCollisionPointRec(mousePos, sliderBounds);
        
        // Handle mouse wheel - only when over slider
        if (isMouseOver)
        {
            float wheelDelta = Raylib.GetMouseWheelMove();
            if (Math.Abs(wheelDelta) > 0.001f)
            {
                int currentValue = _getValue();
                // Each wheel notch moves the value one step, truncated toward zero, so fractional
                // wheel moves below 1 do nothing.
                int newValue = currentValue + (int)wheelDelta;
                newValue = Math.Clamp(newValue, _minValue, _maxValue);
                
                // An undo snapshot is saved only when the value actually changes, so scrolling at
                // a limit adds no undo steps.
                if (newValue != currentValue)
                {
                    TrickyTracker.Editing.UndoManager.SaveSnapshot();
                    _setValue(newValue);
                }
            }
        }
        
        // Handle mouse press - only start dragging if over slider
        if (isMouseOver && Raylib.IsMouseButtonPressed(MouseButton.Left) && !_blockDragThisFrame)
        {
            _isDragging = true;
            _snapshotTaken = false;
        }
        
        // Handle mouse release - stop dragging
        if (Raylib.IsMouseButtonReleased(MouseButton.Left))
        {
            _isDragging = false;
            // Releasing resets all three flags, so the next press can start a fresh drag.
            _snapshotTaken = false;
            _blockDragThisFrame = false;
        }
        
        // Handle dragging while mouse button is held
        if (_isDragging && !_blockDragThisFrame)
        {
            // Take snapshot on first drag frame
            if (!_snapshotTaken)
            {
                TrickyTracker.Editing.UndoManager.SaveSnapshot();
                _snapshotTaken = true;
            }
            
            // Calculate value from X position
            float sliderStartX = sliderBounds.X + 40; // Space for label
            // 40 px on each side is kept for the label and the value text; the track is the width
            // minus 80.
            float sliderWidth = sliderBounds.Width - 80; // Space for label and value display
            // The mouse is clamped to the track, so dragging past either end gives the min or the
            // max.
            float relativeX = (mousePos.X - sliderStartX) / sliderWidth;
            relativeX = Math.Clamp(relativeX, 0.0f, 1.0f);
            
            // Example: range 0 to 10, pointer at 55 % gives 0 + (int)(10 * 0.55) = 5; the max is
            // only reached at the far right end.
            int newValue = _minValue + (int)((_maxValue - _minValue) * relativeX);
            _setValue(newValue);
        }
        
        // The base Update runs last, after the drag has begun, so a double-click blocks dragging
        // from the next frame on.
        base.Update();
    }

    protected override void OnClick()
    {
        // No-op, all handled in Update()
    }

    protected override void OnDoubleClick()
    {
        if (!_doubleClickResetValue.HasValue)
            return;
            
        // Stop dragging and prevent dragging this frame
        _isDragging = false;
        _snapshotTaken = false;
        _blockDragThisFrame = true;
        
        // Save snapshot before reset
        TrickyTracker.Editing.UndoManager.SaveSnapshot();
        
        // Reset to specified value
        int resetValue = Math.Clamp(_doubleClickResetValue.Value, _minValue, _maxValue);
        _setValue(resetValue);
        
        // Flash effect to confirm reset
        Flash();
    }

    public override void Draw()
    {
        int currentValue = _getValue();
        Rectangle sliderBounds = WorldBounds;
        
        // Draw label on the left
        Raylib.DrawTextEx(UITheme.DefaultFont,_label, new(sliderBounds.X, sliderBounds.Y + 1), fontSize, 1.0f, UITheme.TextSecondary);
        
        // Draw line
        float lineStartX = WorldPosition.X + 40;
        float lineLength = sliderBounds.Width - 80;
        float lineY = sliderBounds.Y + fontSize/2; // Center vertically in the cell
        float lineHeight = 4;
        
        // Draw the outer line
        var outerLineRect = new Rectangle(lineStartX, lineY, lineLength, lineHeight);
        Raylib.DrawRectangleRec(outerLineRect, UITheme.DialogTint);
        Raylib.DrawRectangleLinesEx(outerLineRect, 1.0f, UITheme.TextSecondary);
        
        // Draw the slider thumb
        float thumbPosition = (float)(currentValue - _minValue) / (_maxValue - _minValue);
        float thumbX = lineStartX + thumbPosition * lineLength;
        float thumbY = lineY - 2; // Slightly above the line
        float thumbWidth = 6;
        float thumbHeight = 8;
        
        Rectangle thumbRect = new Rectangle(thumbX - thumbWidth/2, thumbY, thumbWidth, thumbHeight);
        Color thumbColor = _isDragging ? UITheme.TextPrimary : UITheme.TextSecondary;
        Raylib.DrawRectangleRec(thumbRect, thumbColor);
        
        // Draw value on the right side, aligned with label
        string valueText = _valueFormatter != null 
            ? _valueFormatter(currentValue)
            : (currentValue >= 0 ? $"+{currentValue:D2}" : $"{currentValue:D2}");
        Raylib.DrawTextEx(UITheme.DefaultFont, valueText, new(WorldBounds.X + WorldBounds.Width - 35, WorldBounds.Y+1), fontSize, 1.0f, UITheme.TextPrimary);
        
        // No focus border drawn
        base.Draw();
    }
}
