/*
 * Handles window events for cursor selection, FilterKeys timing, a keyboard repeat test box and
 * the per-tweak action buttons, as partial members of MainWindow. The cursor and FilterKeys
 * handlers pass their values to ApplyCustomCursorFile, ApplyMouseCursorScheme or
 * FilterKeysService, then update status text and show a notification. The test box keeps four
 * fields across the KeyDown, KeyUp and Reset handlers to time the initial repeat delay and the
 * repeat rate of one held key. The tweak buttons read their target from the clicked element's
 * DataContext and await tweakManager or the settings store. They then show the result and
 * re-render the selected category so the list reflects the new state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        private void CursorCustomFile_Click(object s, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select Custom Windows Cursor (.cur or .ani)",
                Filter = "Cursor Files (*.cur;*.ani)|*.cur;*.ani|All Files (*.*)|*.*"
            };
            
            // ShowDialog returns a nullable bool, so only an explicit true (a confirmed file)
            // proceeds; cancelling or closing the dialog changes nothing.
            if (dialog.ShowDialog() == true)
            {
                ApplyCustomCursorFile(dialog.FileName);
                cursorStatusText.Text = "✓ Custom Cursor: " + System.IO.Path.GetFileName(dialog.FileName);
                ShowNotification($"🖱️ Custom cursor applied: {System.IO.Path.GetFileName(dialog.FileName)}!", true);
            }
        }

        private void CursorSchemeBtn_Click(object s, RoutedEventArgs e)
        {
            // Each scheme button carries its scheme key in Tag, and a button without a string Tag
            // is ignored. The label falls back to the key when Content is not a TextBlock.
            if (s is Button btn && btn.Tag is string schemeKey)
            {
                string label = (btn.Content as TextBlock)?.Text ?? schemeKey;
                ApplyMouseCursorScheme(schemeKey);
                cursorStatusText.Text = "✓ Active Cursor: " + label;
                ShowNotification($"🖱️ Mouse cursor switched to {label}!", true);
            }
        }

        private void FilterKeysApplyBtn_Click(object s, RoutedEventArgs e)
        {
            // Slider values are doubles and are truncated, so 149.8 becomes 149 ms. The same
            // truncated numbers appear in the notification.
            int delay = (int)delaySlider.Value;
            int repeat = (int)rateSlider.Value;
            FilterKeysService.SetFilterKeysPro(true, delay, repeat, true);
            // The orb is set active directly here, while the preset and disable handlers read the
            // state back from FilterKeysService.
            UpdateFilterKeysOrbState(true);
            ShowNotification($"⚡ FilterKeys Custom Calibrated: {delay}ms delay / {repeat}ms repeat.", true);
        }

        private void FilterKeysCompBtn_Click(object s, RoutedEventArgs e)
        {
            // Setting the sliders first keeps them, and through the Changed handlers their
            // readouts, in step with the preset being applied.
            delaySlider.Value = 150;
            rateSlider.Value = 25;
            FilterKeysService.SetFilterKeysPro(true, 150, 25, true);
            UpdateFilterKeysOrbState(FilterKeysService.IsFilterKeysActive());
            ShowNotification("FilterKeys Competitive Gaming Mode enabled! (150ms / 25ms)", true);
        }

        private void FilterKeysUltraBtn_Click(object s, RoutedEventArgs e)
        {
            delaySlider.Value = 80;
            rateSlider.Value = 15;
            FilterKeysService.SetFilterKeysPro(true, 80, 15, true);
            UpdateFilterKeysOrbState(FilterKeysService.IsFilterKeysActive());
            ShowNotification("FilterKeys Ultra Turbo Mode enabled! (80ms / 15ms)", true);
        }

        private void FilterKeysDisableBtn_Click(object s, RoutedEventArgs e)
        {
            // The values passed along with enabled set to false are the competitive preset
            // numbers; the sliders are left where they were.
            FilterKeysService.SetFilterKeysPro(false, 150, 25, true);
            UpdateFilterKeysOrbState(FilterKeysService.IsFilterKeysActive());
            ShowNotification("FilterKeys turned OFF (Stock Windows Flags 122). Persists 100% across reboots.", true);
        }

        private void FilterKeys_Changed(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the delay readout is updated here. rateReadout is written both by
            // RateSlider_Changed and by the key test, so whichever runs last is what shows.
            delayReadout.Text = $"{(int)delaySlider.Value} ms";
        }

        private void RateSlider_Changed(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            rateReadout.Text = $"{(int)rateSlider.Value} ms";
        }

        /// <summary>
        /// Highlights exactly one of the competitive and disable buttons: the one matching the
        /// state gets the accent background with black text, the other gets the sidebar background.
        /// The card border, badge and label follow the same flag.
        /// </summary>
        private void UpdateFilterKeysOrbState(bool active)
        {
            compBtn.Background = active ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush");
            compBtn.Foreground = active ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush");
            
            filterKeysDisableBtn.Background = !active ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush");
            filterKeysDisableBtn.Foreground = !active ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush");
            
            filterKeysCard.BorderBrush = active ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush");
            
            // Premium interactive status pill updates
            filterKeysStatusBadge.Background = active ? new SolidColorBrush(Color.FromArgb(40, 16, 185, 129)) : new SolidColorBrush(Color.FromArgb(40, 156, 163, 175));
            filterKeysStatusBadge.BorderBrush = active ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush");
            
            filterKeysStatusLabel.Text = active ? "● PRO GAMING ACTIVE" : "○ STOCK (FLAGS 122)";
            filterKeysStatusLabel.Foreground = active ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush");
        }

        /// <summary>
        /// Builds one labelled value tile for a four-column grid and returns its value TextBlock
        /// through the out parameter so callers can update it later. Column 0 gets margins 0/5,
        /// columns 1 and 2 get 5/5, and column 3 gets 5/0. This gives 10 px gaps between tiles and
        /// flush outer edges.
        /// </summary>
        private Border CreateStatCard(string label, out TextBlock valText, string initVal, Brush valColor, int colIndex)
        {
            var card = new Border
            {
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(colIndex == 0 ? 0 : 5, 0, colIndex == 3 ? 0 : 5, 0)
            };
            
            var sp = new StackPanel();
            sp.Children.Add(new TextBlock { Text = label, FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush") });
            
            valText = new TextBlock { Text = initVal, FontSize = 16, FontWeight = FontWeights.Bold, Foreground = valColor, Margin = new Thickness(0, 4, 0, 0) };
            sp.Children.Add(valText);
            
            card.Child = sp;
            Grid.SetColumn(card, colIndex);
            return card;
        }

        private void TestBox_GotFocus(object s, RoutedEventArgs e)
        {
            // Clears the placeholder on focus. Any text containing the phrase is cleared, while
            // typed text without it is kept.
            if (testBox.Text.Contains("Click here"))
            {
                testBox.Text = "";
            }
        }

        /// <summary>
        /// State for the key test: the key being held, the Stopwatch timestamps of its first and
        /// second KeyDown, and the KeyDown count for that hold. Zero in a tick field means not yet
        /// recorded.
        /// </summary>
        private Key currentHeldKey = Key.None;
        private long firstDownTick = 0;
        private long secondDownTick = 0;
        private int hitCount = 0;

        private void TestBox_KeyDown(object s, System.Windows.Input.KeyEventArgs e)
        {
            long now = Stopwatch.GetTimestamp();
            // A new key, or any press after KeyUp has reset currentHeldKey, starts a fresh
            // measurement. Repeated KeyDown events from holding the same key fall to the else
            // branch.
            if (e.Key != currentHeldKey || currentHeldKey == Key.None)
            {
                currentHeldKey = e.Key;
                firstDownTick = now;
                secondDownTick = 0;
                hitCount = 1;
                keyReadout.Text = e.Key.ToString();
                repeatDelayReadout.Text = "Waiting repeat...";
                rateReadout.Text = "--";
            }
            else
            {
                hitCount++;
                // The second KeyDown is the first auto-repeat, so its gap from the first press is
                // the repeat delay; for example, presses 500 ms apart show "500 ms".
                if (secondDownTick == 0)
                {
                    secondDownTick = now;
                    // Multiplying the tick difference by 1000 and dividing by Frequency converts
                    // ticks to milliseconds whatever the timer resolution.
                    double intervalMs = (secondDownTick - firstDownTick) * 1000.0 / Stopwatch.Frequency;
                    repeatDelayReadout.Text = $"{intervalMs:0} ms";
                }
                else
                {
                    double seconds = (now - secondDownTick) / (double)Stopwatch.Frequency;
                    // Waits until more than 50 ms have passed since the second press so that a
                    // tiny denominator cannot produce a wild rate.
                    if (seconds > 0.05)
                    {
                        // Rate counts the repeats after the first one (hit 2), hence hitCount - 2.
                        // With 22 hits and 1.0 s since secondDownTick, this gives 20 Hz.
                        double rateHz = (hitCount - 2) / seconds;
                        rateReadout.Text = $"{rateHz:0.0} Hz";
                    }
                }
            }
        }

        private void TestBox_KeyUp(object s, System.Windows.Input.KeyEventArgs e)
        {
            // Reports the time from first press to release. firstDownTick is not cleared here; the
            // next KeyDown overwrites it because currentHeldKey is reset below.
            if (firstDownTick > 0 && e.Key == currentHeldKey)
            {
                double upMs = (Stopwatch.GetTimestamp() - firstDownTick) * 1000.0 / Stopwatch.Frequency;
                timeReadout.Text = $"{upMs:F1} ms";
            }
            // Releasing a key other than the held one leaves the current measurement running.
            if (e.Key == currentHeldKey)
            {
                currentHeldKey = Key.None;
            }
        }

        private void TestResetBtn_Click(object s, RoutedEventArgs e)
        {
            // Clears the text, the readouts and all four test fields so the next KeyDown starts
            // from scratch.
            testBox.Clear();
            keyReadout.Text = "None";
            timeReadout.Text = "0 ms";
            repeatDelayReadout.Text = "--";
            rateReadout.Text = "--";
            currentHeldKey = Key.None;
            firstDownTick = 0;
            secondDownTick = 0;
            hitCount = 0;
        }

        private async void RestoreTweak_Click(object s, RoutedEventArgs e)
        {
            // The button's DataContext supplies the tweak and its Tag supplies the saved state to
            // restore. Both must be present or the click does nothing.
            var tweak = (s as FrameworkElement)?.DataContext as TweakDefinition;
            var state = (s as FrameworkElement)?.Tag as TweakState;
            if (tweak == null || state == null)
            {
                return;
            }
            var result = await tweakManager.RestoreAsync(tweak, state);
            // A failed result with no Error text is shown as a generic failure.
            ShowNotification(result.Success ? result.Message : (result.Error ?? "Operation failed"), result.Success);
            // Re-rendering after the await refreshes the cards to show the changed state.
            await RenderCategoryAsync(selectedCategory);
        }

        private async void ApplyTweak_Click(object s, RoutedEventArgs e)
        {
            var tweak = (s as FrameworkElement)?.DataContext as TweakDefinition;
            if (tweak == null)
            {
                return;
            }
            var result = await tweakManager.ApplyAsync(tweak);
            ShowNotification(result.Success ? result.Message : (result.Error ?? "Operation failed"), result.Success);
            await RenderCategoryAsync(selectedCategory);
        }

        private async void DeleteTweak_Click(object s, RoutedEventArgs e)
        {
            var tweak = (s as FrameworkElement)?.DataContext as TweakDefinition;
            if (tweak == null)
            {
                return;
            }
            // Deleting only records the name in DeletedTweaks. Names match case-insensitively, so
            // "Foo" and "foo" count once, and a repeat click returns without saving.
            if (appSettings.DeletedTweaks.Any(d => d.Equals(tweak.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            appSettings.DeletedTweaks.Add(tweak.Name);
            // Saving happens before the navigation is rebuilt and the category re-rendered, so
            // both run after the updated list is persisted.
            await appSettings.SaveAsync();
            BuildNavigation();
            ShowNotification($"🗑️ '{tweak.Name}' moved to Deleted Tweaks Vault.", true);
            await RenderCategoryAsync(selectedCategory);
        }

        private async void UndoTweak_Click(object s, RoutedEventArgs e)
        {
            // This handler and ApplyTweak work on Tweak items and call Revert and Apply, while the
            // handlers above use TweakDefinition with RestoreAsync and ApplyAsync.
            var tweak = (s as FrameworkElement)?.DataContext as Tweak;
            if (tweak == null)
            {
                return;
            }

            var result = await tweakManager.Revert(tweak);
            ShowNotification(result.Success ? result.Message : (result.Error ?? "Operation failed"), result.Success);
            await RenderCategoryAsync(selectedCategory);
        }

        private async void ApplyTweak(object s, RoutedEventArgs e)
        {
            var tweak = (s as FrameworkElement)?.DataContext as Tweak;
            if (tweak == null)
            {
                return;
            }

            var result = await tweakManager.Apply(tweak);
            ShowNotification(result.Success ? result.Message : (result.Error ?? "Operation failed"), result.Success);
            // The restart prompt appears only on success; a failed apply of a restart-requiring
            // tweak only shows the notification.
            if (result.Success && tweak.RequiresRestart)
            {
                ShowRestartPrompt(tweak.Title);
            }
            await RenderCategoryAsync(selectedCategory);
        }
    }
}
