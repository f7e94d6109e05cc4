using System;
namespace TrickyTracker.Core;

public struct Voice
{
    // The mod's 64-step volume scale maps onto our single global headroom,
    // keeping the existing UI volume control still meaningful.
    private const float MaxAmigaVolume = 64f;
    private const float AmigaBaseSampleRate = 8363f;
    private const float AmigaReferencePeriod = 1712f;
    private const float AmigaOctaveAdjust = 0.5f;
    private const float VolumeSlideDivisor = 4f; // accum is stored at 1/4 step
    private const float ChannelHeadroom = 0.25f; // four voices sum ≈ 0 dBFS

    public bool Active;
    public int Instrument;
    public sbyte[] Pcm;
    public float ReadCursor;
    public float StepPerSample;
    public float Volume;
    public int VolumeSlide;
    public int PitchSlide;
    public float PitchMultiplier;
    public float VolumeAccum;
    public float PitchAccum;

    public void Trigger(int instrument, in SongSnapshot.InstrumentParams inst, int noteIndex, int sampleRate)
    {
        var pitch = PitchFor(noteIndex);
        Active = true;
        Instrument = instrument;
        Pcm = inst.Pcm;
        ReadCursor = 0;
        // At 44100 Hz and multiplier 1.0 this steps about 0.19 source samples per output sample.
        StepPerSample = AmigaBaseSampleRate * pitch / sampleRate;
        // An instrument volume of 64 gives 0.25, and 32 gives 0.125.
        Volume = inst.Volume / MaxAmigaVolume * ChannelHeadroom;
        VolumeSlide = inst.VolumeSlide;
        PitchSlide = inst.PitchSlide;
        PitchMultiplier = pitch;
        VolumeAccum = 0;
        PitchAccum = 0;
    }

    // Swaps in new sample data, keeping the read cursor within its bounds.
    // Cheap no-op when the slice is already in place.
    public void SetPcm(sbyte[] pcm)
    {
        if (Pcm == pcm) return;
        Pcm = pcm;
        if (ReadCursor >= pcm.Length)
            ReadCursor %= pcm.Length;
    }

    public float Next()
    {
        // The cursor is kept inside the sample by the wrap below, which subtracts once, so
        // StepPerSample must stay under the length.
        var index = (int)ReadCursor;
        // The voice widens the 8-bit sample data back to float once
        // per playback sample here.
        var sample = Pcm[index] / 128f * Volume;
        ReadCursor += StepPerSample;
        if (ReadCursor >= Pcm.Length)
            ReadCursor -= Pcm.Length;
        return sample;
    }

    // Per-tick slides: accumulators hold quarter steps and
    // whole-unit chunks are applied and subtracted.
    public void ApplySlides(int sampleRate)
    {
        if (!Active) return;
        if (VolumeSlide != 0)
        {
            var delta = VolumeSlide / VolumeSlideDivisor;
            VolumeAccum += delta;
            // Truncation rounds toward zero, so negative slides build up just as positive ones do.
            // For example, a slide of 3 adds 0.75 per tick and applies one step on the second
            // tick.
            var whole = (int)MathF.Truncate(VolumeAccum);
            if (whole != 0)
            {
                // The volume is converted back to the 0–64 scale so that clamping and stepping
                // happen in whole units.
                var amigaVolume = Volume / ChannelHeadroom * MaxAmigaVolume;
                amigaVolume = whole > 0
                    ? MathF.Min(MaxAmigaVolume, amigaVolume + whole)
                    : MathF.Max(0, amigaVolume - -whole);
                Volume = amigaVolume / MaxAmigaVolume * ChannelHeadroom;
                VolumeAccum -= whole;
            }
        }
        if (PitchSlide != 0)
        {
            // Pitch slides use the same quarter-step scale as volume.
            var delta = PitchSlide / VolumeSlideDivisor;
            PitchAccum += delta;
            var whole = (int)MathF.Truncate(PitchAccum);
            if (whole != 0)
            {
                // Amiga slide is 'negative' (period up = lower pitch).
                var period = AmigaReferencePeriod / (PitchMultiplier / AmigaOctaveAdjust) - whole;
                // The period is floored at 113, which caps the multiplier near 1712 / 113 × 0.5 ≈
                // 7.58.
                period = Math.Max(period, 113);
                PitchMultiplier = AmigaReferencePeriod / period * AmigaOctaveAdjust;
                PitchAccum -= whole;
                StepPerSample = AmigaBaseSampleRate * PitchMultiplier / sampleRate;
            }
        }
    }

    // Period 856 ⇒ multiplier 1.0 (no transpose).
    // Invalid indices fall back to 1.0 so out-of-range order entries don't crash playback.
    public static float PitchFor(int noteIndex)
    {
        if (noteIndex < 0 || noteIndex >= MusicData.AmigaPeriods.Length) return 1f;
        var period = MusicData.AmigaPeriods[noteIndex];
        if (period == 0) return 1f;
        // For example, period 428 gives 2.0 (one octave up).
        return AmigaReferencePeriod / period * AmigaOctaveAdjust;
    }
}
