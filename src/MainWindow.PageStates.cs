/*
 * Backs three pages of the main window: a sensitivity converter, setup sharing, and app
 * debloating. The converter turns any one game's sensitivity into a shared degrees-per-count
 * value, then rewrites the other boxes and a metrics line from it. A syncing flag stops those
 * writes from re-entering through the TextChanged handlers. Setup sharing builds export text or
 * JSON from the manager and settings objects reached through the owner window, and imports pasted
 * or file text through SetupCodeService. The debloat state matches package patterns against a set
 * of installed names and runs PowerShell removals, clearing the cached package list before the tab
 * is rendered again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Services;

namespace planet_tweaks;
public partial class MainWindow : Window
{
    private sealed partial class SensitivitySyncState
    {
        /// <summary>
        /// Writing box text below fires the handlers added by WireGameBox, which would call back in
        /// here; the syncing flag stops that loop. Values at or below 0.00001 are rejected, which
        /// also keeps the division by dpi * degPerDot away from zero.
        /// </summary>
        internal void ApplySync(double degPerDot, TextBox caller)
        {
            if (syncing || degPerDot <= 0.00001) return;
            syncing = true;
            try
            {
                // DPI falls back to 800 when the box is blank, unparseable or not positive.
                double dpi = double.TryParse(dpiBox.Text.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double parsedDpi) && parsedDpi > 0 ? parsedDpi : 800;

                // Degrees per count for each game at a sensitivity of 1.
                // Fortnite: YAW = 0.005555 * Horizontal_Multiplier
                // Valorant: YAW = 0.07 * rotation_multiplier
                // Source (CS2/TF2): m_yaw = 0.022
                // COD: YAW = 0.0066 * Camera Speed Sensitivity
                // Apex: yaw = 0.022 * mouse_sensitivity
                double fortniteVal = degPerDot / 0.005555;
                double valorantVal = degPerDot / 0.07;
                // CS2 and Apex share the 0.022 factor, so they always show the same number. For
                // example, Valorant 0.35 gives 0.0245 degrees per count, which becomes CS2 ≈ 1.114
                // and Fortnite ≈ 4.41.
                double cs2Val = degPerDot / 0.022;
                double codVal = degPerDot / 0.0066;
                double apexVal = degPerDot / 0.022;

                // The box the user is typing in is skipped, so its text is not reformatted while
                // it is being edited.
                if (!object.ReferenceEquals(caller, fnBox)) fnBox.Text = fortniteVal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                if (!object.ReferenceEquals(caller, valBox)) valBox.Text = valorantVal.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                if (!object.ReferenceEquals(caller, cs2Box)) cs2Box.Text = cs2Val.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);
                if (!object.ReferenceEquals(caller, codBox)) codBox.Text = codVal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                if (!object.ReferenceEquals(caller, apexBox)) apexBox.Text = apexVal.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);

                // dpi is counts per inch, so this value is inches per full turn, despite its name.
                // For example, 800 dpi × 0.0245 = 19.6 degrees per inch, so 360 / 19.6 ≈ 18.4 in,
                // or about 46.7 cm.
                double countsPer360 = 360.0 / (dpi * degPerDot);
                double cm360 = countsPer360 * 2.54;
                // The Fortnite value is treated as a percentage here. For example, 4.41 at 800 dpi
                // gives an eDPI of 800 × 0.0441 ≈ 35.3.
                double fnEdpi = dpi * (fortniteVal / 100.0);
                double valEdpi = dpi * valorantVal;
                metricsText.Text = $"cm/360°: {cm360:0.0} cm  ·  in/360°: {countsPer360:0.0} in  ·  Fortnite eDPI: {fnEdpi:0.0}  ·  Valorant eDPI: {valEdpi:0}";
            }
            finally { syncing = false; }
        }

        /// <summary>
        /// yawFactor turns the game's own value into degrees per count. Trimming '%' lets Fortnite
        /// values be typed as percentages. Unparseable or non-positive text changes nothing.
        /// </summary>
        internal void WireGameBox(TextBox box, double yawFactor)
        {
            box.TextChanged += (s, e) =>
            {
                if (syncing) return;
                if (double.TryParse(box.Text.Trim().TrimEnd('%'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) && value > 0)
                {
                    ApplySync(value * yawFactor, box);
                }
            };
        }

        /// <summary>
        /// The Fortnite box is used as the source when DPI changes. Passing dpiBox as the caller
        /// matches none of the game boxes, so all five are rewritten, and the metrics line picks up
        /// the new DPI. If the Fortnite text is invalid, nothing updates.
        /// </summary>
        internal void DpiBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (double.TryParse(fnBox.Text.Trim().TrimEnd('%'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double fortniteValue) && fortniteValue > 0)
            {
                ApplySync(fortniteValue * 0.005555, dpiBox);
            }
        }
    }

    private sealed class SetupShareState
    {
        public TextBox outCodeBox;
        public MainWindow owner;
        public CheckBox cbCrosshair;
        public CheckBox cbRemaps;
        public CheckBox cbMacros;
        public CheckBox cbTheme;
        public TextBox inCodeBox;

        /// <summary>
        /// The code is rebuilt from the current settings on each call, so every checkbox toggle
        /// refreshes the text shown.
        /// </summary>
        internal void RefreshCode()
        {
            outCodeBox.Text = SetupCodeService.ExportCode(owner.macroManager, owner.appSettings, cbCrosshair.IsChecked == true, cbRemaps.IsChecked == true, cbMacros.IsChecked == true, cbTheme.IsChecked == true);
        }

        internal void CrosshairOption_Changed(object sender, RoutedEventArgs e) => RefreshCode();

        internal void RemapsOption_Changed(object sender, RoutedEventArgs e) => RefreshCode();

        internal void MacrosOption_Changed(object sender, RoutedEventArgs e) => RefreshCode();

        internal void ThemeOption_Changed(object sender, RoutedEventArgs e) => RefreshCode();

        internal void ExportSetupBtn_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilding before copying makes the clipboard match settings that may have changed
            // since the last toggle.
            RefreshCode();
            System.Windows.Clipboard.SetText(outCodeBox.Text);
            owner.ShowNotification("📋 Copied PLNT1 setup code to clipboard! Send it to any homie on Discord.", true);
        }

        internal void ExportSetupFileBtn_Click(object sender, RoutedEventArgs e)
        {
            // The default file name uses the gamer tag, or "Planet" when the tag is blank.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Planet Setup File",
                Filter = "Planet Setup (*.plntsetup)|*.plntsetup",
                FileName = $"{(string.IsNullOrWhiteSpace(owner.appSettings.CustomGamerTag) ? "Planet" : owner.appSettings.CustomGamerTag)}_Setup.plntsetup"
            };

            if (dlg.ShowDialog() == true)
            {
                // The file holds ExportJson output, while the clipboard gets ExportCode, built
                // from the same four flags.
                string code = SetupCodeService.ExportJson(owner.macroManager, owner.appSettings, cbCrosshair.IsChecked == true, cbRemaps.IsChecked == true, cbMacros.IsChecked == true, cbTheme.IsChecked == true);
                // A failed write, such as to a read-only or locked file, is reported instead.
                try
                {
                    File.WriteAllText(dlg.FileName, code);
                    owner.ShowNotification($"💾 Saved setup file to {Path.GetFileName(dlg.FileName)}!", true);
                }
                catch (Exception ex)
                {
                    owner.ShowNotification($"Could not save the setup file: {ex.Message}", false);
                }
            }
        }

        internal async void ImportSetupBtn_Click(object sender, RoutedEventArgs e)
        {
            (bool success, string msg) = await SetupCodeService.ImportAsync(inCodeBox.Text, owner.macroManager, owner.themeManager, owner.appSettings, owner.Resources);
            // The status bar is refreshed because an import can change the settings it shows. The
            // notification style follows the returned success flag.
            owner.UpdateBottomBarStatus();
            owner.ShowNotification(msg, success);
        }

        internal async void ImportSetupFileBtn_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Open Planet Setup File",
                Filter = "Planet Setup (*.plntsetup;*.json)|*.plntsetup;*.json|All Files (*.*)|*.*"
            };

            if (dlg.ShowDialog() == true && File.Exists(dlg.FileName))
            {
                string code = await File.ReadAllTextAsync(dlg.FileName);
                // The file text is copied into the paste box, so the imported content stays
                // visible.
                inCodeBox.Text = code;

                (bool success, string msg) = await SetupCodeService.ImportAsync(code, owner.macroManager, owner.themeManager, owner.appSettings, owner.Resources);
                owner.UpdateBottomBarStatus();
                owner.ShowNotification(msg, success);
            }
        }
    }

    private sealed partial class DebloatTabState
    {
        /// <summary>
        /// Names are matched by case-insensitive substring against a pattern with its outer
        /// asterisks removed.
        /// </summary>
        public HashSet<string> installedPackages;
        public MainWindow owner;
        public Button quickPurgeBtn;
        public Button edgeBtn;
        public bool edgeActive;
        public Button chromeBtn;
        public bool chromeActive;
        public Button braveBtn;
        public bool braveActive;
        /// <summary>
        /// Holds one entry per start-menu checklist row, with its checkbox and whether it was found
        /// installed.
        /// </summary>
        public List<(StartMenuDebloatItem app, CheckBox checkbox, bool isInstalled)> checklistItemControls;
        public Button purgeSelectedBtn;

        internal bool IsAppInstalled(DebloatAppModel app)
        {
            // Only leading and trailing asterisks are trimmed, so "*Xbox*" matches any name
            // containing "Xbox". An all-asterisk pattern trims to "", which matches every name.
            string cleanPat = app.PackagePattern.Trim('*');
            return installedPackages.Any(n => n.IndexOf(cleanPat, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal bool IsAppNotInstalled(DebloatAppModel app)
        {
            string cleanPat = app.PackagePattern.Trim('*');
            // This is the exact negation of IsAppInstalled.
            return !installedPackages.Any(n => n.IndexOf(cleanPat, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal async void RescanBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the cache makes the render that follows scan the system again.
            _cachedInstalledPackages = null;
            owner.ShowNotification("Scanning system for installed UWP applications...", true);
            await owner.RenderDebloatTabAsync();
        }

        internal async void QuickPurgeBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled in this method; the tab is rendered again once the purge
            // ends.
            quickPurgeBtn.IsEnabled = false;
            quickPurgeBtn.Content = "⏳ Purging Bloatware...";
            owner.ShowNotification("Purging recommended Windows bloatware packages in background...", true);

            // Running on a worker thread keeps the window responsive while each removal waits up
            // to 8 seconds.
            await Task.Run(() => PurgeRecommendedPackages());

            _cachedInstalledPackages = null;
            owner.ShowNotification("✓ All recommended bloatware packages successfully purged!", true);
            await owner.RenderDebloatTabAsync();
        }

        internal void PurgeRecommendedPackages()
        {
            // Only recommended apps whose pattern matches an installed name are removed, each
            // waiting at most 8000 ms.
            foreach (var app in CuratedDebloatApps.Where(a => a.IsRecommended))
            {
                string cleanPat = app.PackagePattern.Trim('*');
                if (installedPackages.Any(n => n.IndexOf(cleanPat, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    RunAppxRemoval(app.PackagePattern, 8000);
                }
            }
        }

        /// <summary>
        /// Removes the packages matching the wildcard pattern, waiting at most timeoutMs for the
        /// command (-1 waits for its end).
        /// </summary>
        internal static void RunAppxRemoval(string packagePattern, int timeoutMs)
        {
            try
            {
                // Doubling single quotes escapes them inside PowerShell's single-quoted literals.
                string escapedPat = packagePattern.Replace("'", "''");
                // The script removes the packages for the current user, then for all users, then
                // the provisioned copies that Windows installs for new accounts. Errors are
                // silenced and the script exits 0 either way, so no result reaches the caller.
                var psInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -NonInteractive -Command \"try {{ Get-AppxPackage '{escapedPat}' -ErrorAction SilentlyContinue | Remove-AppxPackage -ErrorAction SilentlyContinue; " +
                                $"Get-AppxPackage -AllUsers '{escapedPat}' -ErrorAction SilentlyContinue | Remove-AppxPackage -AllUsers -ErrorAction SilentlyContinue; " +
                                $"Get-AppxProvisionedPackage -Online -ErrorAction SilentlyContinue | Where-Object {{ $_.DisplayName -like '{escapedPat}' }} | Remove-AppxProvisionedPackage -Online -ErrorAction SilentlyContinue; exit 0 }} catch {{ exit 0 }}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(psInfo))
                {
                    // Process.Start can return null. After a timeout, the method returns while
                    // PowerShell may keep running.
                    process?.WaitForExit(timeoutMs);
                }
            }
            catch { }
        }

        internal async void EdgeBtn_Click(object sender, RoutedEventArgs e)
        {
            edgeBtn.IsEnabled = false;
            edgeBtn.Content = "⏳ Updating Policies...";
            // The request is the opposite of edgeActive, so each click toggles the policies.
            await ApplyEdgeDebloatAsync(!edgeActive);
            // The message reads edgeActive after the await; the removal text is shown when the
            // flag is still false.
            owner.ShowNotification(!edgeActive ? "✓ Microsoft Edge & Copilot background daemons eradicated!" : "Reverted Microsoft Edge policies to stock defaults.", true);
            await owner.RenderDebloatTabAsync();
        }

        internal bool IsPatternInstalled(string pat)
        {
            // Uses the same asterisk-trimmed substring match as IsAppInstalled, but takes a raw
            // pattern.
            string cleanPat = pat.Trim('*');
            return installedPackages.Any(n => n.IndexOf(cleanPat, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal void StartSelectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            // Every row is ticked, including rows whose app was not found installed.
            foreach (var item in checklistItemControls)
            {
                item.checkbox.IsChecked = true;
            }
        }

        internal void StartDeselectAllBtn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in checklistItemControls)
            {
                item.checkbox.IsChecked = false;
            }
        }
    }
}
