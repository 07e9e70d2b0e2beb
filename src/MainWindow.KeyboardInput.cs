/*
 * Builds the keyboard pages inside the main window: a remap manager, a helper that waits for one
 * physical input, binding and handling of a panic key, start-up of the input services, and a live
 * rollover tester with a reversible fix. The remap page is rebuilt from KeyboardManagerService
 * state on each render, and most of its handlers call one service method and then render the whole
 * page again instead of patching controls. Key capture and the panic handler both listen on
 * FastInputService.KeyInputEvent. Capture raises FastInputService.IsRecordingKey, which the panic
 * handler checks, so pressing a key to bind it does not fire the panic action. Whenever a flag or
 * subscription that matters to the hooks changes,
 * MacroExecutionService.Instance.EnsureHookStatePublic is called afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Keyboard input pages: the Keyboard Manager, key capture, the panic key, the start-up of the
/// input services and the anti-ghosting rollover tester.
/// </summary>
public partial class MainWindow
{
    // FilterKeys card parts, set by CreateFilterKeysCard and restyled by the FilterKeys handlers.
    private Border filterKeysCard = null!;
    private Border filterKeysStatusBadge = null!;
    private TextBlock filterKeysStatusLabel = null!;
    private TextBlock delayReadout = null!;
    private TextBlock rateReadout = null!;
    private Button compBtn = null!;
    private Button filterKeysDisableBtn = null!;
    private Slider delaySlider = null!;
    private Slider rateSlider = null!;

    /// <summary>
    /// Each Id goes to ApplyPresetAsync. Each Label is both the preset button's text and the text
    /// of its notification. Array order is button order.
    /// </summary>
    private static readonly (string Id, string Label)[] RemapPresets =
    {
        ("caps_to_f", "⚡ CapsLock ➜ F"), ("caps_to_e", "⚡ CapsLock ➜ E"), ("tab_to_v", "🧱 Tab ➜ V"),
        ("rightalt_to_c", "🧱 Right Alt ➜ C"), ("media_play_pause", "⏯ F8 ➜ Play/Pause"),
        ("media_next", "⏭ F9 ➜ Next Track"), ("media_prev", "⏮ F7 ➜ Previous Track")
    };

    /// <summary>
    /// These fill the editable "To" combo box. The add handler reads toBox.Text rather than the
    /// selected item, so a typed name that is not in this list is passed on as well.
    /// </summary>
    private static readonly string[] RemapTargets =
    {
        "F", "E", "V", "C", "Space", "Enter", "LShift", "LCtrl", "Ctrl+Shift+S", "XButton1", "XButton2",
        "MediaPlayPause", "MediaNextTrack", "MediaPrevTrack", "VolumeUp", "VolumeDown", "VolumeMute", "Disable"
    };

    /// <summary>
    /// Clears ContentPanel and builds the page again from the service: status card, add form,
    /// presets, one card per remap, and the FilterKeys card last. The page is redrawn after each
    /// change.
    /// </summary>
    private async Task RenderKeyboardManagerAsync()
    {
        ContentPanel.Children.Clear();
        var kms = KeyboardManagerService.Instance;
        // One snapshot of the entries is taken, so the header count and the rows drawn below come
        // from the same list.
        var entries = kms.RemapEntries.ToList();
        PageStatus.Text = kms.IsEnabled ? "REMAPPER ON" : "REMAPPER OFF";
        PageCount.Text = $"{entries.Count} remap(s)";
        SectionSummary.Text = "Hook remaps act at once · Kernel remaps write the Scancode Map and act after a restart · FilterKeys calibration";

        // Status and master switch
        var statusCard = CreateMacroPageCard("", "", out var statusBody, kms.IsEnabled);
        // Column 0 stretches for the status text. Column 1 sizes to the master switch, which is
        // placed there below.
        var statusGrid = new Grid();
        statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var statusStack = new StackPanel();
        statusStack.Children.Add(new TextBlock
        {
            Text = $"⌨️ Key Remapper: {(kms.IsEnabled ? "ON" : "OFF")}  ·  {kms.ActiveRemapCount} active hook source(s)",
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Foreground = kms.IsEnabled ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("TextPrimaryBrush")
        });
        statusStack.Children.Add(new TextBlock
        {
            Text = kms.HasKernelRemaps
                ? "🧬 A kernel Scancode Map is in the registry; kernel changes take effect after a restart."
                : "No kernel Scancode Map in the registry.",
            FontSize = 11.5,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 4, 0, 0)
        });
        statusGrid.Children.Add(statusStack);
        var masterSwitch = new CheckBox
        {
            Style = (Style)FindResource("ObsidianToggleSwitch"),
            IsChecked = kms.IsEnabled,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // kms.IsEnabled is read when the click happens, not when the page was built. The page is
        // then rebuilt, so the label, the card highlight and the switch all show the service's
        // state and not the CheckBox's own toggled value.
        masterSwitch.Click += async (_, _) =>
        {
            await KeyRemapper_Click(kms.IsEnabled);
            await RenderKeyboardManagerAsync();
        };
        Grid.SetColumn(masterSwitch, 1);
        statusGrid.Children.Add(masterSwitch);
        statusBody.Children.Add(statusGrid);
        ContentPanel.Children.Add(statusCard);

        // Add form
        var addCard = CreateMacroPageCard("", "", out var addStack);
        addStack.Children.Add(new TextBlock { Text = "Add Remap", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 0, 0, 10) });
        var formRow = new WrapPanel();
        var fromBox = new TextBox { Width = 140, Padding = new Thickness(6, 4, 6, 4), VerticalContentAlignment = VerticalAlignment.Center, ToolTip = "Key or mouse button to remap" };
        var recordBtn = new Button { Content = "🎯", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(4, 0, 10, 6), ToolTip = "Press the key or button to remap (Escape cancels)", Cursor = System.Windows.Input.Cursors.Hand };
        // The button stays disabled while a capture is pending, so a second click cannot start a
        // second capture. Escape yields null, which becomes an empty From box; the add handler
        // then refuses it as empty.
        recordBtn.Click += async (_, _) =>
        {
            recordBtn.IsEnabled = false;
            fromBox.Text = "[Press a key…]";
            // A left click is accepted here, so a mouse button can be the remap source.
            fromBox.Text = await CaptureNextInputAsync(true) ?? string.Empty;
            recordBtn.IsEnabled = true;
        };
        var toBox = new ComboBox { Width = 170, IsEditable = true, ItemsSource = RemapTargets, Text = "F", Margin = new Thickness(0, 0, 10, 6) };
        var modeBox = new ComboBox { Width = 170, ItemsSource = new[] { "Hook (instant)", "Kernel (after restart)" }, SelectedIndex = 0, Margin = new Thickness(0, 0, 10, 6) };
        var addBtn = new Button
        {
            Content = "➕ Add Remap",
            Background = (Brush)FindResource("AccentBrush"),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(14, 6, 14, 6),
            Margin = new Thickness(0, 0, 0, 6),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        addBtn.Click += async (_, _) =>
        {
            // Both fields are trimmed, so a box holding only spaces counts as empty.
            string from = fromBox.Text.Trim();
            string to = toBox.Text.Trim();
            // If Add is clicked while a capture is still waiting, the box still shows the
            // placeholder. This check keeps that text from being saved as a key name.
            if (from.Length == 0 || to.Length == 0 || from == "[Press a key…]")
            {
                ShowNotification("Pick the key to remap and its target first.", false);
                return;
            }
            // Index 1 is "Kernel (after restart)". Any other index, including -1, selects Hook.
            var mode = modeBox.SelectedIndex == 1 ? RemapMode.Kernel : RemapMode.Hook;
            // Both sides must pass CanKernelRemap. If either one fails, nothing is written and the
            // form keeps its values for a switch to Hook mode.
            if (mode == RemapMode.Kernel && !(KeyboardManagerService.CanKernelRemap(from) && KeyboardManagerService.CanKernelRemap(to)))
            {
                ShowNotification("Kernel remaps take plain keys only (no combos, media keys or mouse buttons). Use Hook mode.", false);
                return;
            }
            // The description is passed as an empty string.
            await kms.AddRemapAsync(from, to, "", mode);
            // The service reads the Scancode Map back after writing it (directly or through the
            // elevated reg.exe), so an empty map means neither write took.
            if (mode == RemapMode.Kernel && !kms.HasKernelRemaps)
                ShowNotification($"{from} ➜ {to} was not written to the Scancode Map: administrator rights are needed.", false);
            else
                ShowNotification(mode == RemapMode.Kernel ? $"🧬 {from} ➜ {to} written to the Scancode Map; restart to apply." : $"⌨️ {from} ➜ {to} active.", true);
            // Rendering again shows the new row, updates the count, and makes the Undo button
            // appear if the service now reports one.
            await RenderKeyboardManagerAsync();
        };
        formRow.Children.Add(new TextBlock { Text = "From:", VerticalAlignment = VerticalAlignment.Center, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 0, 6, 6) });
        formRow.Children.Add(fromBox);
        formRow.Children.Add(recordBtn);
        formRow.Children.Add(new TextBlock { Text = "To:", VerticalAlignment = VerticalAlignment.Center, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 0, 6, 6) });
        formRow.Children.Add(toBox);
        formRow.Children.Add(modeBox);
        formRow.Children.Add(addBtn);
        addStack.Children.Add(formRow);

        // Presets, undo and clear
        addStack.Children.Add(new TextBlock { Text = "Presets", FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = (Brush)FindResource("TextPrimaryBrush"), Margin = new Thickness(0, 10, 0, 6) });
        var presetRow = new WrapPanel();
        // The foreach variables are fresh for each pass, so each button's lambda keeps its own id
        // and label.
        foreach (var (id, label) in RemapPresets)
        {
            var presetBtn = NewKeyboardButton(label);
            // The mode box is read at click time, so changing it after the page is drawn still
            // applies.
            presetBtn.Click += async (_, _) =>
            {
                // Media presets stay hook remaps whatever mode is picked.
                await kms.ApplyPresetAsync(id, modeBox.SelectedIndex == 1 ? RemapMode.Kernel : RemapMode.Hook);
                ShowNotification($"⌨️ Preset applied: {label}", true);
                await RenderKeyboardManagerAsync();
            };
            presetRow.Children.Add(presetBtn);
        }
        // Undo is drawn only when CanUndo is true. Each change re-renders the page, so the button
        // appears and disappears with that state.
        if (kms.CanUndo)
        {
            var undoBtn = NewKeyboardButton("↩ Undo");
            undoBtn.Click += async (_, _) =>
            {
                bool undone = await kms.UndoLastActionAsync();
                // The success style follows undone, so an empty undo history shows as a failure
                // notice.
                ShowNotification(undone ? "↩ Last remap change undone." : "Nothing to undo.", undone);
                await RenderKeyboardManagerAsync();
            };
            presetRow.Children.Add(undoBtn);
        }
        var clearBtn = NewKeyboardButton("🗑 Clear All");
        clearBtn.Click += async (_, _) =>
        {
            // Clearing runs with no confirmation step, then the list is redrawn empty.
            await kms.ClearAllRemapsAsync();
            ShowNotification("🗑 All remaps cleared.", true);
            await RenderKeyboardManagerAsync();
        };
        presetRow.Children.Add(clearBtn);
        addStack.Children.Add(presetRow);
        ContentPanel.Children.Add(addCard);

        // Remap list
        if (entries.Count == 0)
        {
            // Shown only for an empty snapshot. The loop below then adds no rows.
            ContentPanel.Children.Add(new TextBlock { Text = "No remaps yet. Add one above or pick a preset.", Foreground = (Brush)FindResource("MutedBrush"), Margin = new Thickness(4, 0, 0, 16) });
        }
        foreach (var entry in entries)
        {
            // The card's highlight follows entry.IsEnabled, passed the same way as the master
            // state on the status card.
            var row = CreateMacroPageCard("", "", out var rowBody, entry.IsEnabled);
            var rowGrid = new Grid();
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var info = new StackPanel();
            info.Children.Add(new TextBlock { Text = $"{entry.OriginalKey} ➜ {entry.RemappedKey}", FontSize = 14, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
            info.Children.Add(new TextBlock { Text = entry.Description, FontSize = 11.5, Foreground = (Brush)FindResource("TextSecondaryBrush"), Margin = new Thickness(0, 2, 0, 0) });
            info.Children.Add(new TextBlock
            {
                Text = entry.Mode == RemapMode.Kernel ? "KERNEL · Scancode Map (after restart)" : "HOOK · instant",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush"),
                Margin = new Thickness(0, 3, 0, 0)
            });
            rowGrid.Children.Add(info);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            var toggle = new CheckBox
            {
                Style = (Style)FindResource("ObsidianToggleSwitch"),
                IsChecked = entry.IsEnabled,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The id is copied to a local so the toggle and delete lambdas of each row target that
            // row's entry.
            var id = entry.Id;
            toggle.Click += async (_, _) =>
            {
                // After the click, IsChecked already holds the new state. The "== true" comparison
                // maps a null state to false.
                await kms.ToggleRemapAsync(id, toggle.IsChecked == true);
                await RenderKeyboardManagerAsync();
            };
            var deleteBtn = NewKeyboardButton("Delete");
            // The shared style gives a right margin. Delete is the last control in the row, so
            // that margin is zeroed.
            deleteBtn.Margin = new Thickness(0);
            deleteBtn.Click += async (_, _) =>
            {
                await kms.RemoveRemapAsync(id);
                ShowNotification("Remap deleted.", true);
                await RenderKeyboardManagerAsync();
            };
            actions.Children.Add(toggle);
            actions.Children.Add(deleteBtn);
            Grid.SetColumn(actions, 1);
            rowGrid.Children.Add(actions);
            rowBody.Children.Add(rowGrid);
            ContentPanel.Children.Add(row);
        }

        // CreateFilterKeysCard is what sets the FilterKeys fields declared at the top of this
        // class.
        ContentPanel.Children.Add(CreateFilterKeysCard());
        // The method has no other await in its own body, so it runs to the end synchronously and
        // returns a completed task.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Shared secondary button for presets, Undo, Clear, Delete, Reset and Undo Fix. Callers change
    /// Margin or alignment afterwards where a spot needs it.
    /// </summary>
    private Button NewKeyboardButton(string label) => new()
    {
        Content = label,
        Background = (Brush)FindResource("SidebarBrush"),
        BorderBrush = (Brush)FindResource("CardBorderBrush"),
        BorderThickness = new Thickness(1),
        Foreground = (Brush)FindResource("TextPrimaryBrush"),
        FontWeight = FontWeights.SemiBold,
        FontSize = 11.5,
        Padding = new Thickness(12, 6, 12, 6),
        Margin = new Thickness(0, 0, 8, 6),
        Cursor = System.Windows.Input.Cursors.Hand
    };

    /// <summary>
    /// Waits for the next physical key or button press, with the hooks passing every key unmapped
    /// meanwhile. Escape cancels (null); a left click counts only when allowed.
    /// </summary>
    private async Task<string?> CaptureNextInputAsync(bool allowLeftClick)
    {
        // OnKey runs on the thread that raises KeyInputEvent. With RunContinuationsAsynchronously,
        // the awaiting code and the finally block are not run inline on that thread when
        // TrySetResult is called.
        var captured = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnKey(string key, bool isDown)
        {
            // Releases are ignored, so the capture takes the press itself.
            if (!isDown) return;
            // Only the first TrySetResult wins. Further presses before the handler is detached are
            // dropped.
            if (key.Equals("Escape", StringComparison.OrdinalIgnoreCase)) captured.TrySetResult(null);
            else if (allowLeftClick || !key.Equals("LButton", StringComparison.OrdinalIgnoreCase)) captured.TrySetResult(key);
        }

        // The flag is raised and the handler attached before the hooks are refreshed, so the
        // refreshed hooks see capture mode.
        FastInputService.IsRecordingKey = true;
        FastInputService.KeyInputEvent += OnKey;
        MacroExecutionService.Instance.EnsureHookStatePublic();
        try
        {
            // There is no timeout. The wait lasts until Escape or an accepted press arrives.
            return await captured.Task;
        }
        finally
        {
            // The finally block detaches the handler and lowers the flag before refreshing the
            // hooks again. This runs whether the capture gave a key or null.
            FastInputService.KeyInputEvent -= OnKey;
            FastInputService.IsRecordingKey = false;
            MacroExecutionService.Instance.EnsureHookStatePublic();
        }
    }

    /// <summary>
    /// Called without being awaited. Left clicks are refused, so clicking elsewhere in the window
    /// cannot bind the left mouse button.
    /// </summary>
    private async void StartPanicKeyRecording(TextBlock keyReadout, Button bindBtn, Border card)
    {
        keyReadout.Text = "[Press a key…]";
        bindBtn.IsEnabled = false;
        string? key = await CaptureNextInputAsync(false);
        bindBtn.IsEnabled = true;
        // Null means Escape was pressed.
        if (key == null)
        {
            // Escape keeps the binding as it was.
            bool wasAssigned = appSettings.EnablePanicKey && !string.IsNullOrWhiteSpace(appSettings.PanicKey) && !appSettings.PanicKey.Equals("None", StringComparison.OrdinalIgnoreCase);
            // wasAssigned uses the same three tests that OnPanicKeyInput applies: the key is
            // enabled, not blank, and not "None".
            SetPanicCardLook(keyReadout, bindBtn, card, wasAssigned);
            return;
        }

        // The settings are updated and saved before the card look is set, because SetPanicCardLook
        // reads appSettings.PanicKey.
        appSettings.PanicKey = key;
        appSettings.EnablePanicKey = true;
        await appSettings.SaveAsync();
        SetPanicCardLook(keyReadout, bindBtn, card, true);
        // The hooks are refreshed after EnablePanicKey turns true, so the new binding is served.
        MacroExecutionService.Instance.EnsureHookStatePublic();
        ShowNotification($"🛑 Panic key bound to [{key}].", true);
    }

    private async Task ClearPanicKeyAsync(TextBlock keyReadout, Button bindBtn, Border card)
    {
        // Both the "None" name and the false flag are set. OnPanicKeyInput rejects the key on
        // either one.
        appSettings.PanicKey = "None";
        appSettings.EnablePanicKey = false;
        await appSettings.SaveAsync();
        SetPanicCardLook(keyReadout, bindBtn, card, false);
        MacroExecutionService.Instance.EnsureHookStatePublic();
        ShowNotification("🛑 Panic key disabled.", true);
    }

    /// <summary>
    /// The same looks CreateEmergencyPanicSafetyCard builds for a bound and an unbound key.
    /// </summary>
    private void SetPanicCardLook(TextBlock keyReadout, Button bindBtn, Border card, bool isAssigned)
    {
        // The readout shows appSettings.PanicKey, so the setting must be updated before this is
        // called.
        card.BorderBrush = isAssigned ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("CardBorderBrush");
        keyReadout.Text = isAssigned ? $"[{appSettings.PanicKey}]" : "[Disabled]";
        keyReadout.Foreground = isAssigned ? (Brush)FindResource("AccentBrush") : (Brush)FindResource("MutedBrush");
        bindBtn.Content = isAssigned ? "Change Key" : "🎯 Set Panic Key";
    }

    /// <summary>
    /// Runs on the hook thread for every physical event; the bound key halts macros and releases
    /// every key the program holds down.
    /// </summary>
    private void OnPanicKeyInput(string key, bool isDown)
    {
        // The handler returns early on releases, while a capture is recording, or when the panic
        // key is off.
        if (!isDown || FastInputService.IsRecordingKey || !appSettings.EnablePanicKey) return;
        // A null setting is treated as empty. Both names go through NormalizeKeyName and are
        // compared without regard to case.
        string panicKey = FastInputService.NormalizeKeyName(appSettings.PanicKey ?? string.Empty);
        if (panicKey.Length == 0 || panicKey.Equals("None", StringComparison.OrdinalIgnoreCase) ||
            !panicKey.Equals(FastInputService.NormalizeKeyName(key), StringComparison.OrdinalIgnoreCase)) return;

        // Macros are stopped and pending delayed input is cancelled before the release calls. The
        // release calls then run, and the Snap Tap state is reset last.
        macroManager.StopAllMacros();
        FastInputService.CancelPendingDelayed();
        FastInputService.ReleaseAllSimulatedDown();
        KeyboardManagerService.Instance.ForceReleaseAllModifiers();
        FastInputService.ResetSnapTapState();
        // This runs on the hook thread, so the notification is posted to the dispatcher.
        // BeginInvoke does not block the hook callback while the UI handles it.
        Dispatcher.BeginInvoke(() => ShowNotification($"🛑 Panic key [{panicKey}]: macros halted, keys released.", true));
    }

    /// <summary>
    /// Once from window start-up: restores Snap Tap, loads the remaps, arms the panic key and
    /// starts whichever hooks are needed.
    /// </summary>
    private async Task InitializeKeyboardInputAsync()
    {
        // Snap Tap is restored before the remaps load and before any hook is started.
        SnapTapService.Instance.Initialize();
        // The remaps load before anything can save them, so a save never writes an empty list.
        await KeyboardManagerService.Instance.InitializeAsync();
        // The flag keeps repeated calls from attaching OnPanicKeyInput twice, which would run the
        // panic steps twice per press.
        if (!_panicToastSubscribed)
        {
            FastInputService.KeyInputEvent += OnPanicKeyInput;
            _panicToastSubscribed = true;
        }
        // The hooks are refreshed once, after the remaps are loaded and the panic handler is
        // attached.
        MacroExecutionService.Instance.EnsureHookStatePublic();
    }

    private void RenderRandomAntiGhostingView()
    {
        // Unlike the remap page, this view adds to ContentPanel without clearing it first.
        ContentPanel.Children.Add(CreateRandomBackHeader("⌨️ Anti-Ghosting & Rollover Fixer", "ANTI-GHOSTING", "Live multi-key rollover tester · reversible kbdclass buffer & USB key-drop fix."));
        var fixSvc = AntiGhostingFixService.Instance;
        // RolloverTestContext holds all the tester's shared state. The held-key set ignores case,
        // so names differing only in case count as one key. The peak count and the last signature
        // start at zero and empty.
        var ctx = new RolloverTestContext
        {
            window = this,
            fixSvc = fixSvc,
            hookHeldSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
            lastRenderedSignature = string.Empty,
            peakRollover = 0,
            activeKeysWrap = new WrapPanel { MinHeight = 44 },
            counterBadge = new TextBlock { FontSize = 12, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("AccentBrush"), VerticalAlignment = VerticalAlignment.Center },
            rolloverDiagText = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) },
            applyFixBtn = new Button { Content = "🛡️ Apply Anti-Ghosting Fix", Background = (Brush)FindResource("AccentBrush"), Foreground = Brushes.Black, FontWeight = FontWeights.Bold, Padding = new Thickness(16, 8, 16, 8), Margin = new Thickness(0, 0, 10, 0), Cursor = System.Windows.Input.Cursors.Hand },
            undoFixBtn = NewKeyboardButton("↩ Undo Fix (restore originals)")
        };

        // Live tester
        var testCard = CreateMacroPageCard("", "", out var testStack);
        var testHeader = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        testHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        testHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        testHeader.Children.Add(new TextBlock { Text = "Live N-Key Rollover Tester", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        // The counter badge sits in the auto-width column at the right of the header.
        Grid.SetColumn(ctx.counterBadge, 1);
        testHeader.Children.Add(ctx.counterBadge);
        testStack.Children.Add(testHeader);
        testStack.Children.Add(ctx.rolloverDiagText);
        testStack.Children.Add(new Border
        {
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 10, 12, 4),
            Margin = new Thickness(0, 0, 0, 10),
            Child = ctx.activeKeysWrap
        });
        var resetBtn = NewKeyboardButton("🔄 Reset Test");
        resetBtn.HorizontalAlignment = HorizontalAlignment.Left;
        // The same ResetTest method also runs once at the end of this setup.
        resetBtn.Click += ctx.ResetTest;
        testStack.Children.Add(resetBtn);
        ContentPanel.Children.Add(testCard);

        // Reversible fix
        bool applied = fixSvc.IsFixApplied;
        // The fix card is highlighted while the fix is applied.
        var fixCard = CreateMacroPageCard("", "", out var fixStack, applied);
        fixStack.Children.Add(new TextBlock { Text = "Key-Drop & Ghosting Fix", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("TextPrimaryBrush") });
        fixStack.Children.Add(new TextBlock
        {
            Text = applied
                ? $"✓ Fix applied {fixSvc.State.AppliedAtUtc.ToLocalTime():g}. Undo restores the keyboard settings saved before it."
                : "Raises the kbdclass keyboard buffer to 256, stops Sticky/Toggle Keys chord shortcuts and USB selective suspend on HID keyboards. The original values are saved for undo (administrator needed).",
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 5, 0, 12)
        });
        // Only one of Apply and Undo is enabled at a time, based on the service's current state.
        ctx.applyFixBtn.IsEnabled = !applied;
        ctx.undoFixBtn.IsEnabled = applied;
        ctx.applyFixBtn.Click += ctx.ApplyFix_Click;
        ctx.undoFixBtn.Click += ctx.UndoFix_Click;
        var fixRow = new StackPanel { Orientation = Orientation.Horizontal };
        fixRow.Children.Add(ctx.applyFixBtn);
        fixRow.Children.Add(ctx.undoFixBtn);
        fixStack.Children.Add(fixRow);
        ContentPanel.Children.Add(fixCard);

        // The handler is kept in a field so CleanupAntiGhostingTester can remove the same delegate.
        _antiGhostingKeyHandler = ctx.OnHookKey;
        // The handler is attached and the test flag raised before the hook refresh, so the hooks
        // run for the tester.
        FastInputService.KeyInputEvent += _antiGhostingKeyHandler;
        FastInputService.IsAntiGhostingTestActive = true;
        MacroExecutionService.Instance.EnsureHookStatePublic();
        // A 40 ms interval gives about 25 polls a second. DispatcherTimer raises Tick on the UI
        // thread, so OnPollTick can touch the controls directly.
        _antiGhostingScanTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
        _antiGhostingScanTimer.Tick += ctx.OnPollTick;
        _antiGhostingScanTimer.Start();
        // ResetTest is passed null for both the sender and the event arguments here.
        ctx.ResetTest(null!, null!);
    }

    private sealed partial class RolloverTestContext
    {
        /// <summary>
        /// Both buttons stay disabled during the await, so no second apply or undo can start.
        /// Afterwards they follow IsFixApplied rather than ok, so a failed apply leaves Apply
        /// enabled.
        /// </summary>
        internal async void ApplyFix_Click(object sender, RoutedEventArgs e)
        {
            applyFixBtn.IsEnabled = false;
            undoFixBtn.IsEnabled = false;
            var (ok, msg) = await fixSvc.ApplyFixAsync();
            window.ShowNotification(msg, ok);
            applyFixBtn.IsEnabled = !fixSvc.IsFixApplied;
            undoFixBtn.IsEnabled = fixSvc.IsFixApplied;
        }

        /// <summary>
        /// This is the same pattern as ApplyFix_Click. A failed undo leaves Undo enabled for as
        /// long as the service still reports the fix as applied.
        /// </summary>
        internal async void UndoFix_Click(object sender, RoutedEventArgs e)
        {
            applyFixBtn.IsEnabled = false;
            undoFixBtn.IsEnabled = false;
            var (ok, msg) = await fixSvc.UndoFixAsync();
            window.ShowNotification(msg, ok);
            applyFixBtn.IsEnabled = !fixSvc.IsFixApplied;
            undoFixBtn.IsEnabled = fixSvc.IsFixApplied;
        }
    }
}
