/*
 * Titled panel that stacks named property rows beneath a 40-pixel header, each row wrapping an
 * editor component, and looks values up by name. Its height is always computed from the rows.
 * Adding a radio-button editor links that button back to this box, so selecting it clears the
 * others with the same group id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

internal class UIPropertyBox : UIComponent
{
    private readonly List<PropertyItem> items = new();
    private readonly Dictionary<string, PropertyItem> properties = new();
    private readonly string title;
    public int LabelColumnWidth { get; set; } = 150;

    public UIPropertyBox(string title)
    {
        this.title = title;
    }

    public override Rectangle Bounds 
    { 
        // The stored height is ignored: the height is 40 plus the rows' preferred heights, e.g.
        // three 30-pixel rows give 130.
        get => new Rectangle(_bounds.X, _bounds.Y, _bounds.Width, GetPreferredHeight()); 
        set 
        { 
            _bounds = value; 
            UpdateLayout();
        }
    }
    
    public override float GetPreferredHeight()
    {
        return 40f + this.items.Sum(item => item.GetPreferredHeight());
    }

    private void UpdateLayout()
    {
        // Rows follow the header from top to bottom, e.g. rows 30 pixels high sit at y 40, 70 and
        // 100, each stretched to the box width.
        float yOffset = 40f;
        foreach (var item in items)
        {
            item.At(0, (int)yOffset).Size((int)_bounds.Width, (int)item.Bounds.Height);
            yOffset += item.Bounds.Height;
        }
    }

    public UIPropertyBox AddProperty(string name, UIComponent editor)
    {
        var item = new PropertyItem(name, editor);
        AddChild(item);
        item.At(0, 0).Size((int)_bounds.Width, (int)item.GetPreferredHeight());
        items.Add(item);
        // A repeated name replaces the lookup entry, while both rows stay in the list and are both
        // drawn.
        properties[name] = item;
        UpdateLayout();
        if (editor is UIRadioButton radioButton)
        {
            radioButton.PropertyBox = this;
        }
        return this;
    }

    public void ClearProperties()
    {
        items.Clear();
        properties.Clear();
        // Every child is cleared as well, so the removed rows stop being updated and drawn.
        _children.Clear();
    }

    // Value lookup for a single property
    public object? GetValue(string name)
    {
        return properties.TryGetValue(name, out var item) ? item.Value : null;
    }

    // Focusable
    public List<PropertyItem> GetFocusChildren() 
    { 
        return items.Where(item => item.Editor.CanFocus).ToList();
    }

    /// <summary>
    /// Internal method for radio buttons to deselect others in their group
    /// </summary>
    public void DeselectOthersInGroup(UIRadioButton selected)
    {
        foreach (var item in items)
        {
            if (item.Editor is UIRadioButton rb && rb.GroupId == selected.GroupId && rb != selected)
            {
                rb.Deselect();
            }
        }
    }

    public override void Draw()
    {
        Raylib.DrawRectangleRec(WorldBounds, UITheme.DialogTint);
        Raylib.DrawRectangleLinesEx(WorldBounds, 2.0f, UITheme.OutlineNeutral);
        Raylib.DrawTextEx(UITheme.DefaultFont, title, new Vector2(WorldBounds.X + 10, WorldBounds.Y + 10), 20f, 1f, UITheme.TextPrimary);
        
        base.Draw();
        // The overlay pass runs inside this Draw, so the children's DrawOnTop content is drawn
        // right after their regular pass.
        base.DrawOnTop();
    }
}
