using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using planet_tweaks.Infrastructure;

namespace planet_tweaks;

/// <summary>
/// The Logs page (every toast since start) and the Spec Switcher page.
/// </summary>
public partial class MainWindow
{
    // Every message ShowNotification reported since start, shown on the Logs page.
    private List<string> _activityLog = new();

    private Task RenderLogsAsync()
    {
        ContentPanel.Children.Clear();
        SectionSummary.Text = $"{_activityLog.Count} log line(s)";

        var actions = new WrapPanel();
        var copyBtn = CreateSystemPageButton("📋 Copy All", new Thickness(0, 0, 8, 0));
        copyBtn.Click += (_, _) =>
        {
            Clipboard.SetText(string.Join(Environment.NewLine, _activityLog));
            ShowNotification($"📋 Copied {_activityLog.Count} log line(s)");
        };
        actions.Children.Add(copyBtn);
        var clearBtn = CreateSystemPageButton("🧹 Clear", new Thickness(0));
        clearBtn.Click += async (_, _) =>
        {
            _activityLog.Clear();
            await RenderLogsAsync();
        };
        actions.Children.Add(clearBtn);
        ContentPanel.Children.Add(CreateSystemPageCard("📜  Activity since start", actions));

        if (_activityLog.Count == 0)
        {
            ContentPanel.Children.Add(CreateSystemPageCard("No activity yet", new TextBlock
            {
                Text = "Messages the app reports appear here.", FontSize = 12, Foreground = (Brush)FindResource("MutedBrush")
            }));
            return Task.CompletedTask;
        }

        // MonoFont is a TextBlock style, which a TextBox cannot take, so only its font is used.
        var mono = ((Style)FindResource("MonoFont")).Setters.OfType<Setter>().First(s => s.Property == TextBlock.FontFamilyProperty).Value;
        ContentPanel.Children.Add(CreateSystemPageCard("Log", new TextBox
        {
            Text = string.Join(Environment.NewLine, _activityLog), IsReadOnly = true, TextWrapping = TextWrapping.Wrap,
            FontFamily = (FontFamily)mono, FontSize = 11.5, Background = (Brush)FindResource("InputBg"),
            Foreground = (Brush)FindResource("TextPrimaryBrush"), BorderBrush = (Brush)FindResource("CardBorderBrush"),
            Padding = new Thickness(8)
        }));
        return Task.CompletedTask;
    }

    private Task RenderSpecSwitcherAsync()
    {
        ContentPanel.Children.Clear();
        SectionSummary.Text = appSettings.SpecSpoofEnabled ? "Spoof active" : "Stock specs";
        var specs = new SpecSwitcherService(new RegistryStore());
        var s = appSettings;
        bool captured = !string.IsNullOrWhiteSpace(s.OriginalCpuName) || s.OriginalCpuMhz > 0 || !string.IsNullOrWhiteSpace(s.OriginalGpuName)
            || !string.IsNullOrWhiteSpace(s.OriginalManufacturer) || !string.IsNullOrWhiteSpace(s.OriginalModel);
        var detected = captured
            ? new SpecValues(s.OriginalCpuName, s.OriginalCpuMhz, s.OriginalGpuName, s.OriginalManufacturer, s.OriginalModel)
            : specs.ReadLive();

        // Both cards lay out label / value rows in two columns.
        Grid NewRows()
        {
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            return g;
        }
        void AddRow(Grid g, string label, UIElement value)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock
            {
                Text = label, FontSize = 12, Foreground = (Brush)FindResource("TextSecondaryBrush"),
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 3, 8, 3)
            };
            Grid.SetRow(text, g.RowDefinitions.Count - 1);
            Grid.SetRow(value, g.RowDefinitions.Count - 1);
            Grid.SetColumn(value, 1);
            g.Children.Add(text);
            g.Children.Add(value);
        }
        TextBlock Value(string v) => new()
        {
            Text = string.IsNullOrWhiteSpace(v) ? "—" : v, FontSize = 12, Foreground = (Brush)FindResource("TextPrimaryBrush"),
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 3)
        };
        TextBox Input(string v) => new()
        {
            Text = v, Padding = new Thickness(8, 4, 8, 4), Margin = new Thickness(0, 3, 0, 3),
            Background = (Brush)FindResource("InputBg"), Foreground = (Brush)FindResource("TextPrimaryBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"), CaretBrush = (Brush)FindResource("TextPrimaryBrush")
        };

        var detectedRows = NewRows();
        AddRow(detectedRows, "CPU", Value(detected.CpuName));
        AddRow(detectedRows, "CPU MHz", Value(detected.CpuMhz > 0 ? detected.CpuMhz.ToString() : ""));
        AddRow(detectedRows, "GPU", Value(detected.GpuName));
        AddRow(detectedRows, "Manufacturer", Value(detected.Manufacturer));
        AddRow(detectedRows, "Model", Value(detected.Model));
        ContentPanel.Children.Add(CreateSystemPageCard("🖥️  Detected hardware", detectedRows));

        var spoofPanel = new StackPanel();
        var spoofRows = NewRows();
        var cpuBox = Input(s.SpoofedCpuName);
        var mhzBox = Input(s.SpoofedCpuMhz > 0 ? s.SpoofedCpuMhz.ToString() : "");
        var gpuBox = Input(s.SpoofedGpuName);
        var makerBox = Input(s.SpoofedManufacturer);
        var modelBox = Input(s.SpoofedModel);
        AddRow(spoofRows, "CPU", cpuBox);
        AddRow(spoofRows, "CPU MHz", mhzBox);
        AddRow(spoofRows, "GPU", gpuBox);
        AddRow(spoofRows, "Manufacturer", makerBox);
        AddRow(spoofRows, "Model", modelBox);
        spoofPanel.Children.Add(spoofRows);

        var reapply = new CheckBox
        {
            Content = "Re-apply at Windows start", IsChecked = s.AutoReapplySpecsOnStartup,
            Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 10, 0, 10)
        };
        reapply.Click += async (_, _) =>
        {
            s.AutoReapplySpecsOnStartup = reapply.IsChecked == true;
            await s.SaveAsync();
        };
        spoofPanel.Children.Add(reapply);

        var buttons = new WrapPanel();
        var applyBtn = CreateSystemPageButton("⚡ Apply Spoofed Specs", new Thickness(0, 0, 8, 0));
        applyBtn.Click += async (_, _) =>
        {
            s.SpoofedCpuName = cpuBox.Text.Trim();
            s.SpoofedCpuMhz = int.TryParse(mhzBox.Text.Trim(), out var mhz) ? mhz : 0;
            s.SpoofedGpuName = gpuBox.Text.Trim();
            s.SpoofedManufacturer = makerBox.Text.Trim();
            s.SpoofedModel = modelBox.Text.Trim();
            // HKLM needs elevation; a refused write is reported and nothing is saved.
            try { specs.Apply(s); }
            catch (Exception ex) { ShowNotification($"Could not write the specs: {ex.Message}", false); return; }
            await s.SaveAsync();
            ShowNotification("⚡ Spoofed specs applied");
            await RenderSpecSwitcherAsync();
        };
        buttons.Children.Add(applyBtn);
        var restoreBtn = CreateSystemPageButton("↩️ Restore Original Specs", new Thickness(0));
        restoreBtn.IsEnabled = captured;
        restoreBtn.Click += async (_, _) =>
        {
            try { specs.Restore(s); }
            catch (Exception ex) { ShowNotification($"Could not restore the specs: {ex.Message}", false); return; }
            await s.SaveAsync();
            ShowNotification("↩️ Original specs restored");
            await RenderSpecSwitcherAsync();
        };
        buttons.Children.Add(restoreBtn);
        spoofPanel.Children.Add(buttons);
        ContentPanel.Children.Add(CreateSystemPageCard("🎭  Spoofed specs", spoofPanel));

        return Task.CompletedTask;
    }
}
