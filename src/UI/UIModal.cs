using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

public abstract class UIModal : UIComponent
{
    public bool IsVisible { get; private set; }
    
    /// <summary>
    /// Called when the modal should be cancelled (Escape key or click outside)
    /// </summary>
    protected abstract void OnCancel();
    
    public void Show()
    {
        // Bounds are recalculated before the modal is shown, so a subclass can size itself against
        // the current screen.
        RecalculateBounds();
        IsVisible = true;
    }
    
    public void Hide()
    {
        IsVisible = false;
    }
    
    public override void Update()
    {
        // A hidden modal skips its children too, because base.Update is never reached.
        if (!IsVisible)
            return;

        base.Update();
            
        // Handle escape to close
        if (Raylib.IsKeyPressed(KeyboardKey.Escape))
        {
            OnCancel();
        }
        
        // Close when clicking outside content area
        if (Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            var mousePos = Raylib.GetMousePosition();
            // Bounds are used here as screen coordinates, so the modal must stay at the root for
            // this test to match what is drawn.
            if (!Raylib.CheckCollisionPointRec(mousePos, Bounds))
            {
                OnCancel();
            }
        }
    }
    
    public override void Draw()
    {
        if (!IsVisible)
            return;
            
        
        // Draw semi-transparent overlay
        int screenWidth = Raylib.GetScreenWidth();
        int screenHeight = Raylib.GetScreenHeight();
        // The overlay covers the whole screen before the children are drawn, dimming everything
        // behind them.
        Raylib.DrawRectangle(0, 0, screenWidth, screenHeight, UITheme.ModalOverlayBackground);
        
        base.Draw();
        
    }
    
    protected virtual void RecalculateBounds()
    {
        // Default: no-op, subclasses can override to recalculate bounds
    }
}
