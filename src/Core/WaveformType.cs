/*
 * The explicit values fix each waveform's stored integer code.
 */
namespace TrickyTracker.Core;

public enum WaveformType
{
    Sine = 0,
    Square = 1,
    Saw = 2,
    Noise = 3
}
