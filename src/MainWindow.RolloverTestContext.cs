/*
 * Tracks which keys and mouse buttons are held right now and shows them as badges with a running
 * peak count and a rollover verdict. Hook events are moved onto the UI thread, mapped to display
 * names, and added to or removed from a hook-held set. Each hook event and each poll tick merges
 * that set with a fresh hardware scan and renders the result. Rendering is skipped when nothing
 * visible changed, and ResetTest clears the shared set, peak and signature.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Win32;
using planet_tweaks.Infrastructure;
using planet_tweaks.Models;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    private sealed partial class RolloverTestContext
    {
        public Button applyFixBtn;

        public AntiGhostingFixService fixSvc;

        public MainWindow window;

        public Button undoFixBtn;

        /// <summary>
        /// Largest number of keys held at once since the last reset; it only rises in
        /// RenderHeldKeys and returns to 0 in ResetTest.
        /// </summary>
        public int peakRollover;

        /// <summary>
        /// Peak plus sorted key list from the last render, compared so repeated polls with the same
        /// state skip rebuilding the panel.
        /// </summary>
        public string lastRenderedSignature;

        public WrapPanel activeKeysWrap;

        public TextBlock counterBadge;

        public TextBlock rolloverDiagText;

        /// <summary>
        /// Keys reported down by the hook, stored under their display names; only changed inside
        /// dispatcher callbacks.
        /// </summary>
        public HashSet<string> hookHeldSet;

        internal void RenderHeldKeys(
            IReadOnlyCollection<string> currentKeys)
        {
            if (currentKeys.Count > peakRollover)
            {
                peakRollover = currentKeys.Count;
            }

            // Sorting ignoring case makes the same set give the same signature in any order, e.g.
            // keys {W, a} at peak 3 give "3:a|W".
            var sig = $"{peakRollover}:" + string.Join("|", currentKeys.OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
            if (sig == lastRenderedSignature)
                return;
            lastRenderedSignature = sig;

            // The panel is rebuilt from scratch whenever the signature changes.
            activeKeysWrap.Children.Clear();
            if (currentKeys.Count == 0)
            {
                activeKeysWrap.Children.Add(new TextBlock
                {
                    Text = "Press and hold multiple keys or mouse buttons simultaneously...",
                    FontSize = 12,
                    Foreground = (Brush)window.FindResource("MutedBrush"),
                    VerticalAlignment = VerticalAlignment.Center
                });
            }
            else
            {
                // Badges use the same case-insensitive order as the signature, so their layout
                // stays stable between renders.
                foreach (var key in currentKeys.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    var badge = new Border
                    {
                        Background = (Brush)window.FindResource("AccentBrush"),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(12, 6, 12, 6),
                        Margin = new Thickness(0, 0, 8, 6),
                        Child = new TextBlock
                        {
                            Text = key,
                            FontSize = 12.5,
                            FontWeight = FontWeights.Bold,
                            Foreground = Brushes.Black
                        }
                    };
                    activeKeysWrap.Children.Add(badge);
                }
            }

            counterBadge.Text = $"Held Now: {currentKeys.Count}  ·  Peak Rollover: {peakRollover} Keys";
            // Verdict tiers are 7 or more, exactly 6, and 3 to 5; a peak of 0 to 2 matches none,
            // so the text set by ResetTest stays.
            if (peakRollover >= 7)
            {
                rolloverDiagText.Text = $"⚡ TRUE NKRO DETECTED ({peakRollover} simultaneous inputs): Your keyboard supports full N-Key Rollover with zero hardware matrix blocking!";
                rolloverDiagText.Foreground = new SolidColorBrush(Color.FromRgb(74, 222, 128));
            }
            else if (peakRollover == 6)
            {
                rolloverDiagText.Text = "✓ 6-KEY USB ROLLOVER (6KRO): Standard USB HID 6-key simultaneous packet limit detected (plus modifiers/mouse buttons).";
                rolloverDiagText.Foreground = (Brush)window.FindResource("AccentBrush");
            }
            else if (peakRollover >= 3 && peakRollover <= 5)
            {
                rolloverDiagText.Text = $"ℹ️ Peak so far: {peakRollover} keys. Tip: If you are physically holding 6–7 keys right now and only {peakRollover} light up, those specific keys share a membrane wire on your keyboard (hardware 2KRO/3KRO limit — move 1 bind to Mouse4/Mouse5 to bypass it!).";
                rolloverDiagText.Foreground = new SolidColorBrush(Color.FromRgb(251, 191, 36));
            }
        }

        internal void ResetTest(
            object sender,
            RoutedEventArgs e)
        {
            hookHeldSet.Clear();
            peakRollover = 0;
            // After a reset the empty-state signature is "0:", which differs from this empty
            // string, so the following render is not skipped.
            lastRenderedSignature = string.Empty;
            rolloverDiagText.Text = "Hold down your Fortnite build/edit combo (e.g. W + LShift + Space + E + F + Mouse4) — scans all 254 hardware keycodes & mouse buttons in real time:";
            rolloverDiagText.Foreground = (Brush)window.FindResource("TextSecondaryBrush");
            RenderHeldKeys(Array.Empty<string>());
        }

        internal void RefreshHeldKeys()
        {
            // Merging into a case-insensitive set means a key named alike by the scan and the hook
            // is counted once.
            var physicalHardwareSnapshot = new HashSet<string>(FastInputService.ScanCurrentlyHeldHardwareKeys(), StringComparer.OrdinalIgnoreCase);
            foreach (var heldKey in hookHeldSet)
            {
                physicalHardwareSnapshot.Add(heldKey);
            }
            RenderHeldKeys(physicalHardwareSnapshot);
        }

        internal void OnHookKey(string keyName, bool isDown)
        {
            // Hook callbacks are queued onto the UI thread, so the hook-held set and the controls
            // are only touched there.
            _ = window.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Mouse button names are mapped so badges read LClick, Mouse4 and so on; other key
                // names pass through unchanged.
                var displayKey = keyName switch
                {
                    "LButton" => "LClick",
                    "RButton" => "RClick",
                    "MButton" => "MClick",
                    "XButton1" => "Mouse4",
                    "XButton2" => "Mouse5",
                    _ => keyName
                };

                if (isDown)
                {
                    hookHeldSet.Add(displayKey);
                }
                else
                {
                    // Removing a key that was never added leaves the set unchanged.
                    hookHeldSet.Remove(displayKey);
                }
                RefreshHeldKeys();
            }));
        }

        /// <summary>
        /// Each tick rescans the hardware, so scanned keys appear and clear without hook events;
        /// hook entries stay until their release event arrives.
        /// </summary>
        internal void OnPollTick(object? sender, EventArgs e)
        {
            RefreshHeldKeys();
        }
    }
}
