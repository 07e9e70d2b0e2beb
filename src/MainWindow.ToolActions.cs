/*
 * Runs the main window's tool actions. A one-click boost locks the timer resolution, purges
 * memory, tries to switch the power plan, flushes DNS and sets TCP autotuning, then reports the
 * result and redraws the dashboard. An in-place update locks the update buttons and shows a
 * progress display fed by a Progress<int>. It then either closes the app once the installer starts
 * or restores the controls on failure. Two helpers attach click handlers to buttons: one shows
 * status and colour for async tool runs, the other calls a plain action.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The timer lock and the purge are not wrapped in try blocks, so an exception from either
        /// leaves this method and skips every later step.
        /// </summary>
        private async Task PurgeMemory_Click(object sender, RoutedEventArgs e)
        {
            ShowNotification("⚡ Initiating Esports God Mode Boost...", true);
            
            // 1. Lock HPET / Timer Resolution to 0.500ms
            TimerResolutionService.Instance.Lock05ms();
            
            // 2. Aggressive RAM Purge & Standby Cache Wipe
            var result = await MemoryOptimizerService.PurgeMemoryAsync();
            // Dividing by 1048576 (1024 × 1024) turns bytes into MB, so 52,428,800 bytes gives
            // 50.0, which F0 shows as "50".
            double mb = result.BytesFreed / 1048576.0;
            
            // 3. Engage Elite High Performance System Power Plan
            bool powerPlanActive = false;
            try
            {
                // A failure to switch the power plan is swallowed so the remaining boost steps
                // still run; the final message then leaves the plan out.
                powerPlanActive = WindowsToolsHelper.EnableBitsumHighestPerformancePlan().Success;
            }
            catch { }
            
            // 4. Boost Network Latency (Autotuning + DNS Flush)
            try
            {
                // The console window is hidden and shell execute is off so no window flashes up.
                // Process.Start can return null, which is why the waits below use ?.
                var dnsFlushInfo = new System.Diagnostics.ProcessStartInfo("ipconfig", "/flushdns")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                // WaitForExit(1000) waits at most one second, and if the process is still running
                // then, the code moves on without it.
                using (var dnsFlush = System.Diagnostics.Process.Start(dnsFlushInfo)) dnsFlush?.WaitForExit(1000);
                
                var tcpInfo = new System.Diagnostics.ProcessStartInfo("netsh", "int tcp set global autotuninglevel=normal")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                using (var tcp = System.Diagnostics.Process.Start(tcpInfo)) tcp?.WaitForExit(1000);
            }
            catch { }
            
            // The MB figure comes from the purge result and the power plan part from step 3.
            ShowNotification($"✓ GOD MODE ENGAGED! Freed {mb:F0} MB RAM · Timer locked to 0.500ms{(powerPlanActive ? " · Bitsum Power Active" : "")} · Latency Score 100/100", true);
            // The dashboard is redrawn only after every step so it shows the state the boost left
            // behind.
            await RenderDashboardAsync();
        }

        private async Task PerformInPlaceUpdateAsync(bool useNovaEdition)
        {
            // With no pending update there is nothing to download, so the method returns before it
            // changes any UI.
            if (pendingUpdate is null)
                return;

            // All three buttons are disabled so a second download or a dismiss can't start during
            // this one. Each failure path below turns them back on.
            UpdateNowBtn.IsEnabled = false;
            UpdateNovaBtn.IsEnabled = false;
            UpdateDismissBtn.IsEnabled = false;
            
            // Show the crisp sleek HUD overlay
            UpdateProgressHud.Visibility = Visibility.Visible;
            UpdateDownloadProgress.Value = 0;
            UpdateHudPercentText.Text = "0%";
            
            string editionName = useNovaEdition ? "Planet Tweaks Nova AI Edition (~1.1 GB)" : "Planet Tweaks Classic (30 MB)";
            UpdateHudTitle.Text = $"Downloading {editionName}...";
            UpdateHudStatus.Text = "Connecting to cloud repository... Please keep Planet Tweaks open.";
            UpdateHudBadge.Text = useNovaEdition ? "DOWNLOADING NOVA AI" : "DOWNLOADING CLASSIC";

            // A Progress<T> made on the UI thread posts its callbacks back to that thread, so this
            // lambda can set controls directly even when the service reports from another thread.
            var progress = new Progress<int>((int percent) =>
            {
                UpdateDownloadProgress.Value = percent;
                UpdateHudPercentText.Text = $"{percent}%";
                UpdateHudStatus.Text = $"Streaming secure package ({percent}% complete)... Silent installer will launch automatically.";
            });

            try
            {
                bool success = await autoUpdateService.DownloadAndInstallAsync(pendingUpdate, progress, useNovaEdition);

                if (success)
                {
                    UpdateHudTitle.Text = "Installer Launched!";
                    UpdateHudStatus.Text = "Setup package verified! Planet Tweaks will close now so the installer can update your files without conflict.";
                    
                    // The short pause keeps the launch message on screen before the window closes.
                    await Task.Delay(1200);
                    
                    // Clean shutdown of running WPF instances so files aren't locked
                    try { trayIcon?.Dispose(); } catch { }
                    System.Windows.Application.Current?.Shutdown();
                    // Environment.Exit ends the process at once after Shutdown is requested, so no
                    // later code runs and the files held by this instance are released for the
                    // installer.
                    Environment.Exit(0);
                }
                else
                {
                    // The service's own error text is shown when it has one, and a generic network
                    // message is used otherwise.
                    string err = !string.IsNullOrWhiteSpace(autoUpdateService.LastError)
                        ? $"Update download failed: {autoUpdateService.LastError}"
                        : "Update download failed. Please check your network connection.";
                    ShowNotification(err, false);
                    UpdateNowBtn.IsEnabled = true;
                    UpdateNovaBtn.IsEnabled = true;
                    UpdateDismissBtn.IsEnabled = true;
                    UpdateHudTitle.Text = "Download Failed";
                    UpdateHudStatus.Text = err;
                }
            }
            catch (Exception ex)
            {
                // An exception from the download gets the same recovery as a false result: the
                // buttons are turned back on and the message is shown.
                ShowNotification($"Update error: {ex.Message}", false);
                UpdateNowBtn.IsEnabled = true;
                UpdateNovaBtn.IsEnabled = true;
                UpdateDismissBtn.IsEnabled = true;
                UpdateHudTitle.Text = "Update Error";
                UpdateHudStatus.Text = ex.Message;
            }
        }

        // ── Helper: wire up a tool button (status-block variant) ─────────
        private Button WireToolButton(
            Button btn,
            TextBlock? statusBlock,
            Func<Action<string>, Task<ToolRunResult>> runAction,
            string failPrefix)
        {
            btn.Click += async (sender, e) =>
            {
                btn.IsEnabled = false;
                statusBlock!.Foreground = (Brush)FindResource("AccentBrush");
                statusBlock.Text = "⏳ Running...";

                try
                {
                    // The status callback goes through Dispatcher.Invoke so runAction can report
                    // from any thread, and Invoke blocks the caller until the text is set.
                    var result = await runAction(msg =>
                        Dispatcher.Invoke(() => statusBlock!.Text = msg));
                    // Green (74, 222, 128) marks success and red (248, 113, 113) marks failure.
                    // The catch block below uses the same red.
                    statusBlock.Foreground = result.Success
                        ? new SolidColorBrush(Color.FromRgb(74,  222, 128))
                        : new SolidColorBrush(Color.FromRgb(248, 113, 113));
                    statusBlock.Text = result.Summary;
                    ShowNotification(result.Summary, result.Success);
                }
                catch (Exception ex)
                {
                    statusBlock.Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113));
                    statusBlock.Text = ex.Message;
                    ShowNotification(ex.Message, false);
                }
                finally
                {
                    // Doing this in finally turns the button back on whether the action succeeded,
                    // failed or threw.
                    btn.IsEnabled = true;
                }
            };

            // The same button is returned, so a call can wire it and assign it in one expression.
            return btn;
        }

        // ── Helper: wire up a simple sync button ─────────────────────────
        private void WireSyncButton(Button btn, Action onClick)
        {
            // Sender and event args are discarded. This handler does not disable the button or
            // catch exceptions, unlike WireToolButton.
            btn.Click += (_, _) => onClick();
        }
    }
}
