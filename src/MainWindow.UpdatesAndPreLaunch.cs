/*
 * Runs the update check and install flow and the pre-launch routine editor for the main window.
 * CheckUpdatesBtn_Click stores a found release in pendingUpdate and fills the Settings card and
 * the floating banner. DownloadAndInstallUpdateAsync later reads pendingUpdate to download the
 * chosen edition and exits the process on success. The pre-launch handlers change a
 * PreLaunchConfig or call PreLaunchService, then clear ContentPanel and call
 * RenderRandomPreLaunchView, so the view is redrawn from the config instead of being patched in
 * place. The two row renderers build one bordered checkbox row each and add it to CloseAppsPanel
 * or OpenItemsPanel.
 */
using System;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Linq;
using System.Security.Principal;
using System.Net.NetworkInformation;
using planet_tweaks.Services;
using System.Threading.Tasks;
using System.Text.Json;
using planet_tweaks.Domain;
using Microsoft.Win32;
using System.Windows.Input;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The button is disabled for the whole check. It is re-enabled only on the up-to-date and
        /// failure paths; when an update is found it stays disabled, so the same release cannot be
        /// fetched twice. The catch keeps exceptions from escaping this async void handler.
        /// </summary>
        private async void CheckUpdatesBtn_Click(object sender, RoutedEventArgs e)
        {
            CheckUpdatesBtn.IsEnabled = false;
            CheckUpdatesBtn.Content = "Checking Cloud Server...";

            try
            {
                var result = await autoUpdateService.CheckForUpdatesAsync();
                if (result.HasUpdate && result.Info != null)
                {
                    // DownloadAndInstallUpdateAsync depends on this field and does nothing while
                    // it is null.
                    pendingUpdate = result.Info;
                    
                    // Update Settings page elements
                    NotesTitleText.Text = $"Planet Tweaks {result.Info.Title} (v{result.Info.Version})";
                    // Without a release date from the service, today's date is shown in
                    // year-month-day form.
                    NotesDateText.Text = result.Info.ReleaseDate ?? DateTime.Now.ToString("yyyy-MM-dd");
                    NotesBody.Text = string.IsNullOrWhiteSpace(result.Info.ReleaseNotes) 
                        ? "New release available with performance optimizations and stability improvements." 
                        : result.Info.ReleaseNotes;
                        
                    // The notes card opens already expanded, so the toggle label is set to its
                    // "Hide" state to match.
                    NotesCard.Visibility = Visibility.Visible;
                    ToggleNotesBtn.Content = "▲ Hide Patch Notes";
                    InstallUpdateBtn.Visibility = Visibility.Visible;
                    InstallUpdateBtn.Content = $"🚀 Update Classic (v{result.Info.Version})";
                    InstallNovaBtn.Visibility = Visibility.Visible;
                    InstallNovaBtn.Content = "🪐 Switch to Planet Nova AI (~1.1 GB)";
                    CheckUpdatesBtn.Content = $"⚡ Update Found (v{result.Info.Version})";
                    
                    // Populate the floating update banner
                    UpdateBannerTitle.Text = $"Planet Tweaks {result.Info.Title} (v{result.Info.Version}) is available!";
                    UpdateBannerNotes.Text = string.IsNullOrWhiteSpace(result.Info.ReleaseNotes) 
                        ? "Click Update Now to download and install automatically in the background." 
                        : result.Info.ReleaseNotes;
                    // The banner's changelog starts collapsed, and the toggle text is set to match
                    // that state.
                    UpdateBannerDetailsBorder.Visibility = Visibility.Collapsed;
                    UpdateDetailsToggleBtn.Content = "▼ View Changelog";
                    UpdateBanner.Visibility = Visibility.Visible;
                    
                    ShowNotification($"New version v{result.Info.Version} found! Choose your edition below.", true);
                }
                else
                {
                    CheckUpdatesBtn.Content = "✓ Up to Date";
                    // A message from the service wins; otherwise the text names the running
                    // version from AutoUpdateService.CurrentVersionString.
                    ShowNotification(result.Message ?? $"Planet Tweaks is currently up to date (v{AutoUpdateService.CurrentVersionString}).", true);
                    // Keeps "Up to Date" on the button for 2.5 seconds before restoring the normal
                    // label and enabling it again.
                    await Task.Delay(2500);
                    CheckUpdatesBtn.Content = "⚡ Check for Updates Now";
                    CheckUpdatesBtn.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                CheckUpdatesBtn.Content = "⚡ Retry Check";
                CheckUpdatesBtn.IsEnabled = true;
                ShowNotification($"Update check failed: {ex.Message}", false);
            }
        }

        /// <summary>
        /// useNova selects the edition and is passed straight to the service. All three update
        /// buttons are locked first, so a second download cannot start while one is running.
        /// </summary>
        private async Task DownloadAndInstallUpdateAsync(bool useNova)
        {
            if (pendingUpdate == null)
                return;

            InstallUpdateBtn.IsEnabled = false;
            InstallNovaBtn.IsEnabled = false;
            CheckUpdatesBtn.IsEnabled = false;

            // Show progress overlay on Settings page
            UProgressCard.Visibility = Visibility.Visible;
            UProgressBar.Value = 0;
            UProgressPercent.Text = "0%";
            UProgressText.Text = useNova 
                ? "Downloading Planet Nova AI Edition (~1.1 GB)..." 
                : "Downloading Planet Tweaks Classic (30 MB)...";

            // The Progress<int> is created on the UI thread, so its callback is posted back to
            // that thread and may set control properties directly. Each report is a whole percent;
            // for example, 42 shows "42%" and moves the bar to 42.
            var progress = new Progress<int>(percent =>
            {
                UProgressBar.Value = percent;
                UProgressPercent.Text = $"{percent}%";
                UProgressSub.Text = $"Streaming secure package ({percent}% complete)... Silent installer will launch automatically.";
            });

            try
            {
                var success = await autoUpdateService.DownloadAndInstallAsync(pendingUpdate, progress, useNova);
                if (success)
                {
                    // On success the process ends here, so these controls are never restored.
                    UProgressText.Text = "Launching Installer... Planet Tweaks will automatically reopen once installed.";
                    // A one-second pause lets the "Launching Installer" text render before the app
                    // shuts down.
                    await Task.Delay(1000);
                    Application.Current?.Shutdown();
                    // Environment.Exit ends the process at once after the WPF shutdown request, so
                    // no later code in this window runs.
                    Environment.Exit(0);
                }
                else
                {
                    // The service's LastError is preferred; otherwise a generic network hint is
                    // shown.
                    string err = !string.IsNullOrWhiteSpace(autoUpdateService.LastError)
                        ? $"Update download failed: {autoUpdateService.LastError}"
                        : "Update download failed. Please check your network connection.";

                    ShowNotification(err, false);

                    // Restore update controls
                    InstallUpdateBtn.IsEnabled = true;
                    InstallNovaBtn.IsEnabled = true;
                    CheckUpdatesBtn.IsEnabled = true;
                    UProgressText.Text = "Download failed. Please retry.";
                }
            }
            catch (Exception ex)
            {
                // This path restores the same three buttons as the false-result path, but puts the
                // exception text on the progress card.
                ShowNotification($"Update error: {ex.Message}", false);
                InstallUpdateBtn.IsEnabled = true;
                InstallNovaBtn.IsEnabled = true;
                CheckUpdatesBtn.IsEnabled = true;
                UProgressText.Text = $"Update error: {ex.Message}";
            }
        }

        /// <summary>
        /// Flips the stored flag, persists it, and then redraws the whole view so the control
        /// reflects the saved value.
        /// </summary>
        private void PreLaunchToggleLockTimer_Click(PreLaunchConfig cfg, PreLaunchService svc)
        {
            cfg.LockTimer05ms = !cfg.LockTimer05ms;
            svc.Save();
            ContentPanel.Children.Clear();
            RenderRandomPreLaunchView();
        }

        /// <summary>
        /// The button is not re-enabled here, because the redraw replaces it with a new one. The
        /// routine's summary is shown as a success notification whatever it contains.
        /// </summary>
        private async void PreLaunchRunNow_Click(PreLaunchService svc, Button runNowBtn)
        {
            runNowBtn.IsEnabled = false;
            runNowBtn.Content = "⏳ Opening Apps...";
            var result = await svc.ExecuteRoutineAsync();
            ShowNotification($"🚀 {result.Summary}", true);
            ContentPanel.Children.Clear();
            RenderRandomPreLaunchView();
        }

        private void PreLaunchRefresh_Click(object sender, RoutedEventArgs e)
        {
            ContentPanel.Children.Clear();
            RenderRandomPreLaunchView();
        }

        private async void PreLaunchOpenRecycleBin_Click(object sender, RoutedEventArgs e)
        {
            // Navigates by the category's display label, so this string must match the navigation
            // entry exactly.
            await NavigateToCategoryAsync("🗑️ Deleted Tabs");
        }

        /// <summary>
        /// choice.Item1 is the process key stored in AppsToClose, and choice.Item2 is the label
        /// shown in the row. Matching ignores case, so a stored "Discord" checks the row for
        /// "discord".
        /// </summary>
        private void RenderPreLaunchCloseAppItem(PreLaunchConfig cfg, PreLaunchService svc, (string, string, bool) choice)
        {
            bool isChecked = cfg.AppsToClose.Any(a => a.Equals(choice.Item1, StringComparison.OrdinalIgnoreCase));
            string procKey = choice.Item1;
            string dispName = choice.Item2;

            // Adding is guarded so that no case variant of the key is stored twice. Removing drops
            // every case variant at once.
            void ApplyToggle(bool nowChecked)
            {
                if (nowChecked)
                {
                    if (!cfg.AppsToClose.Any(a => a.Equals(procKey, StringComparison.OrdinalIgnoreCase)))
                        cfg.AppsToClose.Add(procKey);
                }
                else
                {
                    cfg.AppsToClose.RemoveAll(a => a.Equals(procKey, StringComparison.OrdinalIgnoreCase));
                }

                // After saving, the view is rebuilt, so every row's checkbox state is read again
                // from the config.
                svc.Save();
                ContentPanel.Children.Clear();
                RenderRandomPreLaunchView();
            }

            var cb = new CheckBox
            {
                IsChecked = isChecked,
                Foreground = (Brush)FindResource("TextBrush"),
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center
            };
            // The handlers are attached after IsChecked is set in the initializer, so building the
            // row does not fire ApplyToggle or trigger a save.
            cb.Checked += (s, e) => ApplyToggle(true);
            cb.Unchecked += (s, e) => ApplyToggle(false);

            var nameText = new TextBlock
            {
                Text = dispName,
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 130,
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                ToolTip = dispName
            };

            var delBtn = new Button
            {
                Content = "🗑️",
                Padding = new Thickness(5, 3, 5, 3),
                Cursor = System.Windows.Input.Cursors.Hand,
                Foreground = (Brush)FindResource("ErrorBrush"),
                ToolTip = "Move to Deleted Tabs Vault",
                BorderThickness = new Thickness(0),
                Background = System.Windows.Media.Brushes.Transparent,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            // The entry is hidden through the service instead of being removed from the list. The
            // navigation is rebuilt so the Deleted Tabs category shows it.
            delBtn.Click += (s, e) =>
            {
                svc.HideCloseApp(procKey, dispName);
                BuildNavigation();
                ShowNotification($"🗑️ Moved '{dispName}' to Deleted Tabs Vault.", true);
                ContentPanel.Children.Clear();
                RenderRandomPreLaunchView();
            };

            var row = new Border
            {
                Margin = new Thickness(0, 0, 6, 4),
                Padding = new Thickness(4, 1, 4, 1),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x22, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Child = new StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Children = { cb, nameText, delBtn }
                }
            };
            // The row gets the same bounce effect used elsewhere through AIToolHelpers.
            AIToolHelpers.AttachBounceAnimation(row);

            CloseAppsPanel.Children.Add(row);
        }

        private void PreLaunchAddOpenItem_Click(PreLaunchConfig cfg, PreLaunchService svc)
        {
            // DereferenceLinks is false, so picking a .lnk file returns the shortcut's own path,
            // not its target. The shortcut file is what gets stored and launched later.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Add App or Shortcut to Pre-Launch (.lnk, .url, .exe)",
                Filter = "Apps & Shortcuts (*.lnk;*.url;*.exe)|*.lnk;*.url;*.exe|All Files (*.*)|*.*",
                DereferenceLinks = false,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
            };
            // ShowDialog returns a nullable bool, and comparing it with true treats a cancel or a
            // null result as no selection.
            if (dlg.ShowDialog() == true && File.Exists(dlg.FileName))
            {
                // The item is named after the file name without its extension; for example,
                // "Game.lnk" becomes "Game".
                string defName = System.IO.Path.GetFileNameWithoutExtension(dlg.FileName);
                var newItem = new PreLaunchOpenItem { Name = defName, TargetPath = dlg.FileName, Category = "Custom" };

                // The item goes to RestoreHiddenOpenItem before the duplicate check, so this call
                // runs even when the path is already listed.
                svc.RestoreHiddenOpenItem(newItem);

                // Duplicates are detected by target path, ignoring case. The config is saved only
                // when something is added, but the view is redrawn either way.
                if (!cfg.ItemsToOpen.Any(i => i.TargetPath.Equals(dlg.FileName, StringComparison.OrdinalIgnoreCase)))
                {
                    cfg.ItemsToOpen.Add(newItem);
                    svc.Save();
                }
                ContentPanel.Children.Clear();
                RenderRandomPreLaunchView();
            }
        }

        private void RenderPreLaunchOpenItem(PreLaunchConfig cfg, PreLaunchService svc, PreLaunchOpenItem item)
        {
            // An entry counts as the same item if its target path matches, ignoring case, or if
            // its name gives the same NormalizeAppIdentity result. Two shortcuts at different
            // paths can therefore share one checkbox state.
            string normItem = PreLaunchService.NormalizeAppIdentity(item.Name);
            bool isChecked = cfg.ItemsToOpen.Any(i => i.TargetPath.Equals(item.TargetPath, StringComparison.OrdinalIgnoreCase) || PreLaunchService.NormalizeAppIdentity(i.Name) == normItem);

            void ApplyToggle(bool nowChecked)
            {
                if (nowChecked)
                {
                    if (!cfg.ItemsToOpen.Any(i => i.TargetPath.Equals(item.TargetPath, StringComparison.OrdinalIgnoreCase) || PreLaunchService.NormalizeAppIdentity(i.Name) == normItem))
                    {
                        // A new PreLaunchOpenItem is added instead of the rendered instance, with
                        // its name, path and category copied over.
                        cfg.ItemsToOpen.Add(new PreLaunchOpenItem
                        {
                            Name = item.Name,
                            TargetPath = item.TargetPath,
                            Category = item.Category
                        });
                    }
                }
                else
                {
                    // Unchecking removes every entry that matches either rule, so all path or name
                    // duplicates go at once.
                    cfg.ItemsToOpen.RemoveAll(i => i.TargetPath.Equals(item.TargetPath, StringComparison.OrdinalIgnoreCase) || PreLaunchService.NormalizeAppIdentity(i.Name) == normItem);
                }
                svc.Save();
                ContentPanel.Children.Clear();
                RenderRandomPreLaunchView();
            }

            var cb = new CheckBox
            {
                IsChecked = isChecked,
                Foreground = (Brush)FindResource("TextBrush"),
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center
            };
            cb.Checked += (s, e) => ApplyToggle(true);
            cb.Unchecked += (s, e) => ApplyToggle(false);

            var nameText = new TextBlock
            {
                Text = item.Name,
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 130,
                Margin = new Thickness(4, 0, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                ToolTip = item.TargetPath
            };

            var delBtn = new Button
            {
                Content = "🗑️",
                Padding = new Thickness(5, 3, 5, 3),
                Cursor = System.Windows.Input.Cursors.Hand,
                Foreground = (Brush)FindResource("ErrorBrush"),
                ToolTip = "Move to Deleted Tabs Vault",
                BorderThickness = new Thickness(0),
                Background = System.Windows.Media.Brushes.Transparent,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            delBtn.Click += (s, e) =>
            {
                // The item is moved to the hidden set through the service, and the navigation is
                // rebuilt so Deleted Tabs can offer it for restore.
                svc.HideOpenItem(item);
                BuildNavigation();
                ShowNotification($"🗑️ Removed '{item.Name}' — restore anytime in 🗑️ Deleted Tabs!", true);
                ContentPanel.Children.Clear();
                RenderRandomPreLaunchView();
            };

            var rowPanel = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Children = { cb, nameText, delBtn }
            };

            var row = new Border
            {
                Margin = new Thickness(0, 0, 6, 4),
                Padding = new Thickness(4, 1, 4, 1),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x22, 0xFF, 0xFF, 0xFF)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Child = rowPanel
            };
            AIToolHelpers.AttachBounceAnimation(row);

            OpenItemsPanel.Children.Add(row);
        }

        private async void ReloadMacros_Click(object sender, RoutedEventArgs e)
        {
            // The macro list is rebuilt in full on each click.
            await RenderMacrosAsync();
        }
    }
}
