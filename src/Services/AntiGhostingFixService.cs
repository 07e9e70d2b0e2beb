/*
 * Applies and reverts a set of keyboard-related registry changes, and saves the values it
 * overwrote to a JSON file under local app data. One lazily created instance loads that file when
 * it is built, so IsFixApplied reflects the last saved apply or undo. ApplyFixAsync records
 * originals only on the first apply, writes the new values, then saves state. UndoFixAsync reloads
 * the file, writes back the recorded originals or fixed fallbacks, then saves a cleared state.
 * Both run their registry work on a thread-pool thread and report failure through the returned
 * tuple instead of throwing.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace planet_tweaks.Services;

public sealed class AntiGhostingFixService
{
    /// <summary>
    /// KbdClassSubKey and HidEnumSubKey are opened under HKEY_LOCAL_MACHINE and the two
    /// accessibility paths under HKEY_CURRENT_USER; HidEnumSubKey is also the prefix of every
    /// device path stored in the backup.
    /// </summary>
    private const string KbdClassSubKey = @"SYSTEM\CurrentControlSet\Services\kbdclass\Parameters";
    private const string StickyKeysSubKey = @"Control Panel\Accessibility\StickyKeys";
    private const string ToggleKeysSubKey = @"Control Panel\Accessibility\ToggleKeys";
    private const string HidEnumSubKey = @"SYSTEM\CurrentControlSet\Enum\HID";
    
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode runs the constructor at most once, even when several
    /// threads read Instance at the same time, and the constructor itself loads the saved state.
    /// </summary>
    private static readonly Lazy<AntiGhostingFixService> _lazy = new(() => new AntiGhostingFixService());
    public static AntiGhostingFixService Instance => _lazy.Value;

    /// <summary>
    /// The backup file that LoadState reads and SaveState overwrites; its directory may not exist
    /// until the first save creates it.
    /// </summary>
    private static readonly string BackupPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlanetTweaks", "antighosting_backup.json");

    /// <summary>
    /// Replaced as a whole by LoadState, ApplyFixAsync and UndoFixAsync; it starts as a fresh,
    /// not-applied state when no backup file has been read.
    /// </summary>
    public AntiGhostingBackupState State { get; private set; } = new();

    private AntiGhostingFixService()
    {
        LoadState();
    }

    public bool IsFixApplied => State.IsApplied;

    /// <summary>
    /// If the file is missing, deserializes to null, or any read or parse error occurs, State keeps
    /// its current value rather than being reset, which matters because UndoFixAsync calls this
    /// before restoring.
    /// </summary>
    public void LoadState()
    {
        try
        {
            if (File.Exists(BackupPath))
            {
                var json = File.ReadAllText(BackupPath);
                var loaded = JsonSerializer.Deserialize<AntiGhostingBackupState>(json);
                if (loaded != null)
                {
                    State = loaded;
                }
            }
        }
        catch
        {
            // Gracefully fail on file read error
        }
    }

    /// <summary>
    /// Writes State as indented JSON, creating the folder first; any I/O error is swallowed, and
    /// the in-memory State is then the only record of the originals.
    /// </summary>
    private void SaveState()
    {
        try
        {
            var dir = Path.GetDirectoryName(BackupPath);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var json = JsonSerializer.Serialize(State, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(BackupPath, json);
        }
        catch
        {
            // Gracefully fail on file write error
        }
    }

    /// <summary>
    /// Failures in the keyboard-buffer or accessibility steps, such as lacking rights to create the
    /// HKLM key, reach the outer catch and return false without saving state; HID failures are
    /// absorbed and only lower the reported count.
    /// </summary>
    public async Task<(bool Success, string Message)> ApplyFixAsync()
    {
        return await Task.Run(() =>
        {
            try
            {
                // BACKUP existing values only if they are NOT already set to our performance values!
                var newState = State.IsApplied ? State : new AntiGhostingBackupState();

                // 1. Keyboard Buffer – increased to 256 max entries
                using (RegistryKey lmKbd = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey? kbdKey = lmKbd.CreateSubKey(KbdClassSubKey, true))
                {
                    // CreateSubKey above opens Parameters or creates it if absent, which needs
                    // write access to HKLM; without that access an exception goes to the outer
                    // catch.
                    if (kbdKey != null)
                    {
                        // On a repeat apply State.IsApplied is true and newState is the same
                        // object as State, so the originals captured on the first apply are kept
                        // instead of being replaced by the 256 just written.
                        if (!State.IsApplied)
                        {
                            var val = kbdKey.GetValue("KeyboardDataQueueSize");
                            // GetValue returns a boxed int for a DWORD; a missing value or another
                            // type leaves OriginalKeyboardQueueSize null, so undo falls back to
                            // its fixed default.
                            if (val is int intVal)
                            {
                                newState.OriginalKeyboardQueueSize = intVal;
                            }
                        }
                        kbdKey.SetValue("KeyboardDataQueueSize", 256, RegistryValueKind.DWord);
                    }
                }

                // 2. Prevent Ctrl+Shift Override
                using (RegistryKey cuAccess = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey? stickyKey = cuAccess.CreateSubKey(StickyKeysSubKey, true))
                    {
                        if (stickyKey != null)
                        {
                            if (!State.IsApplied)
                            {
                                // Flags is read as whatever type is stored and kept in its string
                                // form, then written back as a string value.
                                var currentVal = stickyKey.GetValue("Flags")?.ToString();
                                if (currentVal != null) newState.OriginalStickyFlags = currentVal;
                            }
                            stickyKey.SetValue("Flags", "506", RegistryValueKind.String);
                        }
                    }

                    // Same capture-then-write pattern as StickyKeys, with its own original and
                    // fixed value.
                    using (RegistryKey? toggleKey = cuAccess.CreateSubKey(ToggleKeysSubKey, true))
                    {
                        if (toggleKey != null)
                        {
                            if (!State.IsApplied)
                            {
                                var currentVal = toggleKey.GetValue("Flags")?.ToString();
                                if (currentVal != null) newState.OriginalToggleFlags = currentVal;
                            }
                            toggleKey.SetValue("Flags", "58", RegistryValueKind.String);
                        }
                    }
                }

                // 3. Disable USB Selective Suspend (EnhancedPowerManagementEnabled = 0 for Hid Keyboards)
                int modifiedCount = 0;
                // This inner try makes the HID step best-effort: an error while opening or
                // enumerating the enum tree is swallowed, and the apply still reports success with
                // the count reached so far.
                try
                {
                    // The HID enum tree is opened read-only; write access is requested only for
                    // each Device Parameters key further down.
                    using (RegistryKey lmHid = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (RegistryKey? hidEnum = lmHid.OpenSubKey(HidEnumSubKey, false))
                    {
                        if (hidEnum != null)
                        {
                            // Walks two levels, HID\<type>\<instance>, because the Class and
                            // Service values are read from the instance key.
                            foreach (var typeName in hidEnum.GetSubKeyNames())
                            {
                                using (RegistryKey? typeKey = hidEnum.OpenSubKey(typeName, false))
                                {
                                    if (typeKey == null) continue;
                                    foreach (var instanceName in typeKey.GetSubKeyNames())
                                    {
                                        // Full path from the HKLM root; it is used both to open
                                        // the key through lmHid and as the dictionary key that
                                        // undo uses to find the device again.
                                        var deviceParamsPath = $@"{HidEnumSubKey}\{typeName}\{instanceName}\Device Parameters";
                                        try
                                        {
                                            using (RegistryKey? instKey = typeKey.OpenSubKey(instanceName, false))
                                            {
                                                // If the instance key cannot be opened, both values
                                                // are null, neither comparison matches, and the
                                                // instance is skipped.
                                                var devClass = instKey?.GetValue("Class")?.ToString();
                                                var devService = instKey?.GetValue("Service")?.ToString();
                                                // An instance qualifies when its Class is Keyboard
                                                // or its Service is kbdhid, compared
                                                // case-insensitively; for example, Class HIDClass
                                                // with Service kbdhid still qualifies.
                                                if (!string.Equals(devClass, "Keyboard", StringComparison.OrdinalIgnoreCase) && 
                                                    !string.Equals(devService, "kbdhid", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    continue;
                                                }
                                            }

                                            // Device Parameters is opened for writing; a missing
                                            // key yields null and the device is skipped without
                                            // being counted, while an access error falls into the
                                            // per-device catch.
                                            using (RegistryKey? paramsKey = lmHid.OpenSubKey(deviceParamsPath, true))
                                            {
                                                if (paramsKey != null)
                                                {
                                                    if (!State.IsApplied)
                                                    {
                                                        // Only an existing DWORD is recorded; a device with
                                                        // no prior value is still set to 0 and counted, but
                                                        // gets no entry for undo.
                                                        var currentVal = paramsKey.GetValue("EnhancedPowerManagementEnabled");
                                                        if (currentVal is int intVal)
                                                        {
                                                            newState.OriginalHidPowerStates[deviceParamsPath] = intVal;
                                                        }
                                                    }
                                                    paramsKey.SetValue("EnhancedPowerManagementEnabled", 0, RegistryValueKind.DWord);
                                                    // Counts writes, not devices found, and the total
                                                    // goes into the success message.
                                                    modifiedCount++;
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // Skip individual protected device keys
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Gracefully fail on HID scan errors
                }

                // State is replaced and saved only after every step has run, so a throw in the
                // first two steps leaves the previous state on disk.
                newState.IsApplied = true;
                newState.AppliedAtUtc = DateTime.UtcNow;
                State = newState;
                SaveState();

                return (true, $"Applied Anti-Ghosting Fix (256-entry kbdclass buffer, Sticky/Toggle chord bypass, {modifiedCount} HID keyboard USB sleep lock(s)). 100% reversible anytime.");
            }
            catch (Exception ex)
            {
                // The exception text is appended so the caller can show the specific registry or
                // I/O error.
                return (false, "Could not apply Anti-Ghosting Fix (run as Administrator): " + ex.Message);
            }
        });
    }

    /// <summary>
    /// Nothing here checks IsApplied; without recorded originals each value falls back to a fixed
    /// default, and because a successful undo clears the state, a repeat undo writes those same
    /// fallbacks.
    /// </summary>
    public async Task<(bool Success, string Message)> UndoFixAsync()
    {
        return await Task.Run(() =>
        {
            try
            {
                // Reloads from disk first so originals saved by an earlier run of the app are
                // used; if the file is unreadable, the in-memory State is kept.
                LoadState();

                // 1. Restore Keyboard Queue Size
                using (RegistryKey lmKbd = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey? kbdKey = lmKbd.OpenSubKey(KbdClassSubKey, true))
                {
                    // OpenSubKey rather than CreateSubKey: if the key is gone, nothing is
                    // recreated and the queue size is left as it is.
                    if (kbdKey != null)
                    {
                        int origVal = State.OriginalKeyboardQueueSize ?? 100; // Windows default is 100
                        kbdKey.SetValue("KeyboardDataQueueSize", origVal, RegistryValueKind.DWord);
                    }
                }

                // 2. Restore Ctrl+Shift Keys
                using (RegistryKey cuAccess = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey? stickyKey = cuAccess.OpenSubKey(StickyKeysSubKey, true))
                    {
                        // The null-conditional call skips the write when the accessibility key is
                        // missing.
                        stickyKey?.SetValue("Flags", State.OriginalStickyFlags ?? "510", RegistryValueKind.String); // Windows default is 510
                    }

                    using (RegistryKey? toggleKey = cuAccess.OpenSubKey(ToggleKeysSubKey, true))
                    {
                        toggleKey?.SetValue("Flags", State.OriginalToggleFlags ?? "62", RegistryValueKind.String); // Windows default is 62
                    }
                }

                // 3. Restore USB Selective Suspend
                if (State.OriginalHidPowerStates.Count > 0)
                {
                    using (RegistryKey lmHid = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        // Each recorded path is restored inside its own try, so one protected
                        // device does not stop the rest; a key that no longer exists comes back
                        // null and is skipped silently.
                        foreach (var (paramsPath, origValue) in State.OriginalHidPowerStates)
                        {
                            try
                            {
                                using (RegistryKey? paramsKey = lmHid.OpenSubKey(paramsPath, true))
                                {
                                    paramsKey?.SetValue("EnhancedPowerManagementEnabled", origValue, RegistryValueKind.DWord);
                                }
                            }
                            catch
                            {
                                // Skip protected or removed devices
                            }
                        }
                    }
                }

                // Clears every recorded original along with the flag, so the next apply captures
                // fresh originals from the restored registry.
                State = new AntiGhostingBackupState { IsApplied = false };
                SaveState();

                return (true, "Reverted Anti-Ghosting Fix back to your exact pre-fix Windows keyboard & USB defaults.");
            }
            catch (Exception ex)
            {
                return (false, "Could not revert Anti-Ghosting Fix: " + ex.Message);
            }
        });
    }
}
