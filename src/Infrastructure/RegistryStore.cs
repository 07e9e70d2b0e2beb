/*
 * Reads and writes named registry values under a hive. Before writing, it converts numeric,
 * boolean and numeric-string values to the exact int or long type that a DWORD or QWORD entry
 * stores. Reads return null when the key or the value is missing.
 */
using Microsoft.Win32;

namespace planet_tweaks.Infrastructure;

public sealed class RegistryStore : IRegistryStore
{
    /// <summary>
    /// Returns null if the key path does not exist, because the null key makes the whole expression
    /// null.
    /// </summary>
    public object? ReadCurrentUser(string path, string name)
    {
        using var key = Registry.CurrentUser.OpenSubKey(path);
        return key?.GetValue(name);
    }

    public void WriteCurrentUser(string path, string name, object value, RegistryValueKind kind)
        => Write(RegistryHive.CurrentUser, path, name, value, kind);

    /// <summary>
    /// RegistryView.Default gives the view that matches this process's bitness, so a 32-bit process
    /// may see a redirected path.
    /// </summary>
    public object? Read(RegistryHive hive, string path, string name)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.OpenSubKey(path);
        return key?.GetValue(name);
    }

    public void Write(RegistryHive hive, string path, string name, object value, RegistryValueKind kind)
    {
        // CreateSubKey opens the path with write access and creates any missing parts of it, so a
        // write never fails just because the key is absent.
        using var key = RegistryKey.OpenBaseKey(hive, RegistryView.Default).CreateSubKey(path)
            ?? throw new InvalidOperationException($"Cannot open registry key {path}.");
        // DWORD values become int and QWORD values become long, with unchecked casts that keep the
        // raw bits. For example, uint 4294967295 becomes -1 (stored as all ones), a long above 32
        // bits keeps only its low 32 bits, true becomes 1, and "3000000000" fails the int parse
        // but passes the uint parse, giving -1294967296. Any other DWORD or QWORD input goes
        // through Convert, so a null value becomes 0. Values for all other kinds pass through
        // unchanged.
        object normalized = value?.GetType() switch
        {
            var type when kind == RegistryValueKind.DWord && type == typeof(int) => (int)value!,
            var type when kind == RegistryValueKind.DWord && type == typeof(uint) => unchecked((int)(uint)value!),
            var type when kind == RegistryValueKind.DWord && type == typeof(long) => unchecked((int)(long)value!),
            var type when kind == RegistryValueKind.DWord && type == typeof(ulong) => unchecked((int)(ulong)value!),
            var type when kind == RegistryValueKind.DWord && type == typeof(short) => (int)(short)value!,
            var type when kind == RegistryValueKind.DWord && type == typeof(ushort) => (int)(ushort)value!,
            var type when kind == RegistryValueKind.DWord && type == typeof(byte) => (int)(byte)value!,
            var type when kind == RegistryValueKind.DWord && type == typeof(sbyte) => (int)(sbyte)value!,
            var type when kind == RegistryValueKind.DWord && type == typeof(bool) => (bool)value! ? 1 : 0,
            var type when kind == RegistryValueKind.DWord && type == typeof(string) && int.TryParse((string)value!, out var parsed) => parsed,
            var type when kind == RegistryValueKind.DWord && type == typeof(string) && uint.TryParse((string)value!, out var parsedUInt) => unchecked((int)parsedUInt),
            _ when kind == RegistryValueKind.DWord => Convert.ToInt32(value),
            var type when kind == RegistryValueKind.QWord && type == typeof(long) => value as long? ?? 0L,
            var type when kind == RegistryValueKind.QWord && type == typeof(ulong) => unchecked((long)(ulong)value!),
            var type when kind == RegistryValueKind.QWord && type == typeof(int) => Convert.ToInt64(value),
            var type when kind == RegistryValueKind.QWord && type == typeof(uint) => Convert.ToInt64(value),
            _ when kind == RegistryValueKind.QWord => Convert.ToInt64(value),
            _ => value!
        };
        key.SetValue(name, normalized, kind);
    }
}
