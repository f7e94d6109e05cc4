/*
 * Plain data holders for a project and its instruments, with defaults set on every property so a
 * fresh instance has empty arrays rather than null, except pacingTable.
 */
namespace TrickyTracker.Core;

public class ProjectData
{
    public int[][][] segments { get; set; } = Array.Empty<int[][]>();
    public int[][] channelSegments { get; set; } = Array.Empty<int[]>();
    public int[] channelVolumeDecay { get; set; } = Array.Empty<int>();
    public int[] channelInstruments { get; set; } = Array.Empty<int>();
    public int playbackSpeedShift { get; set; } = 3;
    /// <summary>
    /// Unlike the other arrays, this defaults to null, so readers must check for it before use.
    /// </summary>
    public int[]? pacingTable { get; set; } = null;
    public InstrumentData[] instruments { get; set; } = Array.Empty<InstrumentData>();
}

public class InstrumentData
{
    public string name { get; set; } = "";
    public int type { get; set; }
    public int volume { get; set; } = 64;
    public int vslide { get; set; }
    public int pslide { get; set; }
    public int secondaryType { get; set; } = -1;
    public int mix { get; set; } = 1;
    public int periodIndex { get; set; }
}
