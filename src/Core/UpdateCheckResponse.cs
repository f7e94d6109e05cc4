namespace TrickyTracker.Core;

/// <summary>
/// The update server's JSON answer. Version holds the newest release's build number as text.
/// </summary>
public class UpdateCheckResponse
{
    public string Version { get; set; } = "";
}
