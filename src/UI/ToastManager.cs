/*
 * Keeps a list of short text notices and draws them as a stack of fixed-size rounded boxes,
 * colored by severity. Show adds a notice, or rewrites one in place when an earlier notice has the
 * same id. Update counts down and drops timed notices each frame, and in persistent mode it turns
 * mouse clicks on a box into actions. Draw lays out the same stack. Whether a notice is timed or
 * kept depends on the transient flag when it is added, and the click hit-test must rebuild exactly
 * the positions that Draw uses.
 */
using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI
{
    public class ToastManager : UIComponent
    {
        /// <summary>
        /// When true, new toasts expire after ToastDuration and stack downward from the anchor.
        /// When false, they stay until right-clicked or cleared, stack upward and react to clicks.
        /// </summary>
        private bool _transient = false;
        /// <summary>
        /// When true, the anchor X is the middle of each box rather than its left edge, so every
        /// box shifts left by half of ToastWidth, which is 150 px.
        /// </summary>
        private bool _centered = false;
        /// <summary>
        /// Error and High share the same background and border colors in Draw.
        /// </summary>
        public enum Severity
        {
            Notice,
            Warning,
            Error,
            High
        }

        private class Toast
        {
            /// <summary>
            /// Optional key that lets a later Show call with the same id update this toast instead
            /// of adding another.
            /// </summary>
            public string? Id;
            public string Message = "";
            public Severity Level;
            /// <summary>
            /// Copied from the manager's transient setting when the toast is created. An update by
            /// id leaves it unchanged.
            /// </summary>
            public bool IsPersistent;
            /// <summary>
            /// Seconds left. It is only counted down for toasts that are not persistent.
            /// </summary>
            public float TimeRemaining;
        }

        private readonly List<Toast> _toasts = new List<Toast>();
        private const float ToastDuration = 5.0f;
        private const float ToastWidth = 300;
        private const float ToastHeight = 40;
        private const float ToastPadding = 10;

        public void Show(string message, Severity level = Severity.Notice, string? id = null)
        {
            // Toasts without an id always append, so repeated messages stack as separate entries.
            if (id != null)
            {
                var existing = _toasts.FirstOrDefault(t => t.Id == id);
                if (existing != null)
                {
                    existing.Message = message;
                    existing.Level = level;
                    // Resetting the timer gives an updated toast a full five seconds again, so it
                    // does not vanish right after its text changes.
                    existing.TimeRemaining = ToastDuration;
                    return;
                }
            }

            _toasts.Add(new Toast
            {
                Id = id,
                Message = message,
                Level = level,
                IsPersistent = !_transient,
                TimeRemaining = ToastDuration
            });
        }

        public override void Update()
        {
            float dt = Raylib.GetFrameTime();
            // Walks backward so that RemoveAt does not shift the toasts still to be visited.
            for (int i = _toasts.Count - 1; i >= 0; i--)
            {
                var t = _toasts[i];
                if (!t.IsPersistent)
                {
                    t.TimeRemaining -= dt;
                    if (t.TimeRemaining <= 0)
                    {
                        _toasts.RemoveAt(i);
                    }
                }
            }

            // Handle clicks for persistent toasts
            if (!_transient)
            {
                if (Raylib.IsMouseButtonPressed(MouseButton.Left) || Raylib.IsMouseButtonPressed(MouseButton.Right))
                {
                    var mousePos = Raylib.GetMousePosition();
                    // If both buttons are pressed in the same frame, the left click wins.
                    var button = Raylib.IsMouseButtonPressed(MouseButton.Left) ? MouseButton.Left : MouseButton.Right;
                    int actualX = (int)(_centered ? Bounds.Position.X - (ToastWidth / 2) : Bounds.Position.X);
                    var toastsToDraw = _toasts.Where(t => t.IsPersistent != _transient).ToList();
                    // Rebuilds Draw's upward layout. With 3 toasts and a 50 px step, startY = Y -
                    // 2 * 50 = Y - 100, so the last added toast sits at the anchor and older ones
                    // sit above it.
                    float startY = Bounds.Position.Y - (toastsToDraw.Count - 1) * (ToastHeight + ToastPadding);
                    
                    HandlePersistentToastClicks(mousePos, button, toastsToDraw, actualX, startY);
                }
            }
        }

        private void HandlePersistentToastClicks(Vector2 mousePos, MouseButton button, List<Toast> toastsToDraw, int actualX, float startY)
        {
            // Returns after the first box that is hit, so one click acts on one toast only. A left
            // click opens or toggles the Info view; a right click removes that toast from the
            // list.
            float currentY = startY;
            for (int i = 0; i < toastsToDraw.Count; i++)
            {
                var rect = new Rectangle(actualX, currentY, ToastWidth, ToastHeight);
                if (Raylib.CheckCollisionPointRec(mousePos, rect))
                {
                    if (button == MouseButton.Left)
                    {
                        UIManager.ShowInfoView();
                    }
                    else if (button == MouseButton.Right)
                    {
                        _toasts.Remove(toastsToDraw[i]);
                    }
                    return;
                }
                // The ToastPadding gap must match the step in Draw.
                currentY += ToastHeight + ToastPadding;
            }
        }

        public override void Draw()
        {
            var toastsToDraw = _toasts.Where(t => t.IsPersistent != _transient).ToList();

            if (toastsToDraw.Count == 0)
                return;
            
            int actualX = (int)(_centered ? Bounds.Position.X - (ToastWidth / 2) : Bounds.Position.X);
            float startY = Bounds.Position.Y;
            // Persistent stacks grow upward so the newest toast stays at the anchor. Transient
            // stacks flow downward from it.
            if (!_transient)
                startY -= (toastsToDraw.Count - 1) * (ToastHeight + ToastPadding);

            foreach (var t in toastsToDraw)
            {
                Color bgColor;
                switch (t.Level)
                {
                    case Severity.Error:
                    case Severity.High: bgColor = UITheme.ToastErrorBackground; break;
                    case Severity.Warning: bgColor = UITheme.ToastWarningBackground; break;
                    case Severity.Notice:
                    default: bgColor = UITheme.ToastNoticeBackground; break;
                }

                Raylib.DrawRectangleRounded(new Rectangle(actualX, startY, ToastWidth, ToastHeight), 0.1f, 10, bgColor);

                // Text is centered in the box at size 16 with spacing 1. For text 200 px wide, the
                // X offset is (300 - 200) / 2 = 50.
                var textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, t.Message, 16, 1);
                var textPos = new Vector2(
                    actualX + (ToastWidth - textSize.X) / 2,
                    startY + (ToastHeight - textSize.Y) / 2
                );

                // Drawn first, one pixel down and right in black, so the themed text drawn over it
                // gets a drop shadow.
                Raylib.DrawTextEx(UITheme.DefaultFont, t.Message, textPos + new Vector2(1, 1), 16, 1, Color.Black);
                Raylib.DrawTextEx(UITheme.DefaultFont, t.Message, textPos, 16, 1, UITheme.ToastText);

                Color borderColor;
                switch (t.Level)
                {
                    case Severity.Error:
                    case Severity.High: borderColor = UITheme.ToastErrorBorder; break;
                    case Severity.Warning: borderColor = UITheme.ToastWarningBorder; break;
                    case Severity.Notice:
                    default: borderColor = UITheme.ToastNoticeBorder; break;
                }
                // The border is drawn after the text, on the same rectangle as the fill.
                Raylib.DrawRectangleRoundedLines(new Rectangle(actualX, startY, ToastWidth, ToastHeight), 0.1f, 10, borderColor);

                startY += ToastHeight + ToastPadding;
            }
        }

        /// <summary>
        /// Removes every toast at once, including persistent ones that never time out.
        /// </summary>
        public void Clear()
        {
            _toasts.Clear();
        }

        internal void SetTransient(bool value)
        {
            _transient = value;
        }

        internal void SetCentered(bool value)
        {
            _centered = value;
        }
    }
}
