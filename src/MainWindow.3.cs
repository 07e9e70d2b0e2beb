using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading.Tasks;

namespace planet_tweaks
{
    public partial class MainWindow
    {
        /// <summary>
        /// Writes or removes the Chrome policy values under HKLM on a worker thread. Every failure,
        /// including lack of write access to HKLM, is swallowed, so the caller cannot tell whether
        /// anything changed.
        /// </summary>
        private static async Task ApplyChromeDebloatAsync(bool enable)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (enable)
                    {
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Google\Chrome", true))
                        {
                            if (key != null)
                            {
                                key.SetValue("BackgroundModeEnabled", 0, RegistryValueKind.DWord);
                                key.SetValue("BackgroundNetworkingEnabled", 0, RegistryValueKind.DWord);
                                key.SetValue("MetricsReportingEnabled", 0, RegistryValueKind.DWord);
                                key.SetValue("SearchSuggestEnabled", 0, RegistryValueKind.DWord);
                                // Unlike the other values, this one is set to 2 rather than 0.
                                key.SetValue("GenAiDefaultSettings", 2, RegistryValueKind.DWord);
                                key.SetValue("PromotionalTabsEnabled", 0, RegistryValueKind.DWord);
                                // Set to 1 while the others here are 0; removal deletes it like
                                // the rest.
                                key.SetValue("HighEfficiencyModeState", 1, RegistryValueKind.DWord);
                            }

                            // Running Chrome processes are ended only on the enable path, so they
                            // restart and read the new values. Disabling leaves the browser
                            // running.
                            try
                            {
                                var chromeProcesses = Process.GetProcessesByName("chrome");
                                foreach (var proc in chromeProcesses)
                                {
                                    // A process may already have exited or be protected; each
                                    // failure is ignored so the rest are still ended.
                                    try { proc.Kill(); } catch { }
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // OpenSubKey instead of CreateSubKey, so disabling never creates an empty
                        // policy key. A missing key means there is nothing to remove.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Google\Chrome", true))
                        {
                            if (key != null)
                            {
                                // Passing false makes a missing value a no-op, so disabling twice
                                // or after a partial enable does not throw.
                                key.DeleteValue("BackgroundModeEnabled", false);
                                key.DeleteValue("BackgroundNetworkingEnabled", false);
                                key.DeleteValue("MetricsReportingEnabled", false);
                                key.DeleteValue("SearchSuggestEnabled", false);
                                key.DeleteValue("GenAiDefaultSettings", false);
                                key.DeleteValue("PromotionalTabsEnabled", false);
                                key.DeleteValue("HighEfficiencyModeState", false);
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            });
        }

        /// <summary>
        /// Reports true only when all four Brave values exist as DWORDs with exactly the values the
        /// enable path writes. A missing key, a missing value, a different type or any read error
        /// gives false.
        /// </summary>
        private static bool IsBraveDebloated()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\BraveSoftware\Brave"))
                {
                    if (key == null) return false;
                    var tel = key.GetValue("MetricsReportingEnabled");
                    var wallet = key.GetValue("BraveWalletDisabled");
                    var rewards = key.GetValue("BraveRewardsDisabled");
                    var bg = key.GetValue("BackgroundModeEnabled");
                    
                    // The pattern checks also require the value type to be int, so a string "0"
                    // does not count as applied.
                    return tel is int t && t == 0 &&
                           wallet is int w && w == 1 &&
                           rewards is int r && r == 1 &&
                           bg is int b && b == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        private static async Task ApplyBraveDebloatAsync(bool enable)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (enable)
                    {
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\BraveSoftware\Brave", true))
                        {
                            if (key != null)
                            {
                                key.SetValue("MetricsReportingEnabled", 0, RegistryValueKind.DWord);
                                key.SetValue("BraveWalletDisabled", 1, RegistryValueKind.DWord);
                                key.SetValue("BraveRewardsDisabled", 1, RegistryValueKind.DWord);
                                key.SetValue("BackgroundModeEnabled", 0, RegistryValueKind.DWord);
                            }
                        }
                    }
                    else
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\BraveSoftware\Brave", true))
                        {
                            if (key != null)
                            {
                                key.DeleteValue("MetricsReportingEnabled", false);
                                key.DeleteValue("BraveWalletDisabled", false);
                                key.DeleteValue("BraveRewardsDisabled", false);
                                key.DeleteValue("BackgroundModeEnabled", false);
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            });
        }

        /// <summary>
        /// Returns the store app package names from a cache that lasts 3 minutes, unless
        /// forceRefresh is set. A scan scanned at 10:00 is reused until 10:03.
        /// </summary>
        private static async Task<HashSet<string>> GetInstalledPackagesCachedAsync(bool forceRefresh = false)
        {
            if (!forceRefresh && _cachedInstalledPackages != null && 
                (DateTime.UtcNow - _lastPackageScanTime).TotalMinutes < 3)
            {
                return _cachedInstalledPackages;
            }

            var packages = await Task.Run(() =>
            {
                // Names are compared case-insensitively, so "Foo.App" and "foo.app" are treated as
                // the same entry.
                var removed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    var psi = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = "-NoProfile -NonInteractive -Command \"try { (Get-AppxPackage -ErrorAction SilentlyContinue).Name } catch { }\"",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true
                    };
                    using var proc = System.Diagnostics.Process.Start(psi);
                    if (proc != null)
                    {
                        // Standard output is read to the end before waiting. Waiting first could
                        // stall once the output pipe buffer fills.
                        string output = proc.StandardOutput.ReadToEnd();
                        // This runs after ReadToEnd has already returned, so the 3000 ms limit
                        // only covers process exit after the output has closed.
                        proc.WaitForExit(3000);
                        var lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                        {
                            var trimmed = line.Trim();
                            if (!string.IsNullOrWhiteSpace(trimmed)) removed.Add(trimmed);
                        }
                    }
                }
                catch { }
                // If PowerShell fails to start or errors, the set is empty. That empty result is
                // still cached for the full 3 minutes.
                return removed;
            });

            _cachedInstalledPackages = packages;
            _lastPackageScanTime = DateTime.UtcNow;
            return packages;
        }


    }
}
