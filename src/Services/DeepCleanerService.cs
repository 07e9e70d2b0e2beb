using System.IO;

namespace planet_tweaks.Services;

/// <summary>
/// Measures and empties the temp and shader-cache folders shown on the Deep Cleaner card.
/// </summary>
public sealed class DeepCleanerService
{
    private static readonly EnumerationOptions AllFiles = new() { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };

    /// <summary>
    /// The folders NotificationService counts as uncleaned junk: both temp folders and the
    /// DirectX, NVIDIA and AMD shader caches.
    /// </summary>
    private static IReadOnlyList<JunkCategory> DefaultTargets()
    {
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return new List<JunkCategory>
        {
            new("user-temp", "User Temp Files", "Leftovers of installers and apps in your temp folder.", new[] { Path.GetTempPath() }, 0, 0),
            new("windows-temp", "Windows Temp Files", "System-wide temporary files.", new[] { @"C:\Windows\Temp" }, 0, 0),
            new("shader-cache", "GPU Shader Caches", "DirectX, NVIDIA and AMD shader caches; games rebuild them on next launch.",
                new[] { Path.Combine(localAppData, "D3DSCache"), Path.Combine(localAppData, "NVIDIA", "DXCache"), Path.Combine(localAppData, "AMD", "DxCache") }, 0, 0)
        };
    }

    public Task<JunkScanResult> ScanAsync(IReadOnlyList<JunkCategory>? targets = null) => Task.Run(() =>
    {
        var measured = (targets ?? DefaultTargets()).Select(category =>
        {
            long size = 0;
            int count = 0;
            foreach (var file in category.TargetPaths.Where(Directory.Exists).SelectMany(p => new DirectoryInfo(p).EnumerateFiles("*", AllFiles)))
            {
                try
                {
                    size += file.Length;
                    count++;
                }
                catch (IOException) { }
            }
            return category with { SizeBytes = size, FileCount = count };
        }).ToList();
        return new JunkScanResult(measured.Sum(c => c.SizeBytes), measured.Sum(c => c.FileCount), measured);
    });

    /// <summary>
    /// Deletes the files under each category's folders, then the emptied subfolders. Files that are
    /// locked or denied are skipped and not counted.
    /// </summary>
    public Task<(long FreedBytes, int FilesDeleted)> CleanAsync(IEnumerable<JunkCategory> categories) => Task.Run(() =>
    {
        long freed = 0;
        int deleted = 0;
        foreach (var root in categories.SelectMany(c => c.TargetPaths).Where(Directory.Exists))
        {
            foreach (var file in new DirectoryInfo(root).EnumerateFiles("*", AllFiles).ToList())
            {
                try
                {
                    long length = file.Length;
                    file.Delete();
                    freed += length;
                    deleted++;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
            // Deepest folders first, so a parent is empty by the time it is tried; the root stays.
            foreach (var dir in new DirectoryInfo(root).EnumerateDirectories("*", AllFiles).OrderByDescending(d => d.FullName.Length).ToList())
            {
                try { dir.Delete(false); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
        }
        return (freed, deleted);
    });
}
