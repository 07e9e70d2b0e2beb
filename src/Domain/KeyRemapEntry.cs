/*
 * Describes one key remapping: the source and target key names, whether it is active, a label, and
 * which RemapMode it uses (Hook by default).
 */
using System;

namespace planet_tweaks.Domain;

public enum RemapMode
{
    Hook,
    Kernel
}

public sealed class KeyRemapEntry
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string OriginalKey { get; set; } = "CapsLock";
    public string RemappedKey { get; set; } = "F";
    public bool IsEnabled { get; set; } = true;
    public string Description { get; set; } = "Esports Key Remap";
    public RemapMode Mode { get; set; } = RemapMode.Hook;
}
