/*
 * Asks an update endpoint for the latest build number, compares it with the local build read from
 * the changelog, and reports the outcome through static status properties. CheckForUpdatesAsync
 * reuses a response fetched within the last hour; otherwise it downloads and deserializes a new
 * one, and any failure sets Error with a message. The local build number is looked up once and
 * kept for the rest of the process. ResetCache discards the stored response so that the next call
 * goes back to the network.
 */
using System.Net.Http;
using System.Text.Json;
using System.IO;
using System.Linq;

namespace TrickyTracker.Core;

public static class UpdateChecker
{
    private const string UpdateCheckUrl = "https://updates.example/trickytracker/latest.php";
    private static HttpClient? _httpClient;
    private static UpdateCheckResponse? _cachedResponse;
    private static DateTime _lastCheckTime = DateTime.MinValue;
    private const int CacheValidityMinutes = 60;
    
    // App version (read from changelog.txt)
    private static int? _appVersionCache = null;

    public enum CheckStatus
    {
        Idle,
        Checking,
        UpToDate,
        UpdateAvailable,
        Error
    }

    public static UpdateCheckResponse? LatestVersion { get; private set; }
    public static string? ErrorMessage { get; private set; }
    public static bool StartupNotificationShown { get; set; } = false;
    public static CheckStatus CurrentStatus { get; private set; } = CheckStatus.Idle;

    public static async Task CheckForUpdatesAsync()
    {
        // Check cache first
        if (DateTime.UtcNow - _lastCheckTime < TimeSpan.FromMinutes(CacheValidityMinutes) && _cachedResponse != null)
        {
            LatestVersion = _cachedResponse;
            CurrentStatus = IsNewerVersionAvailable(_cachedResponse) ? CheckStatus.UpdateAvailable : CheckStatus.UpToDate;
            return;
        }

        CurrentStatus = CheckStatus.Checking;
        ErrorMessage = null;

        try
        {
            // One client is created on first use and reused; hitting the 5-second timeout throws
            // an exception that the general catch handles.
            if (_httpClient == null)
            {
                _httpClient = new HttpClient();
                _httpClient.Timeout = TimeSpan.FromSeconds(5);
            }

            // A set environment variable overrides the built-in endpoint.
            var response = await _httpClient.GetAsync(Environment.GetEnvironmentVariable("TRICKYTRACKER_UPDATE_URL") ?? UpdateCheckUrl);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            var versionInfo = JsonSerializer.Deserialize<UpdateCheckResponse>(content);

            // Deserialize yields null for a literal null body; only a non-null result refreshes
            // the cache and its timestamp.
            if (versionInfo != null)
            {
                _cachedResponse = versionInfo;
                _lastCheckTime = DateTime.UtcNow;
                LatestVersion = versionInfo;

                // Determine if update is available
                CurrentStatus = IsNewerVersionAvailable(versionInfo) ? CheckStatus.UpdateAvailable : CheckStatus.UpToDate;
            }
            else
            {
                CurrentStatus = CheckStatus.Error;
                ErrorMessage = "Invalid response from server";
            }
        }
        catch (HttpRequestException ex)
        {
            CurrentStatus = CheckStatus.Error;
            ErrorMessage = $"Network error: {ex.Message}";
        }
        catch (JsonException ex)
        {
            CurrentStatus = CheckStatus.Error;
            ErrorMessage = $"Failed to parse response: {ex.Message}";
        }
        catch (Exception ex)
        {
            CurrentStatus = CheckStatus.Error;
            ErrorMessage = $"Update check failed: {ex.Message}";
        }
    }

    /// <summary>
    /// Takes the text after "Build" on the changelog's first line, so "V 1.1, Build 3" splits into
    /// "V 1.1, " and " 3", which trims and parses to 3.
    /// </summary>
    private static int GetAppVersion()
    {
        if (_appVersionCache.HasValue) return _appVersionCache.Value;

        try
        {
            var changelogPath = Path.Combine(ConfigManager.GetDataPath(), "changelog.txt");
            if (File.Exists(changelogPath))
            {
                var firstLine = File.ReadLines(changelogPath).FirstOrDefault() ?? "";
                // Format: "V 1.1, Build 3"
                if (!string.IsNullOrEmpty(firstLine))
                {
                    var parts = firstLine.Split(new[] { "Build" }, StringSplitOptions.None);
                    if (parts.Length > 1 && int.TryParse(parts[1].Trim(), out int build))
                    {
                        _appVersionCache = build;
                        return build;
                    }
                }
            }
        }
        catch
        {
            // Fall through to default
        }

        // A missing file, an unparsable line or an exception all cache 0, so the file is never
        // read again and any positive remote build counts as newer.
        _appVersionCache = 0;
        return 0;
    }

    private static bool IsNewerVersionAvailable(UpdateCheckResponse remoteVersion)
    {
        int appVersion = GetAppVersion();
        
        // Compare versions: remote version string vs local build number
        if (int.TryParse(remoteVersion.Version, out int remoteVersionInt))
        {
            return remoteVersionInt > appVersion;
        }
        
        return false;
    }

    /// <summary>
    /// LatestVersion is left as it was; only the cache, status and error are cleared.
    /// </summary>
    public static void ResetCache()
    {
        _cachedResponse = null;
        _lastCheckTime = DateTime.MinValue;
        CurrentStatus = CheckStatus.Idle;
        ErrorMessage = null;
    }
}
