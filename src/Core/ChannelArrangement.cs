/*
 * Holds each channel's arrangement as segment indices, one per position; playback reads
 * SegmentIndices[position] and skips positions at or past Length. ChannelSettings groups
 * per-channel values, with BaseVolume starting at 64.
 */
namespace TrickyTracker.Core
{
    /// <summary>
    /// Represents and manages the repeating pattern/arrangement for one channel
    /// </summary>
    public class ChannelArrangement
    {
        public int[] SegmentIndices { get; set; }

        public ChannelArrangement(int length)
        {
            SegmentIndices = new int[length];
        }

        /// <summary>
        /// Reads the current array, so assigning a new SegmentIndices array changes Length too.
        /// </summary>
        public int Length => SegmentIndices.Length;
    }

    public class ChannelSettings
    {
        public int VolumeDecay { get; set; }
        public int Instrument { get; set; }
        public int BaseVolume { get; set; } = 64;
        public int BaselineVolSlide { get; set; }
        public int BaselinePitchSlide { get; set; }
    }
}
