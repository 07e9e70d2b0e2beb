/*
 * Shows tray balloon notifications and two throttled health reminders, one for long uptime and one
 * for accumulated temp and shader-cache files. It also remembers which tab a clicked balloon
 * should open. SendDesktopNotification records a target tab, and the BalloonTipClicked handler
 * wired in the constructor passes that tab to the navigation callback once, then clears it.
 * CheckSystemHealthAlertsAsync runs its checks on a pool thread and sizes folders through
 * CalculateUncleanedJunkBytes and GetDirectorySizeSafe. It throttles each reminder with dates kept
 * in the shared AppSettings instance, which OnTempFilesCleaned also resets.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace planet_tweaks.Services
{
    public sealed class NotificationService
    {
        private readonly NotifyIcon? trayIcon;
        private readonly Action<string>? onNavigateToTab;
        /// <summary>
        /// Holds only the latest balloon's tab, and each send overwrites it, even with null, so a
        /// click opens the tab of the last balloon sent.
        /// </summary>
        private string? pendingNavigationTab;

        /// <summary>
        /// Read on every access, so changes made elsewhere to the shared settings are seen here.
        /// </summary>
        private AppSettings Settings => AppSettings.Instance;

        public NotificationService(NotifyIcon? notifyIcon, AppSettings? appSettings = null, Action<string>? navigateCallback = null)
        {
            trayIcon = notifyIcon;
            if (appSettings != null) { _ = AppSettings.Instance; }
            onNavigateToTab = navigateCallback;

            if (trayIcon != null)
            {
                // Does nothing when there is no callback or no pending tab; clearing the tab
                // afterwards means a second click on the same balloon does not navigate again.
                trayIcon.BalloonTipClicked += (_, _) =>
                {
                    if (!string.IsNullOrEmpty(pendingNavigationTab) && onNavigateToTab != null)
                    {
                        onNavigateToTab(pendingNavigationTab);
                        pendingNavigationTab = null;
                    }
                };
            }
        }

        public void SendDesktopNotification(string title, string message, string? targetTab = null, ToolTipIcon icon = ToolTipIcon.Info)
        {
            // Returns silently with no icon or with notifications off, leaving any earlier pending
            // tab as it was.
            if (trayIcon == null || !Settings.EnableWindowsNotifications) { return; }

            // Stored before the balloon is shown so the click handler can find it.
            pendingNavigationTab = targetTab;
            try
            {
                // The 6000 ms timeout is passed as is; any exception from showing is swallowed
                // below.
                trayIcon.ShowBalloonTip(6000, title, message, icon);
            }
            catch
            {
                // Safety catch for systems where balloon tips are blocked
            }
        }

        public async Task CheckSystemHealthAlertsAsync()
        {
            if (!Settings.EnableWindowsNotifications) { return; }

            // The folder scan can be slow, so the work runs on a pool thread, and the
            // notifications and Settings.Save calls happen there too.
            await Task.Run(() =>
            {
                try
                {
                    // 1. Uptime Check (Over 24 hours)
                    var uptime = TimeSpan.FromMilliseconds(Environment.TickCount64);
                    // TickCount64 is milliseconds since system start: 90,000,000 ms gives 25
                    // hours, which fires if no uptime notice was recorded or the last one is at
                    // least 24 hours old.
                    if (uptime.TotalHours >= 24.0)
                    {
                        bool canFireUptime = !Settings.LastUptimeNotificationDate.HasValue ||
                                             (DateTime.Now - Settings.LastUptimeNotificationDate.Value).TotalHours >= 24.0;

                        if (canFireUptime)
                        {
                            int hours = (int)Math.Floor(uptime.TotalHours);
                            SendDesktopNotification(
                                "🪐 Planet Tweaks · System Health",
                                $"⚡ High Uptime: Your PC has been active for {hours} hours. For zero input delay and peak esports responsiveness, we recommend a quick restart!",
                                "Windows Tools");

                            Settings.LastUptimeNotificationDate = DateTime.Now;
                            Settings.Save();
                        }
                    }

                    // 2. Temp / Shader Cache Junk Check
                    long junkBytes = CalculateUncleanedJunkBytes();
                    // Integer division truncates, so 1,073,741,823 bytes becomes 1023 MB.
                    long junkMb = junkBytes / (1024L * 1024L);
                    // 999 stands in for never notified, so both day thresholds pass on the first
                    // check.
                    double daysSinceLast = Settings.LastTempNotificationDate.HasValue
                                           ? (DateTime.Now - Settings.LastTempNotificationDate.Value).TotalDays
                                           : 999.0;

                    // Two tiers share one date: 1000 MB or more repeats every 2 days, 250 to 999
                    // MB weekly. For example, 600 MB three days after the last notice fires
                    // nothing.
                    if (junkMb >= 1000L && daysSinceLast >= 2.0)
                    {
                        SendDesktopNotification(
                            "🧹 Planet Tweaks · Storage Optimizer",
                            $"🚀 Detected {junkMb:N0} MB of uncleaned shader caches & temp files. Click to purge junk and eliminate disk micro-stutters!",
                            "Storage & Maintenance");

                        Settings.LastTempNotificationDate = DateTime.Now;
                        Settings.Save();
                    }
                    else if (junkMb >= 250L && daysSinceLast >= 7.0)
                    {
                        SendDesktopNotification(
                            "🧹 Planet Tweaks · Storage Optimizer",
                            $"⚠️ You haven't cleaned your temporary files in over a week ({junkMb:N0} MB junk). Click to optimize storage!",
                            "Storage & Maintenance");

                        Settings.LastTempNotificationDate = DateTime.Now;
                        Settings.Save();
                    }
                }
                catch
                {
                    // Silently fail to protect app performance
                }
            });
        }

        public void OnTempFilesCleaned()
        {
            // Resets the date the junk reminder is throttled by, so after a cleanup it waits at
            // least 2 or 7 days depending on the amount.
            Settings.LastTempNotificationDate = DateTime.Now;
            Settings.Save();
        }

        private static long CalculateUncleanedJunkBytes()
        {
            // Missing folders are skipped, and if a step throws, the outer catch keeps whatever
            // was summed before it.
            long total = 0L;
            try
            {
                string userTemp = Path.GetTempPath();
                total += GetDirectorySizeSafe(userTemp);

                string winTemp = @"C:\Windows\Temp";
                if (Directory.Exists(winTemp))
                {
                    total += GetDirectorySizeSafe(winTemp);
                }

                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string d3d = Path.Combine(localAppData, "D3DSCache");
                if (Directory.Exists(d3d))
                {
                    total += GetDirectorySizeSafe(d3d);
                }

                string nv = Path.Combine(localAppData, "NVIDIA", "DXCache");
                if (Directory.Exists(nv))
                {
                    total += GetDirectorySizeSafe(nv);
                }

                string amd = Path.Combine(localAppData, "AMD", "DxCache");
                if (Directory.Exists(amd))
                {
                    total += GetDirectorySizeSafe(amd);
                }
            }
            catch { }

            return total;
        }

        private static long GetDirectorySizeSafe(string dirPath)
        {
            long size = 0L;
            try
            {
                // AttributesToSkip set to zero counts hidden and system files, which the
                // enumeration options skip by default.
                var dirInfo = new DirectoryInfo(dirPath);
                // Files in subfolders count too; folders that cannot be read are passed over.
                foreach (var file in dirInfo.EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 }))
                {
                    // A file that disappears or cannot be read adds nothing instead of ending the
                    // scan.
                    try { size += file.Length; } catch { }
                }
            }
            catch { }
            // Gives 0 if the folder cannot be opened, or a partial sum if enumeration fails
            // partway.
            return size;
        }
    }
}
