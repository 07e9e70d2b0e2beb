/*
 * Event handlers for the settings page's feature switches. Most toggles flip a flag on the shared
 * appSettings object, push the new value into the matching service, persist with SaveAsync, then
 * show a notification whose text is chosen from the flag as it now stands. Snap Tap and the key
 * remapper keep their state in their own services and save nothing here. The trim handler turns
 * several features off at once and redraws the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using planet_tweaks.Infrastructure;
using planet_tweaks.Models;
using planet_tweaks.Services;

namespace planet_tweaks;
public partial class MainWindow
{
    /// <summary>
    /// The argument is inverted before it reaches the service, so passing true switches Snap Tap
    /// off; the notification reads the service's config back rather than trusting the argument.
    /// </summary>
    private async Task SnapTap_Click(bool snapOn)
    {
        SnapTapService.Instance.SetEnabled(!(snapOn));
        
        ShowNotification(
            SnapTapService.Instance.Config.IsEnabled 
                ? "⚡ Snap Tap enabled." 
                : "🛡️ Snap Tap disabled (0.00ms detached).", 
            true);
            
        // Awaiting a completed task lets the method finish synchronously while keeping the async
        // Task shape of the other toggles.
        await Task.CompletedTask;
    }

    private async Task KeyRemapper_Click(bool remapOn)
    {
        // Same inversion as Snap Tap, and the notification again reads the service's own
        // IsEnabled.
        KeyboardManagerService.Instance.SetMasterEnabled(!(remapOn));
        
        ShowNotification(
            KeyboardManagerService.Instance.IsEnabled 
                ? "⌨️ Key Remapper enabled." 
                : "🛡️ Key Remapper paused & modifiers released.", 
            true);
            
        await Task.CompletedTask;
    }
private async Task ToggleMacroEngine_Click()
    {
        // The flag is flipped first because every later step, including the hook check, reads the
        // new value.
        appSettings.EnableMacroEngine = !appSettings.EnableMacroEngine;

        // Sync the engine's hook activation state
        MacroExecutionService.Instance.IsEnabled = appSettings.EnableMacroEngine;

        if (!appSettings.EnableMacroEngine)
        {
            // Safety: If macro engine gets disabled, halt any active loops and release held keys
            macroManager.StopAllMacros();
            FastInputService.CancelPendingDelayed();
            FastInputService.ReleaseAllSimulatedDown();
        }

        // Re-evaluate if the native keyboard interceptor needs to be spawned or placed to sleep
        MacroExecutionService.Instance.EnsureHookStatePublic();

        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableMacroEngine 
                ? "🎯 Macro Engine enabled." 
                : "🛡️ Macro Engine disabled.", 
            true);
    }
    private async Task ToggleCrosshairOverlay_Click()
    {
        appSettings.EnableCrosshairOverlay = !appSettings.EnableCrosshairOverlay;

        // IsEnabled is set before FullyDisable or Enable and before the macro service's hook check
        // is rerun, so those calls see the new crosshair state.
        CrosshairService.Instance.IsEnabled = appSettings.EnableCrosshairOverlay;
        if (!appSettings.EnableCrosshairOverlay)
        {
            CrosshairService.Instance.FullyDisable();
        }
        else
        {
            CrosshairService.Instance.Enable();
        }

        // Re-balance input hooks
        MacroExecutionService.Instance.EnsureHookStatePublic();

        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableCrosshairOverlay 
                ? "➕ Crosshair enabled." 
                : "➕ Crosshair closed (0% GPU).", 
            true);
    }

    private async Task ToggleHardwareMonitoring_Click()
    {
        appSettings.EnableHardwareMonitoring = !appSettings.EnableHardwareMonitoring;

        if (appSettings.EnableHardwareMonitoring)
        {
            hardwareTimer.Start();
            // One immediate refresh shows values without waiting for the timer's first tick.
            UpdateHardwareHud();
        }
        else
        {
            hardwareTimer.Stop();
            // Each text block is null-checked, so this branch also runs when those controls are
            // null.
            if (cpuLiveValueText != null) cpuLiveValueText.Text = "OFF";
            if (ramLiveValueText != null) ramLiveValueText.Text = "OFF";
            if (gpuTempText != null) gpuTempText.Text = "OFF";
        }

        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableHardwareMonitoring 
                ? "📊 Top-bar HUD active." 
                : "📊 Top-bar HUD halted (0.0% CPU).", 
            true);
    }

    private async Task ToggleGameBooster_Click()
    {
        appSettings.EnableGameBooster = !appSettings.EnableGameBooster;
        gameBoosterService.IsEnabled = appSettings.EnableGameBooster;

        if (!appSettings.EnableGameBooster)
        {
            // Only disabling calls Deactivate; enabling does no more than set IsEnabled.
            gameBoosterService.Deactivate();
        }

        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableGameBooster 
                ? "🚀 Game Booster enabled." 
                : "🚀 Game Booster hidden.", 
            true);
    }

    private async Task ToggleWelcome_Click()
    {
        // Only the flag is flipped and saved; nothing is started or stopped here.
        appSettings.ShowWelcomeOnStartup = !appSettings.ShowWelcomeOnStartup;
        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.ShowWelcomeOnStartup 
                ? "👋 Welcome dialog active." 
                : "👋 Welcome dialog skipped on launch.", 
            true);
    }

    private async Task ToggleNotifications_Click()
    {
        appSettings.EnableWindowsNotifications = !appSettings.EnableWindowsNotifications;
        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableWindowsNotifications 
                ? "🔔 Desktop notifications ON." 
                : "🔕 Desktop notifications OFF.", 
            true);
    }

    private async Task ToggleAutoScreenshot_Click()
    {
        appSettings.AutoSaveScreenshots = !appSettings.AutoSaveScreenshots;

        // The handle is IntPtr.Zero until the window has a native handle, and then the service is
        // detached even when the setting turns on, so the saved flag can read on while nothing is
        // attached.
        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        if (appSettings.AutoSaveScreenshots && hwnd != IntPtr.Zero)
        {
            // With a null screenshotService neither Attach nor Detach runs, but the flag is still
            // saved.
            screenshotService?.Attach(hwnd);
        }
        else
        {
            screenshotService?.Detach();
        }

        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.AutoSaveScreenshots 
                ? "📸 Screenshot auto-save ON." 
                : "📸 Screenshot auto-save OFF.", 
            true);
    }

    private async Task ToggleVoiceAssistant_Click()
    {
        appSettings.EnableVoiceAssistant = !appSettings.EnableVoiceAssistant;
        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableVoiceAssistant 
                ? "🎙️ AI Voice enabled." 
                : "🔇 Silent text chat mode active.", 
            true);
    }

    private async Task ToggleAiAssistant_Click()
    {
        appSettings.EnableAiAssistant = !appSettings.EnableAiAssistant;
        if (!appSettings.EnableAiAssistant)
        {
            // Turning the assistant off clears history for the currently configured agent name;
            // turning it on only saves.
            geminiAgent.ClearHistory(appSettings.CustomAiAgentName);
        }

        await appSettings.SaveAsync();
        ShowNotification(
            appSettings.EnableAiAssistant 
                ? "🪐 Planet Nova AI enabled." 
                : "🪐 Planet Nova AI hidden.", 
            true);
    }

    /// <summary>
    /// Unlike the toggles, this forces monitoring, voice and auto-screenshots off whatever their
    /// current state, and leaves the macro engine, crosshair and booster untouched.
    /// </summary>
    private async void ZeroOverheadTrim_Click(object sender, RoutedEventArgs e)
    {
        // Disable background polling, voice and screenshot services
        appSettings.EnableHardwareMonitoring = false;
        hardwareTimer.Stop();
        if (cpuLiveValueText != null) cpuLiveValueText.Text = "OFF";
        if (ramLiveValueText != null) ramLiveValueText.Text = "OFF";
        if (gpuTempText != null) gpuTempText.Text = "OFF";

        appSettings.EnableVoiceAssistant = false;
        appSettings.AutoSaveScreenshots = false;
        screenshotService?.Detach();

        await appSettings.SaveAsync();
        // A blocking collection of every generation after saving; Aggressive mode also asks the
        // runtime to compact and return freed memory.
        GC.Collect(2, GCCollectionMode.Aggressive);
        
        // The flags were set directly rather than through the toggle handlers, so the page is
        // redrawn to bring its switches in line.
        RenderSettings(); // Fully refresh toggles
        ShowNotification("⚡ Zero-Overhead Trim applied! Background polling halted (0.0% idle CPU).", true);
    }
}
