namespace TrickyTracker.UI;
using Raylib_cs;
using System.Numerics;


/// <summary>
/// Represents a single property in the property box, with a label and an editor control.
/// </summary>
class PropertyItem : UIComponent
{
    /// <summary>
    /// The label is created by the constructor and its text is measured on every layout pass to
    /// centre it vertically.
    /// </summary>
    public UILabel Name { get; set; }

    public UIComponent Editor { get; set; }

    public object? Value
    {
        get => (Editor as IPropertyEditor)?.GetValue();
        set => (Editor as IPropertyEditor)?.SetValue(value);
    }

    public PropertyItem(string name, UIComponent editor)
    {
        Name = new UILabel(name, 18, null);
        Editor = editor;
        AddChild(Name);
        AddChild(Editor);
        Bounds = new Rectangle(0, 0, 350, 30);
        UpdateLayout();
    }

    public override float GetPreferredHeight()
    {
        // Never shorter than 30, and always 10 taller than the editor, e.g. a 28 high editor gives
        // 38.
        return Math.Max(30, Editor.GetPreferredHeight() + 10);
    }

    /// <summary>
    /// Hides the base property so that assigning bounds through a PropertyItem reference relays out
    /// the children at once, even where OnBoundsChanged is not raised.
    /// </summary>
    public new Rectangle Bounds
    {
        get => base.Bounds;
        set
        {
            base.Bounds = value;
            UpdateLayout();
        }
    }

    protected override void OnBoundsChanged()
    {
        UpdateLayout();
    }

    private void UpdateLayout()
    {
        // Vertically center label within the item bounds
        var nameSize = Raylib.MeasureTextEx(UITheme.DefaultFont, Name.CurrentText, Name.FontSize, 1);
        // With a 30 high row and 18 high text this gives 6, so the label sits 6 below the top.
        float nameY = (Bounds.Height - nameSize.Y) / 2;
        Name.Bounds = new Rectangle(10, nameY, nameSize.X, nameSize.Y);

        // Editor: use parent's LabelColumnWidth if available
        float labelWidth = (Parent as UIPropertyBox)?.LabelColumnWidth ?? 150;
        // The 10 matches the label's left inset, e.g. 350 - 150 - 10 = 190 wide for the editor.
        float editorWidth = Bounds.Width - labelWidth - 10;
        // Vertically center editor
        float editorY;
        // Only editors in the final branch are stretched to editorWidth; every other type keeps
        // the width it already has.
        if (Editor is UICheckbox || Editor is UIRadioButton) // Checkboxes and radio buttons keep their own size
        {
            editorY = (Bounds.Height - Editor.Bounds.Height) / 2;

            Editor.Bounds = new Rectangle((int)labelWidth, (int)editorY, (int)Editor.Bounds.Width, (int)Editor.Bounds.Height);
        }
        else if (Editor is UIRadioGroup)
        {
            // RadioGroups are placed at the top of the item
            Editor.Bounds = new Rectangle((int)labelWidth, 0, (int)Editor.Bounds.Width, (int)Editor.Bounds.Height);
        }
        else if (Editor is UpdateCheckUI)
        {
            editorY = (Bounds.Height - Editor.Bounds.Height) / 2;
            // Do not stretch the update check control
            Editor.Bounds = new Rectangle((int)labelWidth, (int)editorY, (int)Editor.Bounds.Width, (int)Editor.Bounds.Height);
        }
        else
        {
            editorY = (Bounds.Height - Editor.Bounds.Height) / 2;
            // Other editors stretch to the right
            Editor.Bounds = new Rectangle((int)labelWidth, (int)editorY, (int)editorWidth, (int)Editor.Bounds.Height);
        }
    }
}
