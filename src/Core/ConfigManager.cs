/*
 * Keeps application settings as text key/value pairs in one shared dictionary, which is read from
 * and written to a plain-text file named relative to the process's current working directory. Load
 * must run before the getters mean anything. It parses "key=value" lines into the dictionary, or,
 * when the file is missing, seeds defaults, marks a first run and writes the file at once. Typed
 * getters parse the stored string on every call and fall back to a per-key default when the key is
 * absent or does not parse. Save writes the current values back through those same getters, each
 * with explanatory comment lines.
 */
using System.Globalization;

namespace TrickyTracker.Core;

public static class ConfigManager
{
    /// <summary>
    /// The name is relative, so File.Exists and the read and write calls resolve it against the
    /// process's current working directory.
    /// </summary>
    private static readonly string ConfigFilePath = "TrickyTracker.conf";
    /// <summary>
    /// Every setting is kept as raw text and converted on read, so a value that cannot be parsed
    /// stays stored and simply yields the default.
    /// </summary>
    private static readonly Dictionary<string, string> _config = [];

    /// <summary>
    /// These constants serve both SetDefaults and the fallbacks in the getters and Save, so a key
    /// missing from the dictionary is still written out with its default.
    /// </summary>
    private const string DefaultLastFile = "";
    private const string DefaultDataPath = "./data";
    private const bool DefaultShowChangelogOnStartup = true;
    private const bool DefaultFullscreen = false;
    private const bool DefaultKeyboardColoring = true;
    private const bool DefaultAutoCheckForUpdates = true;
    private const int DefaultWindowWidth = 1200;
    private const int DefaultWindowHeight = 1024;
    private const int DefaultOctave = 3;
    private const float DefaultFontScale = 1.0f;
    private const bool DefaultWrappedScrolling = false;
    private const bool DefaultCycleSegmentIds = true;

    public static void Load()
    {
        if (File.Exists(ConfigFilePath))
        {
            try
            {
                // After trimming, blank lines and lines starting with '#' are skipped, and a later
                // duplicate key overwrites an earlier one.
                foreach (string line in File.ReadAllLines(ConfigFilePath))
                {
                    string trimmed = line.Trim();
                    if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith('#'))
                        continue;

                    int equalsIndex = trimmed.IndexOf('=');
                    // The check equalsIndex > 0 rejects lines with no '=' and lines whose key
                    // would be empty. Only the first '=' splits the line, so "DataPath = ./a=b"
                    // gives the key "DataPath" and the value "./a=b".
                    if (equalsIndex > 0)
                    {
                        string key = trimmed[..equalsIndex].Trim();
                        string value = trimmed[(equalsIndex + 1)..].Trim();
                        _config[key] = value;
                    }
                }

                // Apply defaults that don't require Raylib/window initialization
                try { Input.NoteInput.CurrentOctave = GetInt("DefaultOctave", Input.NoteInput.CurrentOctave); } catch { }
            }
            catch (Exception ex)
            {
                // Any failure while reading discards everything parsed so far, because SetDefaults
                // clears the dictionary before refilling it. The file itself is not rewritten on
                // this path.
                Console.WriteLine($"Failed to load config: {ex.Message}");
                SetDefaults();
            };
        }
        else
        {
            // IsFirstRun is set only here, when no config file exists, and Save then creates the
            // file from the defaults just seeded.
            IsFirstRun = true;
            SetDefaults();
            Save();
        }
    }

    /// <summary>
    /// Each value goes through its typed getter, so a stored string that fails to parse is written
    /// back as the default rather than as stored. Bools render as "True" or "False", which
    /// bool.TryParse reads back case-insensitively.
    /// </summary>
    public static void Save()
    {
        try
        {
            List<string> lines =
            [
                        "# TrickyTracker Configuration",
                "# Edit this file to customize settings. Changes take effect on next startup.",
                "",
                "# Last opened/saved file path",
                "# Leave empty to start with a blank project",
                $"LastFile={GetString("LastFile", DefaultLastFile)}",
                "",
                "# Default data directory for file browser",
                "# Relative paths are resolved from the executable location",
                $"DataPath={GetString("DataPath", DefaultDataPath)}",
                "",
                "# Show changelog popup on startup",
                "# Set to false to disable the What's New popup",
                $"ShowChangelogOnStartup={GetBool("ShowChangelogOnStartup", DefaultShowChangelogOnStartup)}",
                "",
                "# Start in fullscreen mode",
                "# Set to True to launch in fullscreen",
                $"Fullscreen={GetBool("Fullscreen", DefaultFullscreen)}",
                "",
                "# Keyboard coloring - show instruments by color on onscreen keyboard",
                "# Set to False to disable instrument colors and use default grayscale",
                        $"KeyboardColoring={GetBool("KeyboardColoring", DefaultKeyboardColoring)}",
                        "",
                        "# Auto-check for updates on startup",
                        $"AutoCheckForUpdates={GetBool("AutoCheckForUpdates", DefaultAutoCheckForUpdates)}",
                        "",

                "# Window size (width x height). Helpful for high-DPI fixes on some platforms",
                $"WindowWidth={GetInt("WindowWidth", DefaultWindowWidth)}",
                $"WindowHeight={GetInt("WindowHeight", DefaultWindowHeight)}",
                "",

                "# Default note input octave (2..5)",
                $"DefaultOctave={GetInt("DefaultOctave", DefaultOctave)}",
                "",
                "# Font scale for high-resolution displays (0.5..3.0, default 1.0)",
                $"FontScale={GetFloat("FontScale", DefaultFontScale).ToString(CultureInfo.InvariantCulture)}",
                "",
                "# Wrapped scrolling - pressing up at row 0 goes to last row (and vice versa)",
                "# Set to True to enable circular navigation within segments",
                        $"WrappedScrolling={GetBool("WrappedScrolling", DefaultWrappedScrolling)}",
                        "",
                        "# Segment ID increment mode",
                        "# When true, clicking the segment ID cycles values (wraps around).",
                        "# When false, values are clamped to avoid creating empty segments accidentally.",
                        $"CycleSegmentIds={GetBool("CycleSegmentIds", DefaultCycleSegmentIds)}"
            ];

            // The whole file is replaced, so any hand-added keys or comments not in this list are
            // gone after a save. Failures are only logged to the console.
            File.WriteAllLines(ConfigFilePath, lines);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to save config: {ex.Message}");
        }
    }

    /// <summary>
    /// The dictionary is cleared and refilled with just the keys listed here. Keys not listed, such
    /// as FontScale and AutoCheckForUpdates, are then served by the getters' fallback arguments.
    /// </summary>
    private static void SetDefaults()
    {
        _config.Clear();
        _config["LastFile"] = DefaultLastFile;
        _config["DataPath"] = DefaultDataPath;
        _config["ShowChangelogOnStartup"] = DefaultShowChangelogOnStartup.ToString();
        _config["Fullscreen"] = DefaultFullscreen.ToString();
        _config["KeyboardColoring"] = DefaultKeyboardColoring.ToString();
        _config["WindowWidth"] = DefaultWindowWidth.ToString();
        _config["WindowHeight"] = DefaultWindowHeight.ToString();
        _config["DefaultOctave"] = DefaultOctave.ToString();
        _config["WrappedScrolling"] = DefaultWrappedScrolling.ToString();
        _config["CycleSegmentIds"] = DefaultCycleSegmentIds.ToString();
    }

    /// <summary>
    /// Returns the raw stored text, which is an empty string for a file line such as "LastFile=".
    /// </summary>
    public static string GetString(string key, string defaultValue = "") => _config.TryGetValue(key, out var value) ? value : defaultValue;
    public static void SetString(string key, string value) => _config[key] = value;

    /// <summary>
    /// Falls back to the default when the key is missing or the text is not an integer; for
    /// example, "WindowWidth=wide" makes GetWindowWidth return 1200.
    /// </summary>
    private static int GetInt(string key, int defaultValue = 0) => _config.TryGetValue(key, out var value) && int.TryParse(value, out int result) ? result : defaultValue;
    public static void SetInt(string key, int value) => _config[key] = value.ToString();

    private static bool GetBool(string key, bool defaultValue = false) => _config.TryGetValue(key, out var value) && bool.TryParse(value, out bool result) ? result : defaultValue;
    public static void SetBool(string key, bool value) => _config[key] = value.ToString();

    /// <summary>
    /// Parsing here and formatting in SetFloat both use the invariant culture, so "1.5" reads the
    /// same under any system locale and survives a Save round trip.
    /// </summary>
    private static float GetFloat(string key, float defaultValue = 0.0f) => _config.TryGetValue(key, out var value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : defaultValue;
    public static void SetFloat(string key, float value) => _config[key] = value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// These accessors pair each key with its matching default constant, so callers need not supply
    /// a fallback themselves.
    /// </summary>
    internal static int GetWindowWidth() => GetInt("WindowWidth", DefaultWindowWidth);
    internal static int GetWindowHeight() => GetInt("WindowHeight", DefaultWindowHeight);
    internal static bool IsFullscreen() => GetBool("Fullscreen", DefaultFullscreen);
    internal static string GetLastFilePath() => GetString("LastFile", DefaultLastFile);
    internal static string GetDataPath() => GetString("DataPath", DefaultDataPath);
    internal static bool ShowChangelogOnStartup() => GetBool("ShowChangelogOnStartup", DefaultShowChangelogOnStartup);
    internal static bool IsKeyboardColoringEnabled() => GetBool("KeyboardColoring", DefaultKeyboardColoring);

    public static bool GetCycleSegmentIds() => GetBool("CycleSegmentIds", DefaultCycleSegmentIds);
    public static void SetCycleSegmentIds(bool value) => SetBool("CycleSegmentIds", value);

    public static bool GetAutoCheckForUpdates() => GetBool("AutoCheckForUpdates", DefaultAutoCheckForUpdates);
    public static void SetAutoCheckForUpdates(bool value) => SetBool("AutoCheckForUpdates", value);

    public static bool GetWrappedScrolling() => GetBool("WrappedScrolling", DefaultWrappedScrolling);
    public static void SetWrappedScrolling(bool value) => SetBool("WrappedScrolling", value);

    /// <summary>
    /// No range is enforced here; the 0.5 to 3.0 bound appears only in the comment text that Save
    /// writes.
    /// </summary>
    public static float GetFontScale() => GetFloat("FontScale", DefaultFontScale);

    /// <summary>
    /// This stays false unless Load found no config file during this run.
    /// </summary>
    public static bool IsFirstRun { get; private set; } = false;
}
