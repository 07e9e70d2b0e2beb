namespace planet_tweaks.Services;

/// <summary>
/// What a RAM purge freed: the rise in available memory, in bytes, floored at 0.
/// </summary>
public sealed record MemoryPurgeResult(long BytesFreed);
