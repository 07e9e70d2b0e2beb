/*
 * Abstracts Windows registry reads and writes by key path and value name, either under the current
 * user or under a given hive; writes state the value kind.
 */
namespace planet_tweaks.Infrastructure;

public interface IRegistryStore
{
    object? ReadCurrentUser(string path, string name);
    void WriteCurrentUser(string path, string name, object? value, Microsoft.Win32.RegistryValueKind kind);
    object? Read(Microsoft.Win32.RegistryHive hive, string path, string name);
    void Write(Microsoft.Win32.RegistryHive hive, string path, string name, object? value, Microsoft.Win32.RegistryValueKind kind);
}
