/*
 * Single-choice editor that builds one radio button per value, stacked vertically, and reports the
 * chosen value as a string through GetValue, SetValue and OnChanged. The buttons share one group
 * id but have no property box attached, so this class deselects the others itself when one is
 * selected.
 */
using System.Collections.Generic;
using System;
using Raylib_cs;

namespace TrickyTracker.UI;

public class UIRadioGroup : UIComponent, IPropertyEditor
{
    private List<UIRadioButton> _buttons = new();
    private string _selectedValue;

    public event Action<string>? OnChanged;

    public UIRadioGroup(List<string> values, string selectedValue = "")
    {
        _selectedValue = selectedValue;

        // Create child radio buttons, each with group "group" (internal)
        foreach (var value in values)
        {
            var radio = new UIRadioButton("group", value, value == selectedValue);
            radio.OnSelected += OnButtonSelected;
            AddChild(radio);
            _buttons.Add(radio);
        }

        // Layout: vertical stack
        float yOffset = 0;
        foreach (var radio in _buttons)
        {
            radio.Bounds = new Rectangle(0, yOffset, radio.Bounds.Width, radio.Bounds.Height);
            // Each button takes its own height plus 2 pixels, e.g. three 18-pixel buttons sit at y
            // 0, 20 and 40 and make the group 60 high.
            yOffset += radio.Bounds.Height + 2; // 2px spacing
        }

        float height = yOffset;
        // The group width comes from the first button only.
        float totalWidth = _buttons.Count > 0 ? _buttons[0].Bounds.Width : 100; // Assume same width
        Bounds = new Rectangle(0, 0, totalWidth, height);
    }

    private void OnButtonSelected(UIRadioButton selected)
    {
        // Deselect others (UIRadioButton.Select already calls DeselectOthersInGroup, but to be safe)
        foreach (var radio in _buttons)
        {
            if (radio != selected)
                radio.Deselect();
        }
        _selectedValue = selected.Value;
        OnChanged?.Invoke(_selectedValue);
    }

    public object? GetValue()
    {
        return _selectedValue;
    }

    public void SetValue(object value)
    {
        if (value is string strValue)
        {
            _selectedValue = strValue;
            // Select the matching radio button
            foreach (var radio in _buttons)
            {
                radio.Deselect();
                // Selecting the match runs OnButtonSelected, which raises OnChanged. A value with
                // no matching button is still stored but leaves every button deselected and raises
                // no event.
                if (radio.Value == strValue)
                    radio.Select();
            }
        }
    }
}
