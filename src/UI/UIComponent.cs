/*
 * Base node of the UI tree: each component holds child components whose bounds are relative to
 * their parent. Update, Draw and DrawOnTop walk from a parent into its visible children every
 * frame. Update also fades the flash effect, turns left presses inside the world bounds into
 * OnClick or OnDoubleClick calls, and registers the component as the hovered tooltip owner.
 * Keyboard focus is one static CurrentFocus shared by all components. The fluent At and Size
 * helpers go through the Bounds setter, so subclasses see OnBoundsChanged.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

public class UIComponent
{
    protected readonly List<UIComponent> _children = new();
    /// <summary>
    /// X and Y are relative to the parent; width and height carry straight into WorldBounds.
    /// </summary>
    protected Rectangle _bounds;
    
    // Double-click detection
    private float _lastClickTime = -1f;
    /// <summary>
    /// Seconds allowed between two presses for them to count as a double-click.
    /// </summary>
    private const float DoubleClickThreshold = 0.3f;
    
    // Flash effect
    protected float _flashIntensity = 0.0f;
    private const float FlashFadeDuration = 1.0f; // seconds
    
    /// <summary>
    /// The setter calls OnBoundsChanged on every assignment, including the ones made by At and
    /// Size.
    /// </summary>
    public virtual Rectangle Bounds
    {
        get { return _bounds; }
        set { _bounds = value; OnBoundsChanged(); }
    }
    
    /// <summary>
    /// Because this is static, only one component holds focus across the whole UI; RequestFocus
    /// replaces it and HasFocus compares by reference.
    /// </summary>
    public static UIComponent? CurrentFocus { get; set; } = null;
    public bool CanFocus { get; set; } = false;

    private UIComponent? _parent;

    public Color BackgroundColor { get; set; } = new Color(0, 0, 0, 0);
    public Color BorderColor { get; set; } = Color.Gray;
    public int BorderWidth { get; set; } = 1;
    public bool Visible { get; set; } = true;
    public string? TooltipText { get; set; } = null;
    /// <summary>
    /// When set, this bounds rectangle will be used for drawing the tooltip
    /// instead of the default mouse-position-based sizing.
    /// </summary>
    public Rectangle? CustomTooltipBounds { get; set; } = null;
    
    public UIComponent? Parent => _parent;
    public Vector2 WorldPosition => GetWorldPosition();
    public Rectangle WorldBounds 
    { 
        get 
        { 
            var pos = GetWorldPosition();
            return new Rectangle(pos.X, pos.Y, Bounds.Width, Bounds.Height);
        }
    }

    public virtual float GetPreferredHeight()
    {
        return _bounds.Height;
    }

    protected virtual void OnBoundsChanged()
    {
        // Default: do nothing
    }

    public void RequestFocus()
    {
        CurrentFocus = this;        
    }

    public bool HasFocus()
    {
        return CurrentFocus == this;
    }

    public UIComponent At(float x, float y)
    {
        Bounds = new Rectangle(x, y, Bounds.Width, Bounds.Height);
        return this;
    }

    public UIComponent At(int x, int y)
    {
        Bounds = new Rectangle(x, y, Bounds.Width, Bounds.Height);
        return this;
    }

    public UIComponent Size(int w, int h)
    {
        Bounds = new Rectangle(Bounds.X, Bounds.Y, w, h);
        return this;
    }

    public virtual void Update()
    {
        // Update flash effect
        if (_flashIntensity > 0)
        {
            // Flash sets the intensity to 1, and each frame takes off frame time over the fade
            // duration, e.g. about 0.017 per frame at 60 frames per second, reaching 0 after one
            // second.
            _flashIntensity -= Raylib.GetFrameTime() / FlashFadeDuration;
            if (_flashIntensity < 0)
                _flashIntensity = 0;
        }
        
        // Handle mouse click detection with double-click support
        var mousePosition = Raylib.GetMousePosition();
        if (Raylib.CheckCollisionPointRec(mousePosition, WorldBounds))
        {
            if (Raylib.IsMouseButtonPressed(MouseButton.Left))
            {
                float currentTime = (float)Raylib.GetTime();
                
                // Check for double-click
                if (_lastClickTime > 0 && (currentTime - _lastClickTime) < DoubleClickThreshold)
                {
                    // Double-click detected
                    OnDoubleClick();
                    _lastClickTime = -1; // Reset to prevent triple-click
                }
                else
                {
                    // Single click
                    OnClick();
                    _lastClickTime = currentTime;
                }
            }
        }
        
        // keep track of tooltips
        if (TooltipText != null && !string.IsNullOrWhiteSpace(TooltipText))
        {
            var mp = Raylib.GetMousePosition();
            if (Raylib.CheckCollisionPointRec(mp, WorldBounds))
            {
                // Parents run before their children, so when nested components both have tooltips,
                // the innermost one under the mouse is the last to set CurrentHover.
                UIManager.CurrentHover = this;
            }
        }

        // Update children
        if (_children != null)
        {
            // The loop runs over a copy, so a child's update can add or remove children without
            // breaking it.
            foreach (var child in _children.ToArray())
            {
                if (child.Visible)
                {
                    child.Update();
                }
            }
        }
    }

    public virtual void ProcessKeyboard()
    {
        // no op
    }

    protected virtual void OnClick()
    {
        // Default: do nothing
    }
    
    protected virtual void OnDoubleClick()
    {
        // Default: a second click - override to handle double-clicks
        OnClick();
    }
    
    /// <summary>
    /// Triggers a flash effect on this component
    /// </summary>
    public void Flash()
    {
        _flashIntensity = 1.0f;
    }
    
    /// <summary>
    /// Blends a base color with a flash color based on current flash intensity
    /// </summary>
    protected Color GetFlashBlendedColor(Color baseColor, Color flashColor)
    {
        if (_flashIntensity <= 0)
            return baseColor;
            
        float t = _flashIntensity;
        // Each channel is blended linearly and the base alpha is kept, e.g. red 100 toward 200 at
        // intensity 0.5 gives 150.
        byte r = (byte)(baseColor.R + (flashColor.R - baseColor.R) * t);
        byte g = (byte)(baseColor.G + (flashColor.G - baseColor.G) * t);
        byte b = (byte)(baseColor.B + (flashColor.B - baseColor.B) * t);
        return new Color(r, g, b, baseColor.A);
    }

    public virtual void Draw()
    {
        // Draw children
        if (_children != null)
        {
            foreach (var child in _children.ToArray())
            {
                if (child.Visible)
                {
                    child.Draw();
                }
            }
        }
    }    

    /// <summary>
    /// Second draw pass for this component and its children. This is where overlay elements should be drawn, after regular drawing passes
    /// </summary>
    public virtual void DrawOnTop()
    {
        if (_children != null)
        {
            foreach (var child in _children.ToArray())
            {
                if (child.Visible)
                {
                    child.DrawOnTop();
                }
            }
        }
    }

    public UIComponent AddChild(UIComponent child)
    {
        _children.Add(child);
        // GetWorldPosition follows this parent link. RemoveAllChildren clears the list but leaves
        // the children's parent links set.
        child._parent = this;
        return child;
    }

    public void AddChildAt(UIComponent child, Vector2 position)
    {
        child.Bounds = new Rectangle(position.X, position.Y, child.Bounds.Width, child.Bounds.Height);
        _children.Add(child);
        child._parent = this;
    }

    public void RemoveAllChildren()
    {
        _children.Clear();
    }

    public virtual Vector2 GetWorldPosition(bool trace = false)
    {
        if (trace)
        {
            Console.WriteLine($"GetWorldPosition() called on {this.GetType().Name} with Bounds {Bounds} and Parent {(_parent?.GetType().Name ?? "null")}");
        }
        var localPosition = new Vector2(Bounds.X, Bounds.Y);
        // Local positions are summed up the parent chain, e.g. a panel at (10,20) holding a button
        // at (5,5) puts the button at (15,25).
        return localPosition + (_parent != null ? _parent.GetWorldPosition(trace) : Vector2.Zero);
    }
}
