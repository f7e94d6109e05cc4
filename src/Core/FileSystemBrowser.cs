/*
 * Lists the contents of one current directory for a file picker and changes that directory on
 * request. GetItems builds a fresh list on each call from the current path, which NavigateTo
 * replaces and GetDisplayPath shortens for display.
 */
namespace TrickyTracker.Core;

public class FileSystemBrowser(string initialPath, string fileFilter = "*.tt")
{
    /// <summary>
    /// A relative start path is resolved against the working directory, and if the result does not
    /// exist, browsing starts in the working directory itself.
    /// </summary>
    private string _currentPath = Directory.Exists(Path.GetFullPath(initialPath)) ? Path.GetFullPath(initialPath) : Directory.GetCurrentDirectory();
    private readonly string _fileFilter = fileFilter;

    public string CurrentPath => _currentPath;

    /// <summary>
    /// The list order is fixed: a ".." entry unless the current path is a filesystem root, then
    /// subdirectories sorted by name, then files matching the filter sorted by name.
    /// </summary>
    public List<FileSystemItem> GetItems()
    {
        var items = new List<FileSystemItem>();

        try
        {
            if (Directory.GetParent(_currentPath) != null)
            {
                items.Add(new FileSystemItem
                {
                    Name = "..",
                    FullPath = Directory.GetParent(_currentPath)!.FullName,
                    IsDirectory = true,
                    IsParentDirectory = true
                });
            }

            var directories = Directory.GetDirectories(_currentPath)
                .Select(d => new FileSystemItem
                {
                    Name = Path.GetFileName(d),
                    FullPath = d,
                    IsDirectory = true,
                    IsParentDirectory = false
                })
                .OrderBy(d => d.Name);

            items.AddRange(directories);

            var files = Directory.GetFiles(_currentPath, _fileFilter)
                .Select(f => new FileSystemItem
                {
                    Name = Path.GetFileName(f),
                    FullPath = f,
                    IsDirectory = false,
                    IsParentDirectory = false
                })
                .OrderBy(f => f.Name);

            items.AddRange(files);
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
        }

        return items;
    }

    /// <summary>
    /// A missing path returns false and leaves the current directory unchanged. A relative path
    /// that exists is made absolute against the working directory.
    /// </summary>
    public bool NavigateTo(string path)
    {
        if (!Directory.Exists(path))
            return false;

        _currentPath = Path.GetFullPath(path);
        return true;
    }

    public string GetDisplayPath()
    {
        char[] seps = [Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar];
        string[] parts = _currentPath.Split(seps, StringSplitOptions.RemoveEmptyEntries);

        // Only the last three segments are kept: "/home/u/music/songs/x" has five parts and shows
        // as ".../music/songs/x", while a path of three or fewer parts is shown in full.
        if (parts.Length <= 3)
            return _currentPath;

        return $"...{Path.DirectorySeparatorChar}{string.Join(Path.DirectorySeparatorChar, parts.TakeLast(3))}";
    }
}

public class FileSystemItem
{
    public required string Name { get; init; }
    public required string FullPath { get; init; }
    public required bool IsDirectory { get; init; }
    public required bool IsParentDirectory { get; init; }
}
