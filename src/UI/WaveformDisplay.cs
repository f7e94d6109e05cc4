using Raylib_cs;
using System.Numerics;
using TrickyTracker.Core;
using TrickyTracker.Editing;

namespace TrickyTracker.UI;

/// <summary>
/// 16-segment waveform display showing current waveform over a strip of notes.
/// Positioned at bottom of instrument tab area.
/// Supports two-click waveform for instruments 5-8.
/// </summary>
public class WaveformDisplay : UIComponent
{
    /// <summary>
    /// Instrument slot whose waveform this strip draws; read again on every Update and Draw, so
    /// changing an instrument takes effect on the next frame.
    /// </summary>
    private readonly int _instrumentIndex;
    /// <summary>
    /// True when this strip shows and edits the secondary (mix) waveform rather than the primary
    /// one.
    /// </summary>
    private readonly bool _isSecondary;
    /// <summary>
    /// Periods drawn across the strip at period multiplier 1; a multiplier of 2 halves this to 4,
    /// and any multiplier above 8 still draws one period.
    /// </summary>
    private const int LoopCount = 8; // Number of times to repeat waveform across the strip
    /// <summary>
    /// Fraction of the remaining distance the shown colour moves toward the target each frame, so a
    /// change settles over roughly a dozen frames rather than snapping.
    /// </summary>
    private const float LerpFactor = 0.12f;
    private Color _currentColor;
    private Color _targetColor;

    public WaveformDisplay(int instrumentIndex, bool isSecondary = false)
    {
        _instrumentIndex = instrumentIndex;
        _isSecondary = isSecondary;
        _currentColor = GetBaseColorForInstrument(_instrumentIndex);
        _targetColor = _currentColor;
    }

    public void TriggerFlash()
    {
        // Only the target changes here; Update pulls the target back toward the resting colour
        // each frame, so the flash rises and fades without ever reaching full white.
        _targetColor = UITheme.FlashWhite;
        // Don't snap, let Update() handle the interpolation
    }

    public override void Update()
    {
        base.Update();

        // Determine target color based on focus and usage state
        bool isFocused = InstrumentEditor.CurrentInstrument == _instrumentIndex;
        // An instrument that no song data uses is drawn gray whatever its slot colour is.
        Color baseColor = MusicData.IsInstrumentUsed(_instrumentIndex)
            ? GetBaseColorForInstrument(_instrumentIndex)
            : new Color(100, 100, 100, 255); // Medium Gray

        // Strips of instruments without focus are dimmed to 70% so the focused one stands out.
        Color inactiveColor = isFocused ? baseColor : DimColor(baseColor, 0.7f);
        // The target drifts slowly (6% per frame) back toward the resting colour, which is what
        // decays a flash; setting it directly would cut the flash off at once.
        _targetColor = LerpColor(_targetColor, inactiveColor, 0.06f);

        // Lerp current color toward target color
        _currentColor = LerpColor(_currentColor, _targetColor, LerpFactor);

        // Handle left-click to cycle waveform forward
        Vector2 mousePos = Raylib.GetMousePosition();
        // Fetched whether or not a click happens; it is only changed inside a click branch.
        InstrumentModel inst = InstrumentBank.GetInstrument(_instrumentIndex);

        // Clicks count only while the cursor is inside this strip's bounds.
        if (Raylib.CheckCollisionPointRec(mousePos, WorldBounds))
        {
            if (Raylib.IsMouseButtonPressed(MouseButton.Left))
            {
                // The snapshot is taken before the waveform changes so that undo restores the
                // earlier shape.
                UndoManager.SaveSnapshot();
                if (_isSecondary)
                {
                    // Left click steps forward through the four shapes and wraps, for example
                    // Noise to Sine.
                    inst.SecondaryWaveformType = (WaveformType)(((int)inst.SecondaryWaveformType + 1) % 4);
                    // The secondary path skips GenerateWaveform and only reloads the sound.
                    AudioEngine.ReloadInstrumentSound(_instrumentIndex);
                }
                else
                {
                    inst.WaveformType = (WaveformType)(((int)inst.WaveformType + 1) % 4);
                    // The primary shape must be regenerated before the sound reloads, or the
                    // reload would pick up the old samples.
                    inst.GenerateWaveform();
                    AudioEngine.ReloadInstrumentSound(_instrumentIndex);
                }
            }
            else if (Raylib.IsMouseButtonPressed(MouseButton.Right))
            {
                UndoManager.SaveSnapshot();
                if (_isSecondary)
                {
                    // Adding 3 modulo 4 steps back one shape without going negative, for example
                    // Sine (0) to Noise (3).
                    inst.SecondaryWaveformType = (WaveformType)(((int)inst.SecondaryWaveformType + 3) % 4);
                    AudioEngine.ReloadInstrumentSound(_instrumentIndex);
                }
                else
                {
                    inst.WaveformType = (WaveformType)(((int)inst.WaveformType + 3) % 4);
                    inst.GenerateWaveform();
                    AudioEngine.ReloadInstrumentSound(_instrumentIndex);
                }
            }
        }
    }

    public override void Draw()
    {
        InstrumentModel inst = InstrumentBank.GetInstrument(_instrumentIndex);

        // Select appropriate waveform type
        WaveformType waveformType = _isSecondary ? inst.SecondaryWaveformType : inst.WaveformType;
        // Only the secondary strip is drawn at the instrument's period multiplier; the primary
        // always draws at 1.
        int periodMultiplier = _isSecondary ? inst.PeriodMultiplier : 1;

        // Draw waveform as oscilloscope strip
        DrawWaveformStrip(WorldBounds, waveformType, periodMultiplier, inst);

        // Base drawing runs after the strip so anything it draws sits on top of the waveform.
        base.Draw();
    }

    /// <summary>
    /// Draws waveform as a horizontal oscilloscope strip with connected vertices.
    /// 32-value waveforms are repeated across the width.
    ///
    /// Key behaviors:
    /// - Volume slide modifies display amplitude as the strip progresses
    /// - Pitch slide offsets sampling position as the strip progresses
    /// - Both effects accumulate linearly across the strip
    /// </summary>
    private void DrawWaveformStrip(Rectangle bounds, WaveformType waveformType, int periodMultiplier, InstrumentModel inst)
    {
        // Get waveform data (32 values)
        sbyte[] waveform = GenerateWaveformData(waveformType);

        // Get secondary waveform if mixing (for primary channel only)
        sbyte[]? secondaryWaveform = null;
        // Only the primary strip blends in the secondary shape; the secondary strip draws its own
        // shape by itself.
        if (!_isSecondary)
        {
            secondaryWaveform = GenerateWaveformData(inst.SecondaryWaveformType);
        }

        float centerY = bounds.Y + bounds.Height / 2f;

        // Draw center line
        Raylib.DrawLine(
            (int)bounds.X, (int)centerY,
            (int)(bounds.X + bounds.Width), (int)centerY,
            UITheme.WaveformCenterLine);

        // If drawing secondary waveform, apply effects differently
        if (_isSecondary)
        {
            // The secondary strip shows its shape scaled by the mix amount with no volume or slide
            // effects, then returns early.
            DrawSecondaryWaveform(bounds, waveform, centerY, periodMultiplier, inst.MixAmount);
            return;
        }

        // For primary waveform (instruments 1-4 or primary channel in 5-8):
        // - Volume slide changes amplitude along the strip
        // - Pitch slide shifts sampling position along the strip
        // - Mix: blend with secondary, scaled by inst.MixAmount
        int loops = Math.Max(1, LoopCount / periodMultiplier);
        // For example, multiplier 2 gives 32 × 4 = 128 samples and 127 line segments.
        int numSamples = waveform.Length * loops;
        // Float division, so segments can be less than a pixel wide when the strip is narrow.
        float sampleWidth = bounds.Width / numSamples;

        // Apply volume
        float effectiveVolume = inst.Volume / 64f;

        // Running pitch offset (accumulates per sample)
        float runningSampleOffset = 0f;

        // Pitch slide step per sample (PitchSlide / 32)
        float pitchSlidePerSample = (float)inst.PitchSlide / waveform.Length;

        // Draw as connected vertices with running sample position offset
        for (int i = 0; i < numSamples - 1; i++)
        {
            // Both indices wrap at 32, so the segment from the last sample of one period joins the
            // first sample of the next.
            int sample1Index = i % waveform.Length;
            int sample2Index = (i + 1) % waveform.Length;

            // Apply pitch slide: accumulating sample position offset
            float pos1 = sample1Index + runningSampleOffset;
            // Both ends take the same offset, so a pitch slide shifts the whole segment along the
            // shape rather than stretching it.
            float pos2 = sample2Index + runningSampleOffset;

            // Wrap to valid range
            while (pos1 < 0) pos1 += waveform.Length;
            while (pos1 >= waveform.Length) pos1 -= waveform.Length;
            while (pos2 < 0) pos2 += waveform.Length;
            while (pos2 >= waveform.Length) pos2 -= waveform.Length;

            // v1 and v2 are in about -1 to 1 (sample / 128) before volume is applied.
            float v1, v2;

            // Apply mixing with the secondary waveform
            if (secondaryWaveform != null)
            {
                // Secondary waveform uses the same sample position but at period multiplier frequency
                float secPos1 = (i + runningSampleOffset) / inst.PeriodMultiplier;
                // Uses the running sample count i rather than the wrapped index, so the secondary
                // advances 1/PeriodMultiplier as fast as the primary; with multiplier 2 one
                // secondary period covers two primary periods.
                float secPos2 = (i + 1 + runningSampleOffset) / inst.PeriodMultiplier;
                while (secPos1 < 0) secPos1 += secondaryWaveform.Length;
                while (secPos1 >= secondaryWaveform.Length) secPos1 -= secondaryWaveform.Length;
                while (secPos2 < 0) secPos2 += secondaryWaveform.Length;
                while (secPos2 >= secondaryWaveform.Length) secPos2 -= secondaryWaveform.Length;

                float primaryV1 = InterpolateWaveform(waveform, pos1);
                float primaryV2 = InterpolateWaveform(waveform, pos2);
                float secV1 = InterpolateWaveform(secondaryWaveform, secPos1);
                float secV2 = InterpolateWaveform(secondaryWaveform, secPos2);

                int shiftAmount = inst.MixAmount;
                // A mix amount of n moves each point 1/2^n of the way toward the secondary, for
                // example 0 gives all secondary and 2 gives a quarter.
                float divisor = 1.0f / (1 << shiftAmount);

                // Mix: blend primary with secondary, scaled by mix amount
                v1 = primaryV1 + (secV1 - primaryV1) * divisor;
                v2 = primaryV2 + (secV2 - primaryV2) * divisor;
            }
            else
            {
                v1 = InterpolateWaveform(waveform, pos1);
                v2 = InterpolateWaveform(waveform, pos2);
            }

            // Apply volume
            float amp1 = v1 * effectiveVolume;
            float amp2 = v2 * effectiveVolume;

            float x1 = bounds.X + i * sampleWidth;
            float x2 = bounds.X + (i + 1) * sampleWidth;
            // A 2-pixel margin keeps full-scale peaks inside the strip's top and bottom edges.
            float y1 = centerY - amp1 * (bounds.Height / 2f - 2f);
            float y2 = centerY - amp2 * (bounds.Height / 2f - 2f);

            // Fade out as we get to the end
            float fadeAlpha = (float)i / numSamples;
            // Alpha goes from 255 at the left down to about 128 at the right end.
            byte alpha = (byte)(255f - fadeAlpha * 128f); // Fade from 255 to 127
            Color lineColor = new Color(_currentColor.R, _currentColor.G, _currentColor.B, alpha);

            // Draw the line segment
            Raylib.DrawLineEx(new Vector2(x1, y1), new Vector2(x2, y2), 2, lineColor);

            // Accumulate effects per sample
            effectiveVolume += inst.VolumeSlide / 64f / waveform.Length;
            // Clamped on each step so a long slide cannot go negative or above full scale.
            effectiveVolume = Math.Clamp(effectiveVolume, 0f, 1f);

            // After 32 samples the offset has moved by PitchSlide sample positions.
            runningSampleOffset += pitchSlidePerSample;
        }
    }

    /// <summary>
    /// Draws secondary waveform with effects applied.
    /// </summary>
    private void DrawSecondaryWaveform(Rectangle bounds, sbyte[] waveform, float centerY, int periodMultiplier, int mixAmount)
    {
        int loops = Math.Max(1, LoopCount / periodMultiplier);
        int numSamples = waveform.Length * loops;
        float sampleWidth = bounds.Width / numSamples;

        // Mix amount reduces amplitude
        float amplitude = 1.0f / (1 << mixAmount);

        for (int i = 0; i < numSamples - 1; i++)
        {
            int sampleIndex = i % waveform.Length;
            int nextSampleIndex = (i + 1) % waveform.Length;

            // Get waveform values and apply mix amount
            float value1 = waveform[sampleIndex] / 128f * amplitude;
            // There is no interpolation, because this strip never shifts its sampling position.
            float value2 = waveform[nextSampleIndex] / 128f * amplitude;

            float x1 = bounds.X + i * sampleWidth;
            float x2 = bounds.X + (i + 1) * sampleWidth;
            float y1 = centerY - value1 * (bounds.Height / 2f - 2f);
            float y2 = centerY - value2 * (bounds.Height / 2f - 2f);

            // Draw the line segment
            Raylib.DrawLineEx(
                new Vector2(x1, y1),
                new Vector2(x2, y2),
                2,
                _currentColor);
        }
    }

    /// <summary>
    /// Generates 32-value waveform data.
    /// Uses a fixed seed (42) for noise consistency.
    /// </summary>
    private static sbyte[] GenerateWaveformData(WaveformType type)
    {
        const int sampleCount = InstrumentModel.WaveformLength;
        sbyte[] waveform = new sbyte[sampleCount];

        switch (type)
        {
            case WaveformType.Sine:
                for (int i = 0; i < sampleCount; i++)
                {
                    // Samples one full cycle over 32 steps, starting at zero and rising.
                    double angle = ((double)i / sampleCount) * 2.0 * Math.PI;
                    waveform[i] = (sbyte)(Math.Sin(angle) * 127);
                }
                break;

            case WaveformType.Square:
                for (int i = 0; i < sampleCount; i++)
                {
                    // First 16 samples high and last 16 low, so the square is symmetric at ±127.
                    waveform[i] = (sbyte)(i < sampleCount / 2 ? 127 : -127);
                }
                break;

            case WaveformType.Saw:
                for (int i = 0; i < sampleCount; i++)
                {
                    // Rises from -127 at i = 0 to 121 at i = 31 (31 × 255 / 32 = 247 in integer
                    // division).
                    waveform[i] = (sbyte)((i * 255 / sampleCount) - 127);
                }
                break;

            case WaveformType.Noise:
                // A new Random with the same seed on every call makes the noise strip look
                // identical on every frame instead of flickering.
                Random random = new Random(42); // Fixed seed for a stable display
                for (int i = 0; i < sampleCount; i++)
                {
                    waveform[i] = (sbyte)(random.Next(256) - 128);
                }
                break;
        }

        return waveform;
    }

    private static Color GetBaseColorForInstrument(int instrumentIndex)
    {
        // Only slots 0 to 7 take a theme colour; any other index falls back to the primary text
        // colour.
        if (instrumentIndex >= 0 && instrumentIndex < InstrumentModel.MaxInstruments)
        {
            return UITheme.InstrumentColors[instrumentIndex % UITheme.InstrumentColors.Length];
        }
        return UITheme.TextPrimary; // fallback
    }

    /// <summary>
    /// Interpolate (lerp) between two colors.
    /// </summary>
    private static Color LerpColor(Color current, Color target, float lerpFactor)
    {
        // Channels are mixed as floats and clamped before the byte cast, so rounding cannot wrap a
        // channel past 255.
        float invLerp = 1f - lerpFactor;
        return new Color(
            (byte)Math.Clamp(current.R * invLerp + target.R * lerpFactor, 0f, 255f),
            (byte)Math.Clamp(current.G * invLerp + target.G * lerpFactor, 0f, 255f),
            (byte)Math.Clamp(current.B * invLerp + target.B * lerpFactor, 0f, 255f),
            (byte)Math.Clamp(current.A * invLerp + target.A * lerpFactor, 0f, 255f)
        );
    }

    /// <summary>
    /// Dim a color by a factor (0.7 = 70% brightness).
    /// </summary>
    private static Color DimColor(Color color, float factor)
    {
        // Alpha is kept as it is so that dimming changes only brightness.
        return new Color(
            (byte)(color.R * factor),
            (byte)(color.G * factor),
            (byte)(color.B * factor),
            color.A
        );
    }

    /// <summary>
    /// Interpolates waveform value at fractional position for smooth vertical panning.
    /// Allows sampling between discrete waveform values.
    /// </summary>
    private static float InterpolateWaveform(sbyte[] waveform, float position)
    {
        // The caller must pass a position in 0 up to but not including Length; a negative value
        // would truncate toward zero and one at Length would index past the end.
        int index1 = (int)position;
        float frac = position - index1;
        // The neighbour wraps, so a position between 31 and 32 blends the last sample with the
        // first.
        int index2 = (index1 + 1) % waveform.Length;

        float v1 = waveform[index1] / 128f;
        float v2 = waveform[index2] / 128f;

        // Linear interpolation
        return v1 + (v2 - v1) * frac;
    }
}
