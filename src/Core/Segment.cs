/*
 * Holds sixteen note slots, each starting empty with Note 0.
 */
namespace TrickyTracker.Core;

public class Segment
{
    public const int Length = 16;
    
    public NoteData[] Notes { get; set; }

    public Segment()
    {
        Notes = new NoteData[Length];
    }
}
