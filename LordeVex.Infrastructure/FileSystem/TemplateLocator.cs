namespace LordeVex.Infrastructure.FileSystem;

/// <summary>
/// Locates the report HTML template.
/// </summary>
public static class TemplateLocator
{
    /// <summary>
    /// Returns the full path to <paramref name="fileName"/> under the "templates" folder,
    /// searching in order:
    ///   1. Current working directory
    ///   2. AppContext.BaseDirectory (where the binary is located)
    ///   3. Walking up the tree from base directory (max 6 levels)
    /// </summary>
    public static string Resolve(string fileName)
    {
        // Try current working directory first (respects developer's actual location)
        var cwdPath = Path.Combine(Directory.GetCurrentDirectory(), "templates", fileName);
        // The working directory wins, so a local templates folder overrides the one shipped with
        // the binary.
        if (File.Exists(cwdPath))
            return cwdPath;

        // Try alongside the binary
        var baseCandidate = Path.Combine(AppContext.BaseDirectory, "templates", fileName);
        if (File.Exists(baseCandidate))
            return baseCandidate;

        // Walk up the tree from the base directory (max 6 levels), so running tests from
        // bin/Debug/netX/ can reach the repo root without hard-coding ../.. depths.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Starts at the parent of the base directory and stops early at the filesystem root.
        for (int i = 0; i < 6 && dir?.Parent != null; i++)
        {
            dir = dir.Parent;
            var candidate = Path.Combine(dir.FullName, "templates", fileName);
            if (File.Exists(candidate))
                return candidate;
        }

        throw new FileNotFoundException(
            $"Report template '{fileName}' not found. Searched current directory, AppContext.BaseDirectory, and parent folders.");
    }
}
