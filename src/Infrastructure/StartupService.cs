using System.Diagnostics;
using Microsoft.Win32;

namespace planet_tweaks.Infrastructure;

/// <summary>
/// Registers Planet Tweaks to run at Windows login (HKCU Run value or an elevated scheduled task).
/// </summary>
public static class StartupService
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string EntryName = "PlanetTweaks";

    /// <summary>True when either registration exists: the Run value or the scheduled task.</summary>
    public static bool IsEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath);
            if (key?.GetValue(EntryName) != null) return true;
        }
        catch
        {
        }
        return RunSchtasks($"/Query /TN {EntryName}").ExitCode == 0;
    }

    /// <summary>
    /// Removes both registrations, then, when enabled, adds one: an elevated logon task for admin
    /// launches (a Run value cannot start elevated without a prompt), otherwise the Run value.
    /// Throws with schtasks' reason when the task is not created (it needs elevation).
    /// </summary>
    public static void SetEnabled(bool enabled, bool runAsAdmin)
    {
        using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true))
        {
            key?.DeleteValue(EntryName, throwOnMissingValue: false);
        }
        RunSchtasks($"/Delete /TN {EntryName} /F");
        if (!enabled) return;

        string exe = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
        if (runAsAdmin)
        {
            var (exitCode, error) = RunSchtasks($"/Create /TN {EntryName} /TR \"\\\"{exe}\\\"\" /SC ONLOGON /RL HIGHEST /F");
            if (exitCode != 0)
                throw new InvalidOperationException($"The logon task was not created: {(string.IsNullOrWhiteSpace(error) ? $"schtasks exit code {exitCode}" : error.Trim())}");
        }
        else
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
            key.SetValue(EntryName, $"\"{exe}\"", RegistryValueKind.String);
        }
    }

    private static (int ExitCode, string Error) RunSchtasks(string arguments)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("schtasks.exe", arguments)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            if (process == null) return (-1, string.Empty);
            process.StandardOutput.ReadToEnd();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, error);
        }
        catch (Exception ex)
        {
            return (-1, ex.Message);
        }
    }
}
