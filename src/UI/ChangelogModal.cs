using System.Numerics;
using Raylib_cs;

namespace TrickyTracker.UI;

public class ChangelogModal : UIModal
{
    private const float Padding = 20f;
    private const float LineHeight = 20f;

    private readonly string[] _lines;
    private readonly List<LineInfo> _lineInfos = new();

    public ChangelogModal(string changelogText)
    {
        _lines = changelogText.Split('\n');
        RecalculateBounds();
    }

    protected override void RecalculateBounds()
    {
        int screenWidth = Raylib.GetScreenWidth();
        int screenHeight = Raylib.GetScreenHeight();

        // Fixed size modal (not user-resizable)
        float modalWidth = 600f;
        // Height grows 30 per line, as each entry advances in Draw, plus 260 for the footer and
        // margins, capped at 700: 10 lines give 560 and 15 lines give 700. Lines beyond the cap
        // are still drawn and can run past the bottom edge.
        float modalHeight = Math.Min(700f, _lines.Length * (LineHeight + 10) + 260f); // Extra space for footer text

        // Center the modal
        Bounds = new Rectangle(
            (screenWidth - modalWidth) / 2,
            (screenHeight - modalHeight) / 2,
            modalWidth,
            modalHeight
        );
    }

    public override void Update()
    {
        if (!IsVisible) return;

        // Close on any key press or mouse click
        if (Raylib.GetKeyPressed() != 0)
        {
            // Return here so a key press and a click in the same frame only hide once.
            Hide();
            return;
        }

        if (Raylib.IsMouseButtonPressed(MouseButton.Left))
        {
            Hide();
        }
    }

    public override void Draw()
    {
        if (!IsVisible) return;

        // Rebuilt on every draw, so it only ever holds the wrapped blocks from the current frame.
        _lineInfos.Clear();

        // Draw semi-transparent overlay
        int screenWidth = Raylib.GetScreenWidth();
        int screenHeight = Raylib.GetScreenHeight();
        Raylib.DrawRectangle(0, 0, screenWidth, screenHeight, UITheme.ModalOverlayBackground);

        // Draw modal background with darker theme
        Raylib.DrawRectangleRec(Bounds, new Color(30, 50, 70, 255)); // Dark blue
        Raylib.DrawRectangleLinesEx(Bounds, 2, UITheme.OutlineLight);

        // Draw changelog text
        float textY = Bounds.Y + Padding;
        float wrappedTextWidth = Bounds.Width - (Padding * 2);
        float currentY = textY;

        for (int i = 0; i < _lines.Length; i++)
        {
            string line = _lines[i];

            // Blank lines are skipped entirely, so they add no vertical space.
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Clean up the line to remove invalid characters
            line = System.Text.RegularExpressions.Regex.Replace(line, @"[^\x20-\x7E]", "").Trim();

            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Color coding based on content
            Color textColor = UITheme.TextPrimary;
            float fontSize = 16f;

            // Only the first matching prefix applies. The extra top gap for headers (10) and
            // bullets (8) is added before the wrap starts, so it also sits before the recorded
            // block start.
            if (line.StartsWith("TrickyTracker"))
            {
                textColor = new Color(180, 160, 220, 255); // Light purple for title
                fontSize = 20f;
            }
            else if (line.StartsWith("Recent Changes:"))
            {
                textColor = UITheme.ArrangementHeaderText;
                fontSize = 17f;
                currentY += 10;
            }
            else if (line.StartsWith('-') || line.StartsWith('*'))
            {
                textColor = new Color(160, 150, 190, 255); // Dim purple for bullet points
                fontSize = 16f;
                currentY += 8;
            }

            // Wrap long lines to fit within modal bounds
            var words = line.Split(' ');
            string currentLine = "";
            bool lineWasWrapped = false;
            float blockStartY = currentY;

            foreach (var word in words)
            {
                string testLine = string.IsNullOrEmpty(currentLine) ? word : currentLine + " " + word;
                Vector2 textSize = Raylib.MeasureTextEx(UITheme.DefaultFont, testLine, fontSize, 1);

                // A single word wider than the box is still drawn on its own line, because a line
                // is only broken when it already holds something.
                if (textSize.X > wrappedTextWidth && !string.IsNullOrEmpty(currentLine))
                {
                    // Draw current line and start new one
                    Gfx.DrawShadowText(currentLine, new Vector2(Bounds.X + Padding, currentY), fontSize, textColor);
                    lineWasWrapped = true;
                    currentY += LineHeight;
                    currentLine = word;
                }
                else
                {
                    currentLine = testLine;
                }
            }

            // Draw remaining text
            if (!string.IsNullOrEmpty(currentLine))
            {
                Gfx.DrawShadowText(currentLine, new Vector2(Bounds.X + Padding, currentY), fontSize, textColor);

                // Store bounds for wrapped text
                if (lineWasWrapped)
                {
                    // Covers every wrapped row: two rows starting at y=100 end at currentY=120,
                    // giving a height of 40.
                    float blockHeight = currentY - blockStartY + LineHeight;
                    _lineInfos.Add(new LineInfo
                    {
                        Bounds = new Rectangle(Bounds.X + Padding, blockStartY, wrappedTextWidth, blockHeight),
                        OriginalText = line,
                        WasWrapped = true
                    });
                }

                // Each entry advances 30 in total, which the height formula budgets per line.
                currentY += LineHeight + 10; // Extra spacing between entries
            }
        }

        // Draw close instruction
        const string closeText = "Press any key or click to close";
        Vector2 closeSize = Raylib.MeasureTextEx(UITheme.DefaultFont, closeText, 17, 1);
        // The footer is anchored to the bottom edge (54 and 32 above it), independent of how far
        // the text went.
        Gfx.DrawShadowText(closeText,
            new Vector2(Bounds.X + (Bounds.Width - closeSize.X) / 2, Bounds.Y + Bounds.Height - 54),
            17,
            new Color(170, 160, 200, 255));

        const string configText = "Disable this popup in TrickyTracker.conf";
        Vector2 configSize = Raylib.MeasureTextEx(UITheme.DefaultFont, configText, 14, 1);
        Gfx.DrawShadowText(configText,
            new Vector2(Bounds.X + (Bounds.Width - configSize.X) / 2, Bounds.Y + Bounds.Height - 32),
            14,
            new Color(140, 130, 160, 255));
    }

    protected override void OnClick() => Hide();
    protected override void OnCancel() => Hide();

    private struct LineInfo
    {
        public Rectangle Bounds;
        public string OriginalText;
        public bool WasWrapped;
    }
}
