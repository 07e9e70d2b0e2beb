/*
 * Supplies the Debloat page's data and actions: two catalogs of preinstalled Store packages (one
 * by app, one grouped for the Start-menu checklist), removal of those packages through
 * DebloatTabState, and per-browser policy switches under HKLM\SOFTWARE\Policies. Installed package
 * names come from running PowerShell's Get-AppxPackage and are kept in a shared static set for up
 * to three minutes. Each removal path clears that set before redrawing, so the page is built from
 * a fresh scan. Browser toggles read the current policy state, apply the opposite, then read again
 * to pick the notification. Registry, process and removal work runs inside Task.Run, and the
 * notifications and redraws follow each await.
 */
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
        /// The preinstalled Store packages the Debloat page lists. PackageName is a plain fragment of
        /// the AppX name, matched by substring. Store, Xbox/Game Bar, codecs and other parts Windows
        /// or games rely on are left out on purpose.
        /// </summary>
        private static readonly IReadOnlyList<DebloatAppModel> CuratedDebloatApps = new List<DebloatAppModel>
        {
            new DebloatAppModel { PackageName = "Microsoft.BingNews", DisplayName = "Microsoft News", Icon = "📰", Impact = "BACKGROUND SYNC", Description = "News feed that refreshes headlines and live tiles in the background.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.BingWeather", DisplayName = "MSN Weather", Icon = "🌦️", Impact = "BACKGROUND SYNC", Description = "Weather app that polls location and forecasts in the background.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.Getstarted", DisplayName = "Tips", Icon = "💡", Impact = "ADS", Description = "Windows tips and promotional suggestion notifications.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.GetHelp", DisplayName = "Get Help", Icon = "❓", Impact = "LOW", Description = "Support chat launcher that is rarely used.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.WindowsFeedbackHub", DisplayName = "Feedback Hub", Icon = "📣", Impact = "TELEMETRY", Description = "Feedback and diagnostics uploader with survey pop-ups.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.MicrosoftSolitaireCollection", DisplayName = "Solitaire Collection", Icon = "🃏", Impact = "ADS", Description = "Card games with full-screen ads and a background Xbox Live sign-in.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.MicrosoftOfficeHub", DisplayName = "Microsoft 365 (Office Hub)", Icon = "💼", Impact = "ADS", Description = "Office subscription promo hub, not the Office apps themselves.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.Office.OneNote", DisplayName = "OneNote for Windows 10", Icon = "📓", Impact = "BACKGROUND SYNC", Description = "Retired Store edition of OneNote that keeps syncing notebooks." },
            new DebloatAppModel { PackageName = "microsoft.windowscommunicationsapps", DisplayName = "Mail and Calendar", Icon = "✉️", Impact = "BACKGROUND SYNC", Description = "Legacy mail and calendar apps that poll accounts in the background." },
            new DebloatAppModel { PackageName = "Microsoft.OutlookForWindows", DisplayName = "Outlook (new)", Icon = "📧", Impact = "BACKGROUND SYNC", Description = "Web-based Outlook client preinstalled as a mail promo." },
            new DebloatAppModel { PackageName = "MicrosoftTeams", DisplayName = "Microsoft Teams (personal)", Icon = "💬", Impact = "STARTUP", Description = "Consumer chat client that starts with Windows and stays resident.", IsRecommended = true },
            new DebloatAppModel { PackageName = "MSTeams", DisplayName = "Microsoft Teams (new)", Icon = "💬", Impact = "STARTUP", Description = "New Teams client that registers itself as a startup app.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.SkypeApp", DisplayName = "Skype", Icon = "📞", Impact = "BACKGROUND", Description = "Calling client that keeps a background presence service.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.People", DisplayName = "People", Icon = "👥", Impact = "BACKGROUND SYNC", Description = "Contacts app that syncs accounts for Mail and chat.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.ZuneMusic", DisplayName = "Media Player (Groove Music)", Icon = "🎵", Impact = "MEDIUM", Description = "Music player that indexes media libraries in the background." },
            new DebloatAppModel { PackageName = "Microsoft.ZuneVideo", DisplayName = "Movies & TV", Icon = "🎬", Impact = "LOW", Description = "Video player and film store front." },
            new DebloatAppModel { PackageName = "Clipchamp.Clipchamp", DisplayName = "Clipchamp", Icon = "🎞️", Impact = "ADS", Description = "Web video editor preinstalled as a subscription promo.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.WindowsMaps", DisplayName = "Windows Maps", Icon = "🗺️", Impact = "BACKGROUND SYNC", Description = "Maps app that downloads offline map updates in the background." },
            new DebloatAppModel { PackageName = "Microsoft.549981C3F5F10", DisplayName = "Cortana", Icon = "🎙️", Impact = "TELEMETRY", Description = "Retired voice assistant that still ships with some Windows builds.", IsRecommended = true },
            new DebloatAppModel { PackageName = "Microsoft.Copilot", DisplayName = "Copilot", Icon = "🤖", Impact = "AI AGENT", Description = "AI assistant app pinned to the taskbar and started with Windows.", IsRecommended = true },
        };

        /// <summary>
        /// The Start-menu checklist groups. Patterns are plain name fragments (no wildcards), because
        /// the page matches them with IndexOf.
        /// </summary>
        private static readonly IReadOnlyList<StartMenuDebloatItem> StartMenuBloatCatalog = new List<StartMenuDebloatItem>
        {
            new StartMenuDebloatItem { DisplayName = "News & Weather", Icon = "📰", Impact = "BACKGROUND SYNC", Description = "Microsoft News and MSN Weather feeds.", PackagePatterns = new[] { "Microsoft.BingNews", "Microsoft.BingWeather" } },
            new StartMenuDebloatItem { DisplayName = "Tips, Help & Feedback", Icon = "💡", Impact = "ADS", Description = "Tips, Get Help and Feedback Hub.", PackagePatterns = new[] { "Microsoft.Getstarted", "Microsoft.GetHelp", "Microsoft.WindowsFeedbackHub" } },
            new StartMenuDebloatItem { DisplayName = "Card Games", Icon = "🃏", Impact = "ADS", Description = "Microsoft Solitaire Collection.", PackagePatterns = new[] { "Microsoft.MicrosoftSolitaireCollection" } },
            new StartMenuDebloatItem { DisplayName = "Office & Mail Promos", Icon = "💼", Impact = "ADS", Description = "Office Hub, OneNote for Windows 10, Mail and Calendar, new Outlook.", PackagePatterns = new[] { "Microsoft.MicrosoftOfficeHub", "Microsoft.Office.OneNote", "microsoft.windowscommunicationsapps", "Microsoft.OutlookForWindows" } },
            new StartMenuDebloatItem { DisplayName = "Chat & Calling", Icon = "💬", Impact = "STARTUP", Description = "Teams (personal and new), Skype and People.", PackagePatterns = new[] { "MicrosoftTeams", "MSTeams", "Microsoft.SkypeApp", "Microsoft.People" } },
            new StartMenuDebloatItem { DisplayName = "Media Players", Icon = "🎵", Impact = "MEDIUM", Description = "Media Player, Movies & TV and Clipchamp.", PackagePatterns = new[] { "Microsoft.ZuneMusic", "Microsoft.ZuneVideo", "Clipchamp.Clipchamp" } },
            new StartMenuDebloatItem { DisplayName = "Maps", Icon = "🗺️", Impact = "BACKGROUND SYNC", Description = "Windows Maps and its offline map downloads.", PackagePatterns = new[] { "Microsoft.WindowsMaps" } },
            new StartMenuDebloatItem { DisplayName = "Copilot & Cortana", Icon = "🤖", Impact = "AI AGENT", Description = "Copilot app and the retired Cortana assistant.", PackagePatterns = new[] { "Microsoft.Copilot", "Microsoft.549981C3F5F10" } },
            new StartMenuDebloatItem { DisplayName = "Promoted Games", Icon = "🍬", Impact = "ADS", Description = "Candy Crush and other King titles pushed into the Start menu.", PackagePatterns = new[] { "king.com." } },
            new StartMenuDebloatItem { DisplayName = "Promoted Social & Streaming", Icon = "📱", Impact = "ADS", Description = "TikTok, Instagram, Facebook, Disney+, Prime Video and Spotify Start-menu installs.", PackagePatterns = new[] { "BytedancePte.Ltd.TikTok", "Facebook.InstagramBeta", "Facebook.Facebook", "Disney.37853FC22B2CE", "AmazonVideo.PrimeVideo", "SpotifyAB.SpotifyMusic" } },
        };

        /// <summary>
        /// UTC time of the last scan that was stored in the cache. It stays at DateTime.MinValue
        /// until the first non-empty scan, so no cached set counts as fresh before then.
        /// </summary>
        private static DateTime _lastPackageScanTime;

        /// <summary>
        /// Clearing the set is enough to force a rescan: the freshness check in
        /// GetInstalledPackagesCachedAsync also needs the set to be non-null, whatever the
        /// timestamp says.
        /// </summary>
        private void MarkInstalledPackagesCacheDirty()
        {
            _cachedInstalledPackages = null;
        }

        /// <summary>
        /// Redraws the Debloat page behind a short fade, so the rescan reads as one step.
        /// </summary>
        private async Task NavigateDebloatTabFadeAsync()
        {
            ShowNotification("Scanning system for installed UWP applications...", true);
            // Fades the page to fully transparent over 150 ms before anything is rebuilt.
            ContentPanel.BeginAnimation(System.Windows.UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, TimeSpan.FromMilliseconds(150)));
            // The delay matches the fade length, so the redraw happens while the panel is
            // invisible rather than partway through the fade.
            await Task.Delay(150);
            await RenderDebloatTabAsync();
            // Fades back to full opacity over 200 ms once the rebuilt page is in place.
            ContentPanel.BeginAnimation(System.Windows.UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(1, TimeSpan.FromMilliseconds(200)));
        }

        /// <summary>
        /// With no patterns, removes every installed recommended curated app; with patterns (the
        /// ticked checklist groups), removes the installed packages matching each of them.
        /// </summary>
        private async Task StartBloatPurgeOrchestratorAsync(IEnumerable<string>? packagePatterns = null)
        {
            ShowNotification("Purging recommended Windows bloatware packages in background...", true);
            // Forces a new scan instead of a set up to three minutes old, so removals are based on
            // what is installed right now.
            var scan = await GetInstalledPackagesCachedAsync(forceRefresh: true);

            // Only null selects the recommended-app path. An empty pattern list takes the else
            // branch, finds no matches and removes nothing, but the notification and redraw still
            // run.
            if (packagePatterns == null)
            {
                // The purge runs on a worker thread with this window as owner and the fresh scan
                // as its view of installed packages.
                var state = new DebloatTabState { owner = this, installedPackages = scan };
                await Task.Run(() => state.PurgeRecommendedPackages());
            }
            else
            {
                // Patterns are deduplicated case-insensitively, so a fragment listed in two ticked
                // groups is removed once. Patterns that match no installed name are dropped, so no
                // removal command runs for them. For example, "king.com." is kept when the scan
                // holds "king.com.CandyCrushSaga".
                var installed = packagePatterns.Distinct(StringComparer.OrdinalIgnoreCase)
                    .Where(p => scan.Any(n => n.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0))
                    .ToList();
                await Task.Run(() =>
                {
                    // Each kept fragment is wrapped in asterisks, the same way single-app removal
                    // builds its pattern, and the patterns are removed one after another on the
                    // worker thread.
                    foreach (var pat in installed) DebloatTabState.RunAppxRemoval("*" + pat + "*", 8000);
                });
            }

            // Clears the cache so the redraw that follows cannot reuse the set scanned before the
            // removals.
            _cachedInstalledPackages = null;
            ShowNotification("✓ All recommended bloatware packages successfully purged!", true);
            await RenderDebloatTabAsync();
        }

        /// <summary>
        /// Removes one curated app (all three copies), waiting for the command to end, then redraws
        /// the page from a fresh scan so the app shows under "Cleaned & Removed".
        /// </summary>
        private async Task UninstallAppxPackageAsync(string packageName, string displayName)
        {
            // Removal runs on a worker thread so the window stays responsive while it runs. The
            // cache is cleared only after it returns.
            await Task.Run(() => DebloatTabState.RunAppxRemoval("*" + packageName + "*", -1));
            _cachedInstalledPackages = null;
            ShowNotification($"🗑️ {displayName} removed", true);
            await RenderDebloatTabAsync();
        }

        /// <summary>
        /// Switches one browser between stock and the debloated policy set. The state is read again
        /// afterwards, because the Apply methods swallow every failure (such as no admin rights).
        /// </summary>
        private async Task RunBrowserDebloatAsync(string browser)
        {
            (Func<bool> isDebloated, Func<bool, Task> apply, string appliedName, string stockName) target = browser switch
            {
                "Edge" => (IsEdgeDebloated, ApplyEdgeDebloatAsync, "Microsoft Edge & Copilot", "Microsoft Edge"),
                "Chrome" => (IsChromeDebloated, ApplyChromeDebloatAsync, "Google Chrome", "Google Chrome"),
                "Brave" => (IsBraveDebloated, ApplyBraveDebloatAsync, "Brave Browser", "Brave Browser"),
                _ => default
            };
            // An unknown browser name yields the default tuple with null delegates, so the method
            // returns with no notification and no redraw.
            if (target.isDebloated == null) return;

            // The toggle direction comes from the registry, not from the page. For example, if
            // Chrome reads as not debloated, active is false, apply(true) runs, and success means
            // the re-read now returns true.
            bool active = target.isDebloated();
            await target.apply(!active);
            // Because the Apply methods never throw, this second read is the only sign of whether
            // the write happened. If it returns the old state, the error branch is taken.
            if (target.isDebloated() == !active)
            {
                ShowNotification(!active ? $"✓ {target.appliedName} background daemons eradicated!" : $"Reverted {target.stockName} policies to stock defaults.", true);
            }
            else
            {
                ShowNotification($"Could not update {target.stockName} policies: the policy keys need administrator rights.", false);
            }
            // The page is redrawn whichever branch ran, so the browser card shows the state that
            // was just read back.
            await RenderDebloatTabAsync();
        }

        /// <summary>
        /// Reports true only when all seven Chrome values exist as DWORDs with exactly the values
        /// ApplyChromeDebloatAsync(true) writes. Any read error gives false.
        /// </summary>
        private static bool IsChromeDebloated()
        {
            // Any exception while opening or reading the key, such as a denied read, is reported
            // as not debloated.
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Google\Chrome"))
                {
                    // A missing policy key means no policies are set, which counts as stock.
                    if (key == null) return false;
                    // The "is int" tests also check the type. A value stored as a string or QWORD
                    // fails even if it reads as the same number. Only GenAiDefaultSettings (2) and
                    // HighEfficiencyModeState (1) are expected to be non-zero. If any one value
                    // differs, the result is false and the next toggle writes all seven again.
                    return key.GetValue("BackgroundModeEnabled") is int a && a == 0 &&
                           key.GetValue("BackgroundNetworkingEnabled") is int b && b == 0 &&
                           key.GetValue("MetricsReportingEnabled") is int c && c == 0 &&
                           key.GetValue("SearchSuggestEnabled") is int d && d == 0 &&
                           key.GetValue("GenAiDefaultSettings") is int g && g == 2 &&
                           key.GetValue("PromotionalTabsEnabled") is int p && p == 0 &&
                           key.GetValue("HighEfficiencyModeState") is int h && h == 1;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// One list drives the Edge check, the write and the delete, so all three agree. A name
        /// added here is written as 0, required to be 0, and deleted on revert.
        /// </summary>
        private static readonly string[] EdgeDebloatValues =
        {
            "HubsSidebarEnabled", "Microsoft365CopilotChatIconEnabled", "NewTabPageBingChatEnabled",
            "BackgroundModeEnabled", "StartupBoostEnabled", "EdgeShoppingAssistantEnabled", "DiagnosticData"
        };

        /// <summary>
        /// Reports true only when all seven Edge values exist as DWORDs equal to 0, as
        /// ApplyEdgeDebloatAsync(true) writes them. Any read error gives false.
        /// </summary>
        private static bool IsEdgeDebloated()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Edge"))
                {
                    if (key == null) return false;
                    // All() stops at the first value that is missing, not a DWORD, or not 0.
                    return EdgeDebloatValues.All(name => key.GetValue(name) is int v && v == 0);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes (sidebar, Copilot button, AI search bar, background mode, startup boost, shopping
        /// assistant, diagnostic data all 0) or removes the Edge policy values under HKLM on a worker
        /// thread. Every failure is swallowed, like the Chrome and Brave bodies.
        /// </summary>
        private static async Task ApplyEdgeDebloatAsync(bool enable)
        {
            // All registry and process work runs on a worker thread. The awaited task always
            // completes normally, because the body's catch absorbs every exception.
            await Task.Run(() =>
            {
                try
                {
                    if (enable)
                    {
                        // CreateSubKey opens the key for writing, or creates it along with any
                        // missing parent keys. It throws when access is denied, and the outer
                        // catch absorbs that.
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Microsoft\Edge", true))
                        {
                            if (key != null)
                            {
                                // If one SetValue throws, the remaining names are skipped and the
                                // process kill is skipped too, leaving some values written.
                                foreach (var name in EdgeDebloatValues) key.SetValue(name, 0, RegistryValueKind.DWord);
                            }

                            // Running Edge processes are ended so they restart and read the new values.
                            try
                            {
                                // Only the enable path ends Edge processes. Reverting deletes the
                                // values but leaves running instances alone.
                                foreach (var proc in Process.GetProcessesByName("msedge"))
                                {
                                    // Each kill has its own try, so a process that has already
                                    // exited or cannot be ended does not stop the rest. The outer
                                    // try covers the process enumeration itself.
                                    try { proc.Kill(); } catch { }
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // OpenSubKey, so disabling never creates an empty policy key.
                        using (RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Edge", true))
                        {
                            if (key != null)
                            {
                                // Passing false means a missing value is ignored, so a partly
                                // applied set can still be removed. The Edge key itself is left in
                                // place, even if it is now empty.
                                foreach (var name in EdgeDebloatValues) key.DeleteValue(name, false);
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
        /// Same shape as the Edge method, but the seven Chrome values are named one by one. Every
        /// name and number here must match what IsChromeDebloated expects, or a successful toggle
        /// will be reported as a failure.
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
                                // This is the only value set to 2. IsChromeDebloated checks for
                                // exactly 2.
                                key.SetValue("GenAiDefaultSettings", 2, RegistryValueKind.DWord);
                                key.SetValue("PromotionalTabsEnabled", 0, RegistryValueKind.DWord);
                                // Set to 1 while the others are 0, and IsChromeDebloated checks
                                // for exactly 1.
                                key.SetValue("HighEfficiencyModeState", 1, RegistryValueKind.DWord);
                            }

                            try
                            {
                                // Ends every process named "chrome" after the write, in the same
                                // pattern as Edge: a failure on one process is ignored and the
                                // loop goes on.
                                var chromeProcesses = Process.GetProcessesByName("chrome");
                                foreach (var proc in chromeProcesses)
                                {
                                    try { proc.Kill(); } catch { }
                                }
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // Opened writable without being created. If the key is absent there is
                        // nothing to revert, and no empty key is created.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Google\Chrome", true))
                        {
                            if (key != null)
                            {
                                // Each delete ignores a missing value, so reverting works from any
                                // partial state.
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
        /// Reports true only when all four Brave values exist as DWORDs: metrics and background
        /// mode 0, wallet and rewards disabled 1. A missing key or any read error gives false.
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
                    
                    // The pattern variables are only read after their own "is int" test succeeds,
                    // and the && chain stops at the first mismatch.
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

        /// <summary>
        /// Writes or removes the four Brave policy values that IsBraveDebloated checks, on a worker
        /// thread, swallowing every failure. Unlike the Edge and Chrome bodies, no running browser
        /// processes are ended after the write.
        /// </summary>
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
                        // Opened writable without being created, so reverting a machine that never
                        // had Brave policies changes nothing.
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
        /// Returns the shared set of installed AppX package names. The cached set is reused only
        /// when forceRefresh is false, a set is stored, and it is under three minutes old. For
        /// example, a two-minute-old scan is returned as is, while at three minutes a new
        /// PowerShell scan runs.
        /// </summary>
        private static async Task<HashSet<string>> GetInstalledPackagesCachedAsync(bool forceRefresh = false)
        {
            // TotalMinutes is fractional, so the cache is reused up to just under three minutes
            // and not beyond.
            if (!forceRefresh && _cachedInstalledPackages != null && 
                (DateTime.UtcNow - _lastPackageScanTime).TotalMinutes < 3)
            {
                return _cachedInstalledPackages;
            }

            var packages = await Task.Run(() =>
            {
                // Names are compared case-insensitively, so lookups ignore case and names
                // differing only in case collapse into one entry.
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    // Get-AppxPackage errors are silenced inside PowerShell, and .Name prints one
                    // package name per output line to the redirected stdout.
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
                        // All of stdout is read before waiting, so PowerShell cannot block on a
                        // full output pipe while this thread waits for it to exit.
                        string output = proc.StandardOutput.ReadToEnd();
                        // ReadToEnd returns only when stdout closes, so this wait, capped at 3
                        // seconds, normally returns at once.
                        proc.WaitForExit(3000);
                        // Splitting on both CR and LF with RemoveEmptyEntries turns CRLF endings
                        // into single lines with no blank entries.
                        var lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                        {
                            var trimmed = line.Trim();
                            // Trimming drops padding from the console output. Whitespace-only
                            // lines are skipped so the set holds only real names.
                            if (!string.IsNullOrWhiteSpace(trimmed)) names.Add(trimmed);
                        }
                    }
                }
                catch { }
                // If PowerShell fails to start or errors, the set is empty. An empty result is not
                // cached, so the next call scans again.
                return names;
            });

            // The timestamp moves only when a set is stored. A forced scan that comes back empty
            // leaves the older cached set and its time in place, so a later non-forced call within
            // three minutes can still return it.
            if (packages.Count > 0)
            {
                _cachedInstalledPackages = packages;
                _lastPackageScanTime = DateTime.UtcNow;
            }
            // The fresh result is returned to this caller even when it is empty and was not
            // stored.
            return packages;
        }


    }
}
