/*
 * Holds the event handlers of the crosshair studio page. Each edit writes one field of the shared
 * config object and then calls Commit, which redraws the magnified preview and passes the change
 * to crosshairService. Sliders made by AddSliderRow send their values through setters such as
 * SetSize. The spectrum bar, the palette swatches and the hex box all end in SetColor. The
 * StyleOption, PaletteSwatch and OutlineSwatch classes reach the context through parent and
 * restyle their own group of buttons when clicked. Preset rows are rebuilt from the service's list
 * after a save or delete.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Handlers of the crosshair studio page built by RenderCrosshairAsync.
/// </summary>
public partial class MainWindow
{
    private sealed partial class CrosshairStudioContext
    {
        // The preview shows the reticle magnified so small designs stay readable.
        private const double PreviewScale = 3.0;

        // Set while code writes hexBox, so HexBox_TextChanged does not react to its own change.
        private bool settingHexFromCode;

        /// <summary>
        /// Looks up a window resource by key and casts it to Brush; FindResource throws when the
        /// key is missing, and the cast throws when the resource is not a brush.
        /// </summary>
        private Brush Res(string key) => (Brush)owner.FindResource(key);

        /// <summary>
        /// Redraws the preview and hands the change to the service, which redraws a visible overlay
        /// and saves after a short pause.
        /// </summary>
        internal void Commit()
        {
            RedrawPreview();
            crosshairService.Update();
        }

        internal void RedrawPreview()
        {
            // The canvas is cleared first because DrawReticle adds shapes, so a redraw without
            // clearing would stack the old design under the new one.
            previewCanvas.Children.Clear();
            CrosshairOverlayWindow.DrawReticle(previewCanvas, config, PreviewScale);
            // The angle uses the "0" format, so a rotation of 45.6 shows as 46°.
            telemetryBlock.Text = $"STYLE: {config.Style.ToUpper()}  ·  ANGLE: {config.RotationAngle:0}°  ·  COLOR: {config.ColorHex.ToUpper()}";
        }

        internal void RefreshPresets()
        {
            // The header count and the rows come from the same Presets list, so they agree after
            // each refresh.
            presetsListHeader.Text = $"SAVED LOADOUTS ({crosshairService.Presets.Count})";
            presetsContainer.Children.Clear();
            // Each row's lambdas capture that row's own p, so Apply and Delete act on the preset
            // shown in that row.
            foreach (CrosshairPreset p in crosshairService.Presets)
            {
                var grid = new Grid();
                // The star column takes the width the two auto-sized buttons leave, so long names
                // are cut with an ellipsis instead of pushing the buttons out.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                info.Children.Add(new TextBlock { Text = p.Name, FontWeight = FontWeights.SemiBold, FontSize = 12.0, Foreground = Res("TextPrimaryBrush"), TextTrimming = TextTrimming.CharacterEllipsis });
                info.Children.Add(new TextBlock { Text = $"{p.Config.Style} · {p.Config.ColorHex.ToUpper()}", FontSize = 10.5, Foreground = Res("MutedBrush") });
                grid.Children.Add(info);

                var apply = new Button { Content = "Apply", Background = Res("AccentBrush"), Foreground = Brushes.Black, FontWeight = FontWeights.Bold, FontSize = 11.0, Padding = new Thickness(10.0, 4.0, 10.0, 4.0), Margin = new Thickness(8.0, 0.0, 6.0, 0.0), Cursor = Cursors.Hand };
                apply.Click += (_, _) =>
                {
                    crosshairService.ApplyPreset(p);
                    // ApplyPreset replaces the service's Config, so the page is rebuilt to edit the
                    // new object instead of the detached one.
                    _ = owner.RenderCrosshairAsync();
                };
                Grid.SetColumn(apply, 1);
                grid.Children.Add(apply);

                var delete = new Button { Content = "🗑", ToolTip = "Delete loadout", Background = Res("SidebarBrush"), Foreground = Res("TextPrimaryBrush"), FontSize = 11.0, Padding = new Thickness(8.0, 4.0, 8.0, 4.0), Cursor = Cursors.Hand };
                delete.Click += (_, _) =>
                {
                    crosshairService.DeletePreset(p.Id);
                    // Rows are never removed one by one; the whole list is rebuilt from the
                    // service after a delete.
                    RefreshPresets();
                };
                Grid.SetColumn(delete, 2);
                grid.Children.Add(delete);

                presetsContainer.Children.Add(new Border
                {
                    Background = Res("SidebarBrush"),
                    BorderBrush = Res("CardBorderBrush"),
                    BorderThickness = new Thickness(1.0),
                    CornerRadius = new CornerRadius(8.0),
                    Padding = new Thickness(10.0, 6.0, 8.0, 6.0),
                    Margin = new Thickness(0.0, 0.0, 0.0, 6.0),
                    Child = grid
                });
            }
        }

        /// <summary>
        /// Adds a label row with a live value readout and a slider below it, then stores both under
        /// key in sliderControls. A repeated key replaces the earlier entry.
        /// </summary>
        internal void AddSliderRow(string key, string label, double min, double max, double value, Action<double> setter, string unit, double step)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0.0, 4.0, 0.0, 2.0) };
            row.Children.Add(new TextBlock { Text = label, Foreground = Res("TextSecondaryBrush"), FontSize = 12.0, Width = 160.0 });
            var valueText = new TextBlock { Text = $"{value:0}{unit}", Foreground = Res("AccentBrush"), FontWeight = FontWeights.Bold, FontSize = 12.0 };
            row.Children.Add(valueText);
            controlsStack.Children.Add(row);

            // With snapping on, TickFrequency makes step the only allowed increment. For example,
            // min 0 and step 2 snap a drag to 7.3 down to 8 or 6, whichever tick is nearer.
            var slider = new Slider
            {
                Minimum = min,
                Maximum = max,
                Value = value,
                TickFrequency = step,
                IsSnapToTickEnabled = true,
                IsMoveToPointEnabled = true,
                SmallChange = step,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
            };
            // Attached after Value is set, so building the row does not write to config.
            slider.ValueChanged += (_, e) =>
            {
                // The readout is updated before setter runs, and the setters shown here all end in
                // Commit.
                valueText.Text = $"{e.NewValue:0}{unit}";
                setter(e.NewValue);
            };
            controlsStack.Children.Add(slider);
            sliderControls[key] = (slider, valueText);
        }

        /// <summary>
        /// Each setter writes one config field and then commits, so every slider move redraws the
        /// preview and notifies the service.
        /// </summary>
        internal void SetSize(double value) { config.Size = value; Commit(); }
        internal void SetThickness(double value) { config.Thickness = value; Commit(); }
        internal void SetGap(double value) { config.Gap = value; Commit(); }
        /// <summary>
        /// The slider works in percent and config stores a fraction, so 80 becomes 0.8.
        /// </summary>
        internal void SetOpacity(double percent) { config.Opacity = percent / 100.0; Commit(); }
        internal void SetRotation(double value) { config.RotationAngle = value; Commit(); }

        internal void Spectrum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captures the mouse on the container so move and up events keep arriving while the
            // drag leaves the bar. Picking at once lets a plain click choose a colour.
            isDraggingSpectrum = true;
            spectrumContainer.CaptureMouse();
            PickSpectrum(e);
        }

        internal void Spectrum_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraggingSpectrum) PickSpectrum(e);
        }

        internal void Spectrum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDraggingSpectrum = false;
            // Ends the drag; later moves are ignored until the next press.
            spectrumContainer.ReleaseMouseCapture();
        }

        /// <summary>
        /// Turns the pointer's place on the bar into a hue (left 0°, right 360°) at full saturation
        /// and value, matching the gradient stops, and applies it.
        /// </summary>
        private void PickSpectrum(MouseEventArgs e)
        {
            var bar = (FrameworkElement)spectrumContainer.Child;
            double width = bar.ActualWidth;
            // Before layout the bar has zero width, and this return avoids dividing by it below.
            if (width <= 0) return;
            // Clamping keeps a drag past either end at hue 0° or 360°.
            double x = Math.Clamp(e.GetPosition(bar).X, 0.0, width);
            // Shifts the thumb 7 units left of the pointer and keeps it inside the bar; Math.Max
            // stops the upper bound going negative when the bar is narrower than the thumb.
            Canvas.SetLeft(spectrumThumb, Math.Clamp(x - 7.0, 0.0, Math.Max(0.0, width - spectrumThumb.Width)));

            // h is the hue in 60° sectors: x = 150 on a bar 300 wide gives 180°, so h = 3.
            double h = x / width * 360.0 / 60.0;
            // f is the position inside the sector. up rises from 0 to 255 across it and down falls
            // from 255 to 0.
            double f = h - Math.Floor(h);
            byte up = (byte)Math.Round(255 * f), down = (byte)Math.Round(255 * (1 - f));
            (byte r, byte g, byte b) = ((int)Math.Floor(h) % 6) switch
            {
                0 => ((byte)255, up, (byte)0),
                1 => (down, (byte)255, (byte)0),
                2 => ((byte)0, (byte)255, up),
                3 => ((byte)0, down, (byte)255),
                4 => (up, (byte)0, (byte)255),
                _ => ((byte)255, (byte)0, down)
            };
            // X2 writes uppercase digits, so the example above becomes #80FF00.
            SetColor($"#{r:X2}{g:X2}{b:X2}");
        }

        /// <summary>
        /// Makes hex the reticle colour and shows it in the hex box and the colour tile.
        /// </summary>
        internal void SetColor(string hex)
        {
            // config takes hex as given; only the tile update below depends on it parsing.
            config.ColorHex = hex;
            // The flag is raised only for the duration of the write, and it is reset even if the
            // text does not change.
            settingHexFromCode = true;
            hexBox.Text = hex;
            settingHexFromCode = false;
            if (TryParseHex(hex, out Color color)) colorTile.Background = new SolidColorBrush(color);
            Commit();
        }

        private static bool TryParseHex(string text, out Color color)
        {
            // On failure the out value is Lime. The callers shown either ignore it or read it only
            // when true.
            color = Colors.Lime;
            // Accepts only '#' followed by exactly six hex digits, so #FFF and eight-digit alpha
            // forms are refused even though ColorConverter could read them.
            if (!Regex.IsMatch(text, "^#[0-9A-Fa-f]{6}$")) return false;
            color = (Color)ColorConverter.ConvertFromString(text);
            return true;
        }

        internal void HexBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (settingHexFromCode) return;
            // Typing only previews the colour in the tile; config stays unchanged until Set Code
            // is pressed.
            if (TryParseHex(hexBox.Text.Trim(), out Color color)) colorTile.Background = new SolidColorBrush(color);
        }

        internal void SetCodeButton_Click(object sender, RoutedEventArgs e)
        {
            string text = hexBox.Text.Trim();
            if (!TryParseHex(text, out _))
            {
                owner.ShowNotification("Invalid HEX code", false);
                return;
            }
            // Uppercasing stores typed codes in the same form as spectrum picks, so #80ff00 is
            // saved as #80FF00.
            SetColor(text.ToUpperInvariant());
        }

        internal void OutlineCheck_Checked(object sender, RoutedEventArgs e) => SetOutline(true);
        internal void OutlineCheck_Unchecked(object sender, RoutedEventArgs e) => SetOutline(false);

        private void SetOutline(bool on)
        {
            config.ShowOutline = on;
            // When the outline is off, its settings are disabled and dimmed, but the change is
            // still committed so the preview drops the outline.
            outlineSettingsBox.IsEnabled = on;
            outlineSettingsBox.Opacity = on ? 1.0 : 0.35;
            outlineStatusHint.Text = on ? "✓ Outline Active — Custom outline color & thickness applied" : "🔒 Outline Disabled — Check \"High-Contrast Outline\" above to customize outline color & thickness";
            outlineStatusHint.Foreground = on ? Res("AccentBrush") : Res("MutedBrush");
            Commit();
        }

        internal void OutlineThickSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            config.OutlineThickness = e.NewValue;
            // One decimal is shown, for example 1.5px, unlike the whole-number readouts elsewhere.
            outlineThickVal.Text = $"{e.NewValue:0.0}px";
            Commit();
        }

        internal void DotSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            config.DotSize = e.NewValue;
            dotSizeVal.Text = $"{e.NewValue:0}px";
            Commit();
        }

        internal void DotCheck_Checked(object sender, RoutedEventArgs e) { config.ShowDot = true; Commit(); }
        internal void DotCheck_Unchecked(object sender, RoutedEventArgs e) { config.ShowDot = false; Commit(); }

        internal void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The message shows the name on the returned preset, not the raw text from nameBox.
            CrosshairPreset preset = crosshairService.SaveCurrentAsPreset(nameBox.Text);
            RefreshPresets();
            owner.ShowNotification($"💾 Loadout \"{preset.Name}\" saved.", true);
        }

        internal void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            crosshairService.Toggle();
            // The status is redrawn from config.IsVisible after Toggle runs.
            ShowOverlayStatus();
        }

        /// <summary>
        /// The method is async void because it is an event handler; an exception after the await
        /// cannot be caught by the caller.
        /// </summary>
        internal async void DestroyButton_Click(object sender, RoutedEventArgs e)
        {
            crosshairService.FullyDisable();
            // The flag is set and saved before the hook state is checked again, so the check runs
            // after the setting is stored.
            owner.appSettings.EnableCrosshairOverlay = false;
            await owner.appSettings.SaveAsync();
            MacroExecutionService.Instance.EnsureHookStatePublic();
            owner.ShowNotification("➕ Crosshair closed (0% GPU).", true);
            ShowOverlayStatus();
        }

        /// <summary>
        /// Restyles the header dot, text and toggle button from config.IsVisible, as the page build
        /// does.
        /// </summary>
        private void ShowOverlayStatus()
        {
            // Read once, so every styled part below follows the same visibility value.
            bool visible = config.IsVisible;
            statusDot.Fill = visible ? Res("AccentBrush") : Res("MutedBrush");
            statusIndicator.Text = visible ? "LIVE HARDWARE OVERLAY ACTIVE (Click-Through)" : "OVERLAY STANDBY / HIDDEN";
            statusIndicator.Foreground = visible ? Res("AccentBrush") : Res("TextSecondaryBrush");
            toggleBtn.Content = visible ? "Hide Overlay (F10)" : "⚡ Show Overlay (F10)";
            toggleBtn.Background = visible ? Res("SidebarBrush") : Res("AccentBrush");
            toggleBtn.Foreground = visible ? Res("TextPrimaryBrush") : Brushes.Black;
        }
    }

    private sealed partial class StyleOption
    {
        internal void StyleButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes the chosen style, then restyles every style button.
            parent.config.Style = styleKey;
            foreach ((string key, Button button) in parent.styleButtons)
            {
                // Keys are compared ignoring case, so "Cross" matches "cross".
                bool selected = key.Equals(styleKey, StringComparison.OrdinalIgnoreCase);
                button.Background = (Brush)parent.owner.FindResource(selected ? "AccentBadgeBrush" : "SidebarBrush");
                button.BorderBrush = (Brush)parent.owner.FindResource(selected ? "AccentBrush" : "CardBorderBrush");
                button.Foreground = (Brush)parent.owner.FindResource(selected ? "AccentBrush" : "TextPrimaryBrush");
                button.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
            }
            parent.Commit();
        }
    }

    private sealed partial class PaletteSwatch
    {
        /// <summary>
        /// Goes through SetColor so the hex box, the colour tile and the preview all follow the
        /// swatch.
        /// </summary>
        internal void Swatch_Click(object sender, RoutedEventArgs e) => parent.SetColor(chosenHex);
    }

    private sealed partial class OutlineSwatch
    {
        internal void OutlineSwatch_Click(object sender, RoutedEventArgs e)
        {
            // The outline colour is written directly rather than through SetColor, so the hex box
            // and the colour tile stay on the main reticle colour.
            parent.config.OutlineColorHex = chosenHex;
            foreach (Button button in parent.outlineSwatchButtons)
            {
                // The highlight is chosen by comparing button references, which marks only this
                // swatch's own button.
                bool live = button == swatchButton;
                button.BorderBrush = live ? (Brush)parent.owner.FindResource("AccentBrush") : Brushes.Gray;
                button.BorderThickness = new Thickness(live ? 2.0 : 1.0);
            }
            parent.Commit();
        }
    }
}
