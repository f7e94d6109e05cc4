/*
 * Provides the sample data behind instruments: four 1024-sample archetype tables, per-instrument
 * settings, and one shared list of eight instruments. Each InstrumentModel keeps a 32-sample
 * waveform built from its primary type and a 1024-sample blend of two archetype tables. Both must
 * be regenerated after any change to the types, mix or period multiplier. InstrumentBank owns the
 * list, a silent instrument and a one-slot clipboard, and regenerates waveforms itself after
 * copying, pasting or resetting.
 */
using System;
using System.Collections.Generic;

namespace TrickyTracker.Core;

/// <summary>
/// Static class + waveform data + generator methods all live here.
/// </summary>
public static class WaveformArchetypes
{
    public const int Length = 1024;
    public const int BasePeriod = 32;

    public static readonly sbyte[][] Data;

    /// <summary>
    /// Each table's slot is chosen by casting its WaveformType to int, and the array has four
    /// slots.
    /// </summary>
    static WaveformArchetypes()
    {
        Data = new sbyte[4][];
        Data[(int)WaveformType.Sine] = GenerateTiledWaveform(WaveformType.Sine);
        Data[(int)WaveformType.Square] = GenerateTiledWaveform(WaveformType.Square);
        Data[(int)WaveformType.Saw] = GenerateTiledWaveform(WaveformType.Saw);
        Data[(int)WaveformType.Noise] = GenerateNoise();
    }

    /// <summary>
    /// Builds one 32-sample period and repeats it 32 times to fill 1024 samples. With integer
    /// division, the saw rises from -127 at i=0 to 31*255/32-127 = 120 at i=31.
    /// </summary>
    private static sbyte[] GenerateTiledWaveform(WaveformType type)
    {
        sbyte[] basePeriod = new sbyte[BasePeriod];
        for (int i = 0; i < BasePeriod; i++)
        {
            basePeriod[i] = type switch
            {
                WaveformType.Sine => (sbyte)(Math.Sin((double)i / BasePeriod * 2.0 * Math.PI) * 127),
                WaveformType.Square => (sbyte)(i < 16 ? 127 : -127),
                WaveformType.Saw => (sbyte)((i * 255 / BasePeriod) - 127),
                _ => (sbyte)0
            };
        }

        sbyte[] data = new sbyte[Length];
        for (int i = 0; i < Length; i++)
        {
            data[i] = basePeriod[i % BasePeriod];
        }
        return data;
    }

    /// <summary>
    /// The fixed seed yields the same noise table on every start, unlike
    /// InstrumentModel.GenerateNoise, which is unseeded.
    /// </summary>
    private static sbyte[] GenerateNoise()
    {
        sbyte[] data = new sbyte[Length];
        var rng = new Random(42);
        for (int i = 0; i < Length; i++)
        {
            data[i] = (sbyte)(rng.Next(256) - 128);
        }
        return data;
    }
}

public class InstrumentModel
{
    public const int WaveformLength = 32;
    public const int BlendedWaveformLength = 1024;
    public const int MaxInstruments = 8;

    public WaveformType WaveformType { get; set; } = WaveformType.Sine;
    public WaveformType SecondaryWaveformType { get; set; } = WaveformType.Sine;

    public int PeriodMultiplierIndex { get; set; } = 0;

    public static readonly int[] PeriodMultipliers = [1, 4, 8, 16, 32];
    /// <summary>
    /// An out-of-range index is clamped rather than rejected, so index 7 uses 32 and index -1 uses
    /// 1.
    /// </summary>
    public int PeriodMultiplier => PeriodMultipliers[Math.Clamp(PeriodMultiplierIndex, 0, PeriodMultipliers.Length - 1)];

    /// <summary>
    /// The mix is a shift count: the secondary table contributes 1/2^MixAmount of the blended
    /// result.
    /// </summary>
    public int MixAmount { get; set; } = 1;
    public int Volume { get; set; } = 64;
    public int VolumeSlide { get; set; } = 0;
    public int PitchSlide { get; set; } = 0;
    public sbyte[] Waveform { get; set; } = new sbyte[WaveformLength];
    /// <summary>
    /// Built from the archetype tables, not from Waveform, so editing Waveform directly leaves it
    /// unchanged.
    /// </summary>
    public sbyte[] BlendedWaveform { get; private set; } = new sbyte[BlendedWaveformLength];
    public string Name { get; set; } = "";

    /// <summary>
    /// The constructor runs before any object-initializer assignments, so it builds Sine data.
    /// Callers that set WaveformType in an initializer call GenerateWaveform again afterwards.
    /// </summary>
    public InstrumentModel() { GenerateWaveform(); GenerateBlendedWaveform(); }

    public void GenerateWaveform()
    {
        switch (WaveformType)
        {
            case WaveformType.Sine:
                GenerateSineWave();
                break;
            case WaveformType.Square:
                GenerateSquareWave();
                break;
            case WaveformType.Saw:
                GenerateSawWave();
                break;
            case WaveformType.Noise:
                GenerateNoise();
                break;
        }
        GenerateBlendedWaveform();
    }

    /// <summary>
    /// The secondary table is read at i/multiplier, which stretches it: with a multiplier of 4,
    /// each secondary sample is held for four output samples and only its first 256 samples are
    /// used.
    /// </summary>
    public void GenerateBlendedWaveform()
    {
        sbyte[] wf1Data = WaveformArchetypes.Data[(int)WaveformType];
        sbyte[] wf2Data = WaveformArchetypes.Data[(int)SecondaryWaveformType];
        int multiplier = PeriodMultiplier;
        int mix = MixAmount;
        for (int i = 0; i < BlendedWaveformLength; i++)
        {
            int a = wf1Data[i];
            int b = wf2Data[i / multiplier];
            // The expression (a*2^mix - a + b) >> mix weights the primary sample by
            // (2^mix-1)/2^mix. Mix 1 gives (a+b)>>1, so a=127 and b=-127 yield 0; mix 2 gives
            // (3a+b)>>2; mix 0 returns b alone. The arithmetic shift rounds toward negative
            // infinity.
            int blended = (((a << mix) - a + b) >> mix);
            BlendedWaveform[i] = (sbyte)Math.Clamp(blended, -128, 127);
        }
    }

    private void GenerateSineWave()
    {
        for (int i = 0; i < WaveformLength; i++)
        {
            double angle = (double)i / WaveformLength * 2.0 * Math.PI;
            Waveform[i] = (sbyte)(Math.Sin(angle) * 127);
        }
    }

    private void GenerateSquareWave()
    {
        for (int i = 0; i < WaveformLength; i++)
        {
            Waveform[i] = i < WaveformLength / 2 ? (sbyte)127 : (sbyte)-127;
        }
    }

    private void GenerateSawWave()
    {
        for (int i = 0; i < WaveformLength; i++)
        {
            Waveform[i] = (sbyte)((i * 255 / WaveformLength) - 127);
        }
    }

    /// <summary>
    /// Because this Random is unseeded, every regeneration of a noise instrument yields different
    /// samples.
    /// </summary>
    private void GenerateNoise()
    {
        Random random = new Random();
        for (int i = 0; i < WaveformLength; i++)
        {
            Waveform[i] = (sbyte)(random.Next(256) - 128);
        }
    }
}

public static class InstrumentBank
{
    private static readonly List<InstrumentModel> _instruments = [];
    /// <summary>
    /// This instrument has volume 0 and a Sine waveform, and it is not part of the instrument list.
    /// </summary>
    private static readonly InstrumentModel _silentInstrument;

    private static InstrumentModel? _instrumentClipboard;

    public static IReadOnlyList<InstrumentModel> Instruments => _instruments;
    public static InstrumentModel SilentInstrument => _silentInstrument;

    /// <summary>
    /// Instrument i gets waveform type i % 4, so the types cycle across the eight instruments;
    /// GenerateWaveform is called again because the initializer ran after the constructor.
    /// </summary>
    static InstrumentBank()
    {
        for (int i = 0; i < InstrumentModel.MaxInstruments; i++)
        {
            var instrument = new InstrumentModel
            {
                Name = $"Instrument {i + 1}",
                WaveformType = (WaveformType)(i % 4)
            };
            instrument.GenerateWaveform();
            _instruments.Add(instrument);
        }

        _silentInstrument = new InstrumentModel
        {
            Name = "Silent",
            Volume = 0,
            VolumeSlide = 0,
            PitchSlide = 0,
            WaveformType = WaveformType.Sine
        };
    }

    /// <summary>
    /// An out-of-range index falls back to the first instrument instead of throwing. For example,
    /// -1 or 8 return instrument 0, so a copy or paste with a bad index acts on that instrument.
    /// </summary>
    public static InstrumentModel GetInstrument(int index)
    {
        if (index < 0 || index >= _instruments.Count)
            return _instruments[0];
        return _instruments[index];
    }

    public static void CopyInstrument(int index)
    {
        var source = GetInstrument(index);
        // Only settings are copied, and the sample arrays are rebuilt by GenerateWaveform, so a
        // copy of a noise instrument gets fresh random samples.
        _instrumentClipboard = new InstrumentModel
        {
            Name = source.Name + " Copy",
            WaveformType = source.WaveformType,
            SecondaryWaveformType = source.SecondaryWaveformType,
            Volume = source.Volume,
            VolumeSlide = source.VolumeSlide,
            PitchSlide = source.PitchSlide,
            MixAmount = source.MixAmount,
            PeriodMultiplierIndex = source.PeriodMultiplierIndex
        };
        _instrumentClipboard.GenerateWaveform();
    }

    /// <summary>
    /// Returns false when nothing has been copied. The clipboard keeps its contents, so one copy
    /// can be pasted into several slots, each taking the " Copy" name.
    /// </summary>
    public static bool PasteInstrument(int index)
    {
        if (_instrumentClipboard == null)
            return false;

        var target = GetInstrument(index);
        target.Name = _instrumentClipboard.Name;
        target.WaveformType = _instrumentClipboard.WaveformType;
        target.SecondaryWaveformType = _instrumentClipboard.SecondaryWaveformType;
        target.Volume = _instrumentClipboard.Volume;
        target.VolumeSlide = _instrumentClipboard.VolumeSlide;
        target.PitchSlide = _instrumentClipboard.PitchSlide;
        target.MixAmount = _instrumentClipboard.MixAmount;
        target.PeriodMultiplierIndex = _instrumentClipboard.PeriodMultiplierIndex;
        target.GenerateWaveform();
        return true;
    }

    public static void ResetToDefaults()
    {
        for (int i = 0; i < _instruments.Count; i++)
        {
            var inst = _instruments[i];
            inst.Name = $"Instrument {i + 1}";
            inst.WaveformType = (WaveformType)(i % 4);
            inst.SecondaryWaveformType = WaveformType.Sine;
            inst.Volume = 64;
            inst.VolumeSlide = 0;
            inst.PitchSlide = 0;
            inst.MixAmount = 1;
            inst.PeriodMultiplierIndex = 0;
            inst.GenerateWaveform();
            inst.GenerateBlendedWaveform();
        }
        // Called once after every instrument has been reset, not once per instrument.
        AudioEngine.RebuildAllInstrumentCaches();
    }
}
