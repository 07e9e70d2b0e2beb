using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// Compile-first stubs for Settings, account, themes and updates (issue 12), to be replaced by the real code.
/// </summary>
public partial class MainWindow
{
    private string _settingsActiveSubTab = "identity";

    // Update controls of MainWindow.25.xaml.cs (built in code, not in MainWindow.xaml).
    private Button CheckUpdatesBtn = null!;
    private Button ToggleNotesBtn = null!;
    private Button InstallUpdateBtn = null!;
    private Button InstallNovaBtn = null!;
    private Border NotesCard = null!;
    private TextBlock NotesTitleText = null!;
    private TextBlock NotesDateText = null!;
    private TextBlock NotesBody = null!;
    private Border UProgressCard = null!;
    private ProgressBar UProgressBar = null!;
    private TextBlock UProgressPercent = null!;
    private TextBlock UProgressText = null!;
    private TextBlock UProgressSub = null!;

    private Border CreateFeatureCard(string icon, string title, string desc, string status, bool isOn, Func<Task> onToggle, int col, UIElement? extra) => throw new NotImplementedException();

    private Task SaveAppSettingsAsync() => throw new NotImplementedException();

    private void ApplyMonitoringSettings() => throw new NotImplementedException();

    private void ApplyAiAssistantVisibilityState() => throw new NotImplementedException();

    private void ApplyLayoutPosition(string side) => throw new NotImplementedException();

    private void UpdateAppIcon(string choice) => throw new NotImplementedException();

    private string GetAvatarEmoji(string id) => throw new NotImplementedException();

    private void UpdateAccountSidebarUI() => throw new NotImplementedException();

    private void OpenAccountModal(bool signUpMode) => throw new NotImplementedException();

    private Task OpenOwnerVaultAsync() => throw new NotImplementedException();

    private Task CheckForUpdatesOnStartupAsync() => throw new NotImplementedException();

    // Handlers wired in MainWindow.xaml.
    private void AuthPrimarySubmit_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void AccountGoogleSignIn_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void AccountForgotPassword_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void AuthSwitchMode_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void TogglePasswordVisibility_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void AccountContinueAsGuest_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void CloseAccountModal_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void AccountGamerTagInput_TextChanged(object sender, TextChangedEventArgs e) => throw new NotImplementedException();

    private void OwnerAuthSubmit_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void OwnerAuthCancel_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void OwnerVaultCategoryCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) => throw new NotImplementedException();

    private void OwnerVaultSearchBox_TextChanged(object sender, TextChangedEventArgs e) => throw new NotImplementedException();

    private void OwnerVaultCopyAllBtn_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void OwnerVaultClose_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void UpdateDismissBtn_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private void UpdateDetailsToggleBtn_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    // The members below are used only by call sites that issue 12's joins re-point
    // (MainWindow.15.xaml.cs:345/348/434, MainWindow.3.xaml.cs:94, MainWindow.xaml.Events.cs:139/144).
    private Task SaveGamerTagEdit() => throw new NotImplementedException();

    private Task TestSupabaseConnectionAsync() => throw new NotImplementedException();

    private void ApplyPerformanceLockdown_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

    private Task InstallUpdateAsync(bool useNova) => throw new NotImplementedException();
}
