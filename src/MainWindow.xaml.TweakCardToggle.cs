/*
 * Drives a tweak card's look and its on/off switch. The hover border and the ACTIVE badge are
 * tinted from the card's accent colour. The toggle applies or reverts the tweak through
 * tweakManager. If that fails, the checkbox and badge are set back to the state they had before.
 * The counter callback runs after either outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Domain;

namespace planet_tweaks
{
    public partial class MainWindow
    {
        private static bool MatchesTweakTitle(Tweak t, string tweakTitle)
        {
            // Ordinal, case-insensitive: "Game Mode" matches "game mode", and culture rules play
            // no part.
            return t.Title.Equals(tweakTitle, StringComparison.OrdinalIgnoreCase);
        }

        private void TweakCard_MouseEnter(Border tweakCard, System.Windows.Media.Color accent)
        {
            // Alpha 140 of 255, about 55% opacity, over the accent's RGB.
            tweakCard.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(140, accent.R, accent.G, accent.B));
        }

        private void TweakCard_MouseLeave(Border tweakCard)
        {
            tweakCard.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 26, 32));
        }

        /// <summary>
        /// Both branches set a 1-pixel border, so the badge keeps its size when it switches state.
        /// ACTIVE uses the accent at alpha 35 for the fill and 120 for the border. STOCK uses faint
        /// white with grey.
        /// </summary>
        private void UpdateTweakStatusBadge(Border statusBadge, TextBlock statusText, System.Windows.Media.Color accent, bool active)
        {
            if (active)
            {
                statusBadge.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(35, accent.R, accent.G, accent.B));
                statusBadge.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(120, accent.R, accent.G, accent.B));
                statusBadge.BorderThickness = new Thickness(1);
                statusText.Text = "ACTIVE";
                statusText.Foreground = new SolidColorBrush(accent);
                return;
            }

            statusBadge.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 255, 255, 255));
            statusBadge.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(40, 40, 48));
            statusBadge.BorderThickness = new Thickness(1);
            statusText.Text = "STOCK";
            statusText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(113, 113, 122));
        }

        private async void ToggleTweak(System.Windows.Controls.CheckBox toggleSwitch, Border statusBadge, TextBlock statusText, Tweak tweak, System.Windows.Media.Color accent, Action refreshCounters)
        {
            toggleSwitch.IsEnabled = false;
            // An indeterminate (null) check state counts as off, so it runs Revert.
            bool enable = toggleSwitch.IsChecked.GetValueOrDefault();
            // The check state read above picks the operation. Checked calls Apply; unchecked or
            // indeterminate calls Revert.
            OperationResult result = enable
                ? await tweakManager.Apply(tweak)
                : await tweakManager.Revert(tweak);
            // The switch is re-enabled before the result is handled, whether it succeeded or not.
            toggleSwitch.IsEnabled = true;

            if (result.Success)
            {
                UpdateTweakStatusBadge(statusBadge, statusText, accent, enable);
                ShowNotification(result.Message, true);
                // Only enabling a tweak can show the restart prompt; reverting never does.
                if (enable && tweak.RequiresRestart)
                {
                    ShowRestartPrompt(tweak.Title);
                }
            }
            else
            {
                // Rolls back to the earlier state. For example, if the user checks the box and
                // Apply fails, it is unchecked again and the badge shows STOCK.
                toggleSwitch.IsChecked = !enable;
                UpdateTweakStatusBadge(statusBadge, statusText, accent, !enable);
                ShowNotification(result.Error ?? "Operation failed", false);
            }

            // Called on both success and failure, so the counters are refreshed after every
            // attempt.
            refreshCounters();
        }
    }
}
