/*
 * Draws text in the theme's default font on top of four black copies shifted by one pixel, which
 * gives it a dark outline.
 */
using System.Numerics;
using Raylib_cs;
using TrickyTracker.UI;

namespace TrickyTracker;

public static class Gfx
{
    public static void DrawShadowText(string text, Vector2 position, float fontSize, Color color)
    {
        // Draw shadow (offset in 4 directions for subtle glow)
        for (int dx = -1; dx <= 1; dx += 2)
        {
            // dx and dy each take only -1 and 1, so the four copies land on the diagonals, from
            // (-1,-1) to (1,1).
            for (int dy = -1; dy <= 1; dy += 2)
            {
                if (dx != 0 || dy != 0)
                {
                    Raylib.DrawTextEx(UITheme.DefaultFont, text, 
                        position + new Vector2(dx, dy), fontSize, 1f, Color.Black);
                }
            }
        }
        // Draw main text
        Raylib.DrawTextEx(UITheme.DefaultFont, text, position, fontSize, 1f, color);
    }

}
