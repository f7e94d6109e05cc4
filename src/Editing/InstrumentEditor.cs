using System;
using TrickyTracker.Core;

namespace TrickyTracker.Editing;

/// <summary>
/// Handles instrument editing operations
/// </summary>
public static class InstrumentEditor
{
    /// <summary>
    /// These are shared static editor state. The instrument index is kept within the eight slots by
    /// its setter.
    /// </summary>
    private static int _currentInstrument;
    private static int _currentWaveformPoint;

    /// <summary>
    /// Current instrument being edited
    /// </summary>
    public static int CurrentInstrument
    {
        get => _currentInstrument;
        set
        {
            // Any preview still playing would sound the previous instrument, so it is stopped
            // whenever the selection is set, even to the same value.
            _currentInstrument = Math.Clamp(value, 0, InstrumentModel.MaxInstruments - 1);
            AudioEngine.StopPreview();
        }
    }

    /// <summary>
    /// Current cursor position on waveform
    /// </summary>
    public static int CurrentWaveformPoint
    {
        get => _currentWaveformPoint;
        // Waveforms have 32 points, indexed 0 to 31.
        set => _currentWaveformPoint = Math.Clamp(value, 0, InstrumentModel.WaveformLength - 1);
    }

    /// <summary>
    /// Adjust instrument volume
    /// </summary>
    public static void AdjustVolume(int delta)
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        // Volume is kept in the range 0 to 64. The slides below are kept in -64 to 64.
        instrument.Volume = Math.Clamp(instrument.Volume + delta, 0, 64);
    }

    /// <summary>
    /// Adjust volume slide
    /// </summary>
    public static void AdjustVolumeSlide(int delta)
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        instrument.VolumeSlide = Math.Clamp(instrument.VolumeSlide + delta, -64, 64);
    }

    /// <summary>
    /// Adjust pitch slide
    /// </summary>
    public static void AdjustPitchSlide(int delta)
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        instrument.PitchSlide = Math.Clamp(instrument.PitchSlide + delta, -64, 64);
    }

    /// <summary>
    /// Adjust waveform point value
    /// </summary>
    public static void AdjustWaveformPoint(int pointIndex, int delta)
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        // The instrument is fetched before the index check, but nothing is written unless the
        // index is valid.
        if (pointIndex < 0 || pointIndex >= InstrumentModel.WaveformLength) return;

        int current = instrument.Waveform[pointIndex];
        // The sum is clamped before the cast to sbyte, so stepping past 127 stops at 127 instead
        // of wrapping to -128.
        instrument.Waveform[pointIndex] = (sbyte)Math.Clamp(current + delta, -128, 127);
    }

    /// <summary>
    /// Generate sine wave
    /// </summary>
    public static void GenerateSine()
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        for (int i = 0; i < InstrumentModel.WaveformLength; i++)
        {
            // The 32 points cover one full cycle. The peak sits at i = 8 (sin = 1, value 127) and
            // the trough at i = 24 (value -127).
            double angle = (i / 32.0) * 2.0 * Math.PI;
            instrument.Waveform[i] = (sbyte)(Math.Sin(angle) * 127);
        }
    }

    /// <summary>
    /// Generate square wave
    /// </summary>
    public static void GenerateSquare()
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        for (int i = 0; i < InstrumentModel.WaveformLength; i++)
        {
            // This is a 50% duty cycle: points 0 to 15 are high and 16 to 31 are low, using the
            // full signed range.
            instrument.Waveform[i] = (i < 16) ? (sbyte)127 : (sbyte)-128;
        }
    }

    /// <summary>
    /// Generate sawtooth wave
    /// </summary>
    public static void GenerateSaw()
    {
        var instrument = InstrumentBank.GetInstrument(_currentInstrument);
        for (int i = 0; i < InstrumentModel.WaveformLength; i++)
        {
            double normalized = i / 32.0;
            // The ramp rises from -128 at i = 0 to 119 at i = 31 (0.96875 * 255 - 128 = 119.03,
            // truncated toward zero by the cast), so it never reaches 127.
            instrument.Waveform[i] = (sbyte)(normalized * 255 - 128);
        }
    }
}
