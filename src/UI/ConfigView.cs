using System.Numerics;
using Raylib_cs;
using TrickyTracker.Core;

namespace TrickyTracker.UI;

public class ConfigView : UIComponent
{
    private UIPropertyBox _propertyBox;
    private UIButton _okButton;
    private UIButton _cancelButton;

    private const int PreferredLabelColumnWidth = 245; // Wider to accommodate longer labels
    private const int TopMargin = 10;
    private const int BottomMargin = 12;
    private const int ButtonHeight = 28;
    private const int ButtonAreaSpacing = 10;

    public ConfigView()
    {
        BackgroundColor = new Color(50, 50, 60, 255);
        BorderColor = Color.Gray;
        BorderWidth = 2;

        // Create property box for settings
        _propertyBox = (UIPropertyBox)new UIPropertyBox("Settings").At(10, 10);
        _propertyBox.LabelColumnWidth = PreferredLabelColumnWidth; // Just wide enough for longest label
        AddProperties();
        AddChild(_propertyBox);

        // Create buttons - initial positions will be updated by UpdateLayout
        _okButton = new UIButton("OK", OnOkClicked);
        AddChild(_okButton);

        _cancelButton = new UIButton("Cancel", OnCancelClicked);
        AddChild(_cancelButton);
    }

    /// <summary>
    /// Call this after window is ready to calculate the correct layout
    /// </summary>
    public void UpdateLayout(Rectangle containerBounds)
    {
        // Calculate preferred height based on content
        float contentHeight = _propertyBox.GetPreferredHeight();

        // Set up layout using fixed size based on content preference
        int height = (int)(TopMargin + contentHeight + ButtonAreaSpacing + ButtonHeight + BottomMargin);
        int width = (int)containerBounds.Width;

        Bounds = new Rectangle(0, 0, width, height);

        // Position property box at top (fill width)
        _propertyBox.Size(width - 20, (int)contentHeight);

        // Calculate button positions (just below the panel)
        int buttonY = (int)(TopMargin + contentHeight + ButtonAreaSpacing);

        // Position OK and Cancel buttons at bottom right
        _okButton.At(width - 160, buttonY).Size(70, ButtonHeight);
        _cancelButton.At(width - 80, buttonY).Size(70, ButtonHeight);
    }

    private void AddProperties()
    {
        // Fullscreen checkbox
        var keyboard = new UICheckbox(ConfigManager.IsFullscreen());
        keyboard.CanFocus = true;
        keyboard.OnChanged += (isChecked) =>
        {
            // Read the old value before saving, so the toggle is requested only when the state
            // actually changes.
            bool apply = ConfigManager.IsFullscreen();
            ConfigManager.SetBool("Fullscreen", isChecked);
            if (isChecked != apply)
            {
                UIManager.RequestFullscreenToggle();
            }
        };
        _propertyBox.AddProperty("Fullscreen", keyboard);

        // Keyboard coloring checkbox
        var wrappedScrolling = new UICheckbox(ConfigManager.IsKeyboardColoringEnabled());
        wrappedScrolling.CanFocus = true;
        wrappedScrolling.OnChanged += (isChecked) =>
        {
            ConfigManager.SetBool("KeyboardColoring", isChecked);
        };
        _propertyBox.AddProperty("Keyboard Coloring", wrappedScrolling);

        // Changelog checkbox
        bool showChangelog = bool.Parse(ConfigManager.GetString("ShowChangelogOnStartup", "true"));
        var changelog = new UICheckbox(showChangelog);
        changelog.CanFocus = true;
        changelog.OnChanged += (isChecked) =>
        {
            ConfigManager.SetBool("ShowChangelogOnStartup", isChecked);
        };
        _propertyBox.AddProperty("Show Changelog on Startup", changelog);

        // Default Octave selector
        int currentOctave = int.Parse(ConfigManager.GetString("DefaultOctave", "3"));
        var octaveGroup = new UIRadioGroup(new List<string> { "2", "3", "4", "5" }, currentOctave.ToString());
        octaveGroup.CanFocus = true;
        octaveGroup.OnChanged += (value) =>
        {
            if (int.TryParse(value, out int v)) ConfigManager.SetInt("DefaultOctave", v);
        };
        _propertyBox.AddProperty("Default Octave", octaveGroup);



        // Cycle segment ids checkbox
        var cycleCheckbox = new UICheckbox(ConfigManager.GetCycleSegmentIds());
        cycleCheckbox.CanFocus = true;
        cycleCheckbox.OnChanged += (isChecked) =>
            {
                ConfigManager.SetCycleSegmentIds(isChecked);
            };
        _propertyBox.AddProperty("Cycle segment IDs", cycleCheckbox);

        // Font scale slider
        var fontSlider = new UISlider("Font", 5, 30,
            () => (int)(ConfigManager.GetFontScale() * 10),
            (val) =>
            {
                ConfigManager.SetFloat("FontScale", val / 10f);
                // Applied live while dragging. Cancel reloads the saved value and re-lays out
                // again to undo it.
                UIManager.ForceLayoutRecalculation(); // Recalculate layouts when font scale changes
            },
            doubleClickResetValue: 10,
            valueFormatter: (val) => $"{val * 10}%");
        fontSlider.CanFocus = true;
        _propertyBox.AddProperty("Font Scale", fontSlider);

        // Wrapped scrolling checkbox
        var keyboardColoring = new UICheckbox(ConfigManager.GetWrappedScrolling());
        keyboardColoring.CanFocus = true;
        keyboardColoring.OnChanged += (isChecked) =>
    {
        ConfigManager.SetWrappedScrolling(isChecked);
    };
        _propertyBox.AddProperty("Wrapped Scrolling", keyboardColoring);

        // Auto-Check for Updates toggle
        var autoUpdateChk = new UICheckbox(ConfigManager.GetAutoCheckForUpdates());
        autoUpdateChk.CanFocus = true;
        autoUpdateChk.OnChanged += (isChecked) =>
        {
            ConfigManager.SetAutoCheckForUpdates(isChecked);
        };
        _propertyBox.AddProperty("Check for updates", autoUpdateChk);

        // Check Now (composite control: button + status label)
        var checkNowProp = new UpdateCheckUI();
        _propertyBox.AddProperty("Check now", checkNowProp);


    }

    private void OnOkClicked()
    {
        // Save configuration
        ConfigManager.Save();
        UIManager.HideConfigView();
    }

    private void OnCancelClicked()
    {
        // Reset to saved configuration by reloading, and toggle the window back if the
        // Fullscreen box changed it.
        bool fullscreen = ConfigManager.IsFullscreen();
        ConfigManager.Load();
        if (ConfigManager.IsFullscreen() != fullscreen) UIManager.RequestFullscreenToggle();
        // Force UI to recalculate layouts with reverted settings
        UIManager.ForceLayoutRecalculation();
        UIManager.HideConfigView();
    }

    public override void Draw()
    {
        if (!Visible) return;

        // Draw panel background and border
        Raylib.DrawRectangleRec(WorldBounds, BackgroundColor);
        Raylib.DrawRectangleLinesEx(WorldBounds, BorderWidth, BorderColor);

        // Draw children (property box and buttons)
        base.Draw();
    }
}
