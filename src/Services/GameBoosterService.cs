namespace planet_tweaks.Services;

/// <summary>
/// Lists the user-session processes and ends the selected background ones before a match.
/// </summary>
public sealed class GameBoosterService
{
    public bool IsEnabled { get; set; }

    public void Deactivate() => throw new NotImplementedException();

    public List<TaskProcessInfo> GetLiveTaskProcessInventory(List<string> excluded) => throw new NotImplementedException();

    public Task<GameBoostResult> BoostAsync(List<string> kill, List<string> excluded) => throw new NotImplementedException();

    public (bool Success, int Count, long BytesFreed) EndTaskByName(string processName) => throw new NotImplementedException();
}
