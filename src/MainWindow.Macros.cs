using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using planet_tweaks.Domain;

namespace planet_tweaks;

public partial class MainWindow
{
    // The tester card while it is shown on the Macros page.
    private Border? macroTesterCard;

    /// <summary>
    /// A page card: title and description (each left out when empty) and a body the caller fills;
    /// an accent card has the accent border.
    /// </summary>
    private Border CreateMacroPageCard(string title, string description, out StackPanel body, bool accent = false)
    {
        body = new StackPanel();
        if (!string.IsNullOrEmpty(title))
        {
            body.Children.Add(new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        }
        if (!string.IsNullOrEmpty(description))
        {
            body.Children.Add(new TextBlock { Text = description, FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 2, 0, 10) });
        }
        return new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = accent ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1.5),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(22, 18, 22, 18),
            Margin = new Thickness(0, 0, 0, 14),
            Child = body
        };
    }

    private StackPanel CreateMacroField(string label, UIElement input)
    {
        var field = new StackPanel { Margin = new Thickness(0, 0, 12, 8) };
        field.Children.Add(new TextBlock { Text = label, FontSize = 9.5, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(0, 0, 0, 3) });
        field.Children.Add(input);
        return field;
    }

    private TextBox CreateMacroTextBox(string text, double width) => new TextBox
    {
        Text = text,
        Width = width,
        Padding = new Thickness(8, 4, 8, 4),
        Background = (Brush)FindResource("InputBg"),
        Foreground = (Brush)FindResource("TextPrimaryBrush"),
        BorderBrush = (Brush)FindResource("CardBorderBrush"),
        CaretBrush = (Brush)FindResource("TextPrimaryBrush")
    };

    private async Task RenderMacrosAsync()
    {
        ContentPanel.Children.Clear();
        var macros = macroManager.Macros;
        bool engineOn = appSettings.EnableMacroEngine;
        PageStatus.Text = engineOn ? "MACRO ENGINE ON" : "MACRO ENGINE OFF";
        PageCount.Text = $"{macros.Count} MACRO(S)";
        SectionSummary.Text = "Macro Studio · Activation keys · Action keys & sequences · Toggle loops";

        // Engine card: the switch and the reload button.
        var engineCard = CreateMacroPageCard("🎯 Native Macro Engine", engineOn
            ? "Enabled macros run when their activation key is pressed. Turning the engine off halts every macro and releases held keys."
            : "The engine is off: no macro runs until it is turned on.", out var engineBody);
        var engineRow = new StackPanel { Orientation = Orientation.Horizontal };
        var engineBtn = NewKeyboardButton(engineOn ? "⏻ Turn Engine Off" : "⏻ Turn Engine On");
        engineBtn.Click += async (_, _) =>
        {
            await ToggleMacroEngine_Click();
            await RenderMacrosAsync();
        };
        var reloadBtn = NewKeyboardButton("↻ Reload");
        reloadBtn.Click += ReloadMacros_Click;
        engineRow.Children.Add(engineBtn);
        engineRow.Children.Add(reloadBtn);
        engineBody.Children.Add(engineRow);
        ContentPanel.Children.Add(engineCard);

        // Add form.
        var addCard = CreateMacroPageCard("➕ New Macro", "Pick an activation key and the key it sends. Toggle mode loops until the activation key is pressed again.", out var addBody);
        var form = new WrapPanel();
        var nameBox = CreateMacroTextBox("New Macro", 160);
        var activationBox = CreateMacroTextBox("F6", 90);
        var actionBox = CreateMacroTextBox("Space", 90);
        var delayBox = CreateMacroTextBox("30", 60);
        var repeatBox = CreateMacroTextBox("10", 60);
        var toggleBox = new CheckBox { Content = "Toggle mode", Foreground = (Brush)FindResource("TextPrimaryBrush"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 14, 12, 0) };
        form.Children.Add(CreateMacroField("NAME", nameBox));
        form.Children.Add(CreateMacroField("ACTIVATION KEY", CreateKeyPickRow(activationBox)));
        form.Children.Add(CreateMacroField("ACTION KEY", CreateKeyPickRow(actionBox)));
        form.Children.Add(CreateMacroField("DELAY MS", delayBox));
        form.Children.Add(CreateMacroField("REPEAT COUNT", repeatBox));
        form.Children.Add(toggleBox);
        addBody.Children.Add(form);
        var addBtn = NewKeyboardButton("➕ Add Macro");
        addBtn.HorizontalAlignment = HorizontalAlignment.Left;
        addBtn.Click += async (_, _) =>
        {
            if (!int.TryParse(delayBox.Text.Trim(), out int delayMs) || !int.TryParse(repeatBox.Text.Trim(), out int repeatCount))
            {
                ShowNotification("Delay and repeat count must be whole numbers.", false);
                return;
            }
            macroManager.AddMacro(new MacroDefinition
            {
                Name = string.IsNullOrWhiteSpace(nameBox.Text) ? "New Macro" : nameBox.Text.Trim(),
                ActivationKey = activationBox.Text.Trim(),
                ActionKey = actionBox.Text.Trim(),
                DelayMs = delayMs,
                RepeatCount = repeatCount,
                IsToggleMode = toggleBox.IsChecked == true,
                IsEnabled = true
            });
            ShowNotification($"Macro '{nameBox.Text.Trim()}' added.", true);
            await RenderMacrosAsync();
        };
        addBody.Children.Add(addBtn);
        ContentPanel.Children.Add(addCard);

        if (macros.Count == 0)
        {
            ContentPanel.Children.Add(new TextBlock
            {
                Text = "No macros yet. Add one above: pick its activation key and the key it should send.",
                FontSize = 12,
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                Margin = new Thickness(4, 6, 0, 0)
            });
        }

        foreach (var macro in macros)
        {
            ContentPanel.Children.Add(CreateMacroRow(macro));
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// A key box of the add form with its 🎯 button, which fills the box with the next key.
    /// </summary>
    private StackPanel CreateKeyPickRow(TextBox keyBox)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        var pickBtn = NewKeyboardButton("🎯");
        pickBtn.Margin = new Thickness(4, 0, 0, 0);
        pickBtn.Click += async (_, _) =>
        {
            pickBtn.Content = "Press a key…";
            string? key = await CaptureNextInputAsync(true);
            if (key != null) keyBox.Text = key;
            pickBtn.Content = "🎯";
        };
        row.Children.Add(keyBox);
        row.Children.Add(pickBtn);
        return row;
    }

    private Border CreateMacroRow(MacroDefinition macro)
    {
        var row = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource(macro.IsEnabled ? "AccentBrush" : "CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(18, 12, 18, 12),
            Margin = new Thickness(0, 0, 0, 10)
        };
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
        titleRow.Children.Add(new TextBlock { Text = macro.Name, FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        if (macroManager.IsRunning(macro.Id))
        {
            titleRow.Children.Add(new Border
            {
                Background = (Brush)FindResource("AccentBadgeBrush"),
                BorderBrush = (Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = "RUNNING", FontSize = 9, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush") }
            });
        }
        info.Children.Add(titleRow);
        string action = macro.SequenceSteps is { Count: > 0 } ? $"{macro.SequenceSteps.Count} steps" : macro.ActionKey;
        string mode = macro.IsToggleMode ? "toggle" : $"×{macro.RepeatCount}";
        info.Children.Add(new TextBlock
        {
            Text = $"{macro.ActivationKey} ➜ {action} · {macro.DelayMs} ms · {mode}",
            FontSize = 11.5,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 3, 0, 0)
        });
        grid.Children.Add(info);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var activationBtn = NewKeyboardButton("🎯 Activation");
        activationBtn.Click += (_, _) => StartMacroKeyRecording(macro, nameof(MacroDefinition.ActivationKey), activationBtn);
        var actionBtn = NewKeyboardButton("🎯 Action");
        actionBtn.Click += (_, _) => StartMacroKeyRecording(macro, nameof(MacroDefinition.ActionKey), actionBtn);
        var deleteBtn = NewKeyboardButton("Delete");
        deleteBtn.Foreground = (Brush)FindResource("ErrorBrush");
        deleteBtn.Click += async (_, _) =>
        {
            macroManager.RemoveMacro(macro.Id);
            ShowNotification($"Macro '{macro.Name}' deleted.", true);
            await RenderMacrosAsync();
        };
        var toggle = new CheckBox
        {
            Style = (Style)FindResource("ObsidianToggleSwitch"),
            IsChecked = macro.IsEnabled,
            Cursor = Cursors.Hand,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0)
        };
        // Click comes after IsChecked has flipped, so it holds the state asked for.
        toggle.Click += (_, _) =>
        {
            macro.IsEnabled = toggle.IsChecked == true;
            macroManager.Save();
            row.BorderBrush = (Brush)FindResource(macro.IsEnabled ? "AccentBrush" : "CardBorderBrush");
        };
        actions.Children.Add(activationBtn);
        actions.Children.Add(actionBtn);
        actions.Children.Add(deleteBtn);
        actions.Children.Add(toggle);
        Grid.SetColumn(actions, 1);
        grid.Children.Add(actions);

        row.Child = grid;
        return row;
    }

    /// <summary>
    /// Waits for the next key or button and stores it as the macro's activation or action key.
    /// </summary>
    private async void StartMacroKeyRecording(MacroDefinition macro, string field, Button button)
    {
        recordingTargetMacro = macro;
        recordingTargetField = field;
        isRecording = true;
        button.Content = "Press a key…";
        string? key;
        try
        {
            key = await CaptureNextInputAsync(true);
        }
        finally
        {
            recordingTargetMacro = null;
            recordingTargetField = null;
            isRecording = false;
        }
        if (key != null)
        {
            if (field == nameof(MacroDefinition.ActivationKey)) macro.ActivationKey = key;
            else macro.ActionKey = key;
            macroManager.Save();
        }
        // Redrawn only while the Macros page is still shown (its top-bar button is visible only
        // there).
        if (MacroTesterTopBtn.Visibility == Visibility.Visible) await RenderMacrosAsync();
    }

    /// <summary>
    /// Shows or removes the Macro Tester card at the top of the page: every key and mouse event
    /// inside its box, newest first, with the time since the previous event.
    /// </summary>
    private void MacroTesterTopBtn_Click(object sender, RoutedEventArgs e)
    {
        if (macroTesterCard != null && ContentPanel.Children.Contains(macroTesterCard))
        {
            ContentPanel.Children.Remove(macroTesterCard);
            macroTesterCard = null;
            return;
        }

        macroTesterCard = CreateMacroPageCard("🎯 Macro Tester", "Click the box, then press your macro's activation key: every key and click it sends is listed with the time since the previous one.", out var body);
        var log = new TextBlock { FontSize = 12, Foreground = (Brush)FindResource("TextPrimaryBrush"), Text = "Waiting for input…" };
        log.Style = (Style)FindResource("MonoFont");
        var box = new Border
        {
            Focusable = true,
            Height = 220,
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8),
            Cursor = Cursors.Hand,
            Child = log
        };
        var lines = new List<string>();
        var sinceLast = new Stopwatch();
        void AddLine(string input, bool isDown)
        {
            double ms = sinceLast.IsRunning ? sinceLast.Elapsed.TotalMilliseconds : 0;
            sinceLast.Restart();
            lines.Insert(0, $"+{ms:0.0} ms  {input} {(isDown ? "↓" : "↑")}");
            if (lines.Count > 30) lines.RemoveAt(lines.Count - 1);
            log.Text = string.Join("\n", lines);
        }
        static string KeyName(KeyEventArgs ev) => (ev.Key == Key.System ? ev.SystemKey : ev.Key).ToString();
        box.PreviewKeyDown += (_, ev) => { ev.Handled = true; AddLine(KeyName(ev), true); };
        box.PreviewKeyUp += (_, ev) => { ev.Handled = true; AddLine(KeyName(ev), false); };
        box.PreviewMouseDown += (_, ev) => { ev.Handled = true; box.Focus(); AddLine(ev.ChangedButton.ToString(), true); };
        box.PreviewMouseUp += (_, ev) => { ev.Handled = true; AddLine(ev.ChangedButton.ToString(), false); };
        body.Children.Add(box);

        var clearBtn = NewKeyboardButton("Clear");
        clearBtn.HorizontalAlignment = HorizontalAlignment.Left;
        clearBtn.Margin = new Thickness(0, 8, 0, 0);
        clearBtn.Click += (_, _) =>
        {
            lines.Clear();
            sinceLast.Reset();
            log.Text = "Waiting for input…";
        };
        body.Children.Add(clearBtn);

        ContentPanel.Children.Insert(0, macroTesterCard);
        box.Focus();
    }
}
