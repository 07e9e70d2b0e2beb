/*
 * Builds the WPF card that shows and edits the keyboard FilterKeys settings, as part of the main
 * window class. It reads two things from FilterKeysService: whether FilterKeys is active, and the
 * current delay and rate pair. These set the initial styling and slider positions. The card,
 * status badge, label, two of the preset buttons, both sliders and both readouts are stored in
 * window fields, so members outside this method can reach them after it returns. Each call builds
 * a new set of controls and points those fields at the newest card.
 */
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Image = System.Windows.Controls.Image;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using planet_tweaks.Services;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the FilterKeys settings card. It reads the current state once, when the card is
        /// created. The border accent, the status badge and the highlighted preset button all
        /// reflect that snapshot. The card's parts are kept in fields, so the preset and apply
        /// handlers restyle it in place through UpdateFilterKeysOrbState.
        /// </summary>
        private Border CreateFilterKeysCard()
        {
            // This single read decides every isActive-based brush and text below. Nothing here
            // subscribes to later changes, so the styling stays as built until something restyles
            // the stored parts.
            bool isActive = FilterKeysService.IsFilterKeysActive();

            // Kept in a field as well as returned, so the same Border the caller places in the
            // window is the one later restyled. FindResource throws if a key such as PanelBrush is
            // missing from the resource lookup chain.
            filterKeysCard = new Border
            {
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(16),
                Padding = new Thickness(24, 20, 24, 20),
                Margin = new Thickness(0, 0, 0, 16)
            };

            var stack = new StackPanel();

            // Header Row
            var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            // The star column takes all width the badge does not need, so the wrapping description
            // fills the row. The Auto column sizes to the badge's own text.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titlePanel = new StackPanel();
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            titleRow.Children.Add(new TextBlock
            {
                Text = "FilterKeys Pro",
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("TextPrimaryBrush")
            });

            // This accent badge is static and looks the same whether FilterKeys is active or not.
            // Only the status badge below changes with the state.
            var lowBadge = new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1.5, 6, 1.5),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = "ZERO INPUT DELAY",
                    FontSize = 9,
                    FontWeight = FontWeights.Bold,
                    Foreground = (Brush)FindResource("AccentBrush")
                }
            };
            titleRow.Children.Add(lowBadge);
            titlePanel.Children.Add(titleRow);

            // Wrapping works because this text sits in the star column, which has a bounded width.
            // In the Auto column it would keep growing instead of breaking lines.
            titlePanel.Children.Add(new TextBlock
            {
                Text = "Calibrate Windows internal keyboard auto-repeat delay and repeat rate with 0ms bounce time for instantaneous building, editing, and strafe tapping.",
                TextWrapping = TextWrapping.Wrap,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                FontSize = 11.5,
                Margin = new Thickness(0, 2, 0, 0)
            });
            Grid.SetColumn(titlePanel, 0);
            headerGrid.Children.Add(titlePanel);

            // Status Badge
            // The badge keeps a reference to its TextBlock through filterKeysStatusLabel. This is the only
            // handle to the label text after construction.
            filterKeysStatusBadge = new Border
            {
                Background = isActive ? new SolidColorBrush(Color.FromArgb(40, 16, 185, 129)) : new SolidColorBrush(Color.FromArgb(40, 156, 163, 175)),
                BorderBrush = isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 6, 12, 6),
                VerticalAlignment = VerticalAlignment.Center,
                Child = (filterKeysStatusLabel = new TextBlock
                {
                    Text = isActive ? "● PRO GAMING ACTIVE" : "○ STOCK (FLAGS 122)",
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Foreground = isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush")
                })
            };
            // Column 1 is the Auto column, so the badge keeps its natural width and stays
            // right-aligned beside the title.
            Grid.SetColumn(filterKeysStatusBadge, 1);
            headerGrid.Children.Add(filterKeysStatusBadge);

            stack.Children.Add(headerGrid);

            // Separator
            stack.Children.Add(new Border { Height = 1, Background = (Brush)FindResource("CardBorderBrush"), Margin = new Thickness(0, 0, 0, 14) });

            // One-Click Presets
            stack.Children.Add(new TextBlock { Text = "Calibration Presets", FontSize = 13, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 10) });

            // A WrapPanel lets the three preset buttons flow onto another line when the card is
            // narrow. The 10 right and 8 bottom margins on each button space them both across and
            // down.
            var presetsPanel = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };

            // Highlighting depends only on isActive. When active, Competitive gets the accent
            // background and black text, whatever delay and rate are actually set.
            compBtn = new Button
            {
                Content = "⚡ Competitive (150ms / 25ms)",
                Background = isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = isActive ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(16, 8, 16, 8),
                Margin = new Thickness(0, 0, 10, 8),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // Ultra Turbo is kept in a local, not a field, and is always built with the plain
            // sidebar style. So it is never the highlighted preset when the card is first created.
            var turboBtn = new Button
            {
                Content = "🔥 Ultra Turbo (80ms / 15ms)",
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("TextPrimaryBrush"),
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(16, 8, 16, 8),
                Margin = new Thickness(0, 0, 10, 8),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // The highlight condition is the inverse of compBtn's. Exactly one of Competitive and
            // OFF starts accented: Competitive when active, OFF when not.
            filterKeysDisableBtn = new Button
            {
                Content = "🛡️ Turn FilterKeys OFF (Stock 1:1)",
                Background = !isActive ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                Foreground = !isActive ? Brushes.Black : (Brush)FindResource("TextPrimaryBrush"),
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(16, 8, 16, 8),
                Margin = new Thickness(0, 0, 10, 8),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            presetsPanel.Children.Add(compBtn);
            presetsPanel.Children.Add(turboBtn);
            presetsPanel.Children.Add(filterKeysDisableBtn);
            stack.Children.Add(presetsPanel);

            // Custom Sliders box
            var customBox = new Border
            {
                Background = (Brush)FindResource("SidebarBrush"),
                BorderBrush = (Brush)FindResource("CardBorderBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18, 14, 18, 14),
                Margin = new Thickness(0, 0, 0, 12)
            };

            var customStack = new StackPanel();

            // This is a second service read, separate from IsFilterKeysActive above. Item1 is used
            // as the repeat delay and Item2 as the repeat rate.
            var current = FilterKeysService.GetCurrentSettings();
            int initDelay = current.Item1;
            int initRate = current.Item2;

            // If initial mapping is > 500, cap to our custom max to prevent jumping
            if (initDelay > 500) initDelay = 150;
            // The delay and rate read back from FilterKeysService are clamped before they reach
            // the sliders. A delay above 500 falls back to the 150 ms Competitive value, and a
            // rate above 100 falls back to 25 ms. Values between the slider maximum and these
            // thresholds (401–500 delay, 81–100 rate), or below the minimum, are not replaced
            // here. The Slider clamps those to its own range, and the readouts show the slider's
            // value, so what is shown is what Apply writes.
            if (initRate > 100) initRate = 25;

            // DELAY SLIDER ROW
            var delayRow = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            // The fixed 140 and 70 widths are repeated in the rate row, so both sliders start and
            // end at the same x positions and line up.
            delayRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            delayRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            delayRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });

            var delayLabel = new TextBlock { Text = "Repeat Delay:", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center };
            
            // The initializer sets Minimum and Maximum before Value. So initDelay is coerced into
            // 20–400, and 450 becomes 400.
            delaySlider = new Slider
            {
                Minimum = 20,
                Maximum = 400, // Shorten overkill limit to 400ms
                Value = initDelay,
                SmallChange = 10,
                LargeChange = 25,
                TickFrequency = 10,
                IsSnapToTickEnabled = true,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The text comes from delaySlider.Value, not initDelay, so it shows the coerced
            // number. The F0 format drops decimals, so a value such as 152.6 would display as "153
            // ms".
            delayReadout = new TextBlock
            {
                Text = $"{delaySlider.Value:F0} ms",
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush"),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The handler is attached after Value is set in the initializer, so the initial value
            // does not raise it. That is why the readout text is filled in directly above.
            delaySlider.ValueChanged += (s, e) =>
            {
                // The null check can never fail. The readout field is assigned before the handler
                // is attached.
                if (delayReadout != null)
                    delayReadout.Text = $"{e.NewValue:F0} ms";
            };

            Grid.SetColumn(delayLabel, 0);
            // The slider goes in the star column, so it stretches to whatever width is left
            // between the fixed label and readout columns.
            Grid.SetColumn(delaySlider, 1);
            Grid.SetColumn(delayReadout, 2);
            delayRow.Children.Add(delayLabel);
            delayRow.Children.Add(delaySlider);
            delayRow.Children.Add(delayReadout);
            customStack.Children.Add(delayRow);

            // RATE SLIDER ROW
            var rateRow = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            rateRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            rateRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rateRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });

            var rateLabel = new TextBlock { Text = "Repeat Rate:", FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center };

            // The rate range is 2 to 80 in steps of 1, versus 20 to 400 in steps of 10 for delay.
            // A read-back rate of 90 is not replaced by the fallback, so the slider coerces it to
            // 80.
            rateSlider = new Slider
            {
                Minimum = 2,
                Maximum = 80, // Shortened to 80ms overkill limit
                Value = initRate,
                SmallChange = 1,
                LargeChange = 5,
                TickFrequency = 1,
                IsSnapToTickEnabled = true,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Like the delay readout, this starts from the slider's coerced value, so it matches
            // what Apply would send rather than the raw service value.
            rateReadout = new TextBlock
            {
                Text = $"{rateSlider.Value:F0} ms",
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush"),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The same pattern as the delay slider: it fires only on later changes, updating the
            // readout as the thumb moves.
            rateSlider.ValueChanged += (s, e) =>
            {
                if (rateReadout != null)
                    rateReadout.Text = $"{e.NewValue:F0} ms";
            };

            // The same three-column layout as the delay row, so labels, tracks and readouts align
            // vertically.
            Grid.SetColumn(rateLabel, 0);
            Grid.SetColumn(rateSlider, 1);
            Grid.SetColumn(rateReadout, 2);
            rateRow.Children.Add(rateLabel);
            rateRow.Children.Add(rateSlider);
            rateRow.Children.Add(rateReadout);
            customStack.Children.Add(rateRow);

            // Custom Apply button
            var applyCustomBtn = new Button
            {
                Content = "💾 Apply Custom Calibration",
                Background = (Brush)FindResource("PanelBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                Foreground = (Brush)FindResource("AccentBrush"),
                FontWeight = FontWeights.Bold,
                FontSize = 11.5,
                Padding = new Thickness(16, 7, 16, 7),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The click is forwarded to FilterKeysApplyBtn_Click with this button as sender and
            // the original event args. That member receives applyCustomBtn, not a named preset
            // button.
            applyCustomBtn.Click += (s, e) =>
            {
                // Both slider fields are never null once assigned. The cast to
                // int truncates, but snapping keeps the values whole. For example, the delay lands
                // on 20, 30 … 400 and the rate on 2 … 80.
                if (delaySlider != null && rateSlider != null)
                    FilterKeysApplyBtn_Click(s, e);
            };
            // The apply button sits inside the custom box, under both sliders, so it visually
            // belongs to the slider values rather than to the presets.
            customStack.Children.Add(applyCustomBtn);

            // Border holds a single Child, so the sliders and apply button are grouped in
            // customStack and set as that one child.
            customBox.Child = customStack;
            stack.Children.Add(customBox);

            // Register Click events
            compBtn.Click += FilterKeysCompBtn_Click;
            // Handlers are attached once per build. Rebuilding the card attaches them to the new
            // buttons, and the old buttons keep theirs but are no longer referenced by the fields.
            turboBtn.Click += FilterKeysUltraBtn_Click;
            filterKeysDisableBtn.Click += FilterKeysDisableBtn_Click;

            // This label is added last, after the custom box, so it appears at the bottom of the
            // card below the sliders.
            var infoLabel = new TextBlock
            {
                Text = "💡 Pro Tip: FilterKeys modifies the kernel keyboard response buffer directly. Using 'Turn FilterKeys OFF' sets Windows stock flags 122 for permanent 1:1 persistence across all reboots.",
                Foreground = (Brush)FindResource("AccentBrush"),
                FontSize = 11.5,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 4, 0, 0)
            };
            stack.Children.Add(infoLabel);

            // The card is complete only once the whole stack is set as its child. The caller still
            // has to insert the returned Border into the window for it to appear.
            filterKeysCard.Child = stack;
            return filterKeysCard;
        }
    }
}
