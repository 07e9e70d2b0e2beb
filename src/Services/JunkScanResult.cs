/*
 * Records for junk-scan output: per-category target paths, byte size, file count and selection
 * flag, selected by default, plus overall totals.
 */
namespace planet_tweaks.Services;

public sealed record JunkCategory(
    string Id, 
    string Name, 
    string Description, 
    string[] TargetPaths, 
    long SizeBytes, 
    int FileCount,
    bool IsSelected = true);

public sealed record JunkScanResult(
    long TotalSizeBytes, 
    int TotalFiles, 
    IReadOnlyList<JunkCategory> Categories);
