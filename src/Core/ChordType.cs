/*
 * Names the chord kinds a ChordType value can take.
 */
namespace TrickyTracker.Core;

public enum ChordType
{
    /// <summary>
    /// None is value zero, so an unset ChordType reads as None.
    /// </summary>
    None,
    Dyad,
    Major,
    Minor,
    DominantSeventh,
    MinorSeventh,
    MajorSeventh,
    DiminishedSeventh,
    Suspended
}
