using System.Text;
using System.Windows;
using System.Windows.Controls;
using planet_tweaks.Domain;

namespace planet_tweaks;

/// <summary>
/// The owner gate and the code vault behind it: every tweak's registry path and commands, and
/// every definition, as one searchable text.
/// </summary>
public partial class MainWindow
{
    private const string OwnerVaultAllCategories = "All Categories";

    /// <summary>
    /// No owner credential ships with this source and none may be made, so no entry matches and
    /// the vault stays locked.
    /// </summary>
    private static bool IsOwnerCredentialValid(string password, string secretCode) => false;

    private void OwnerAuthSubmit_Click(object sender, RoutedEventArgs e)
    {
        bool valid = IsOwnerCredentialValid(OwnerPasswordInput.Password, OwnerSecretCodeInput.Password);
        OwnerPasswordInput.Clear();
        OwnerSecretCodeInput.Clear();
        if (!valid)
        {
            OwnerAuthErrorText.Text = "⛔ Access denied. The owner password or secret code is incorrect.";
            OwnerAuthErrorText.Visibility = Visibility.Visible;
            OwnerPasswordInput.Focus();
            return;
        }
        isOwnerVaultUnlocked = true;
        OwnerAuthErrorText.Visibility = Visibility.Collapsed;
        OwnerAuthOverlay.Visibility = Visibility.Collapsed;
        ShowNotification("👑 Owner Code Vault unlocked.", true);
        RenderSettings();
    }

    private void OwnerAuthCancel_Click(object sender, RoutedEventArgs e)
    {
        OwnerPasswordInput.Clear();
        OwnerSecretCodeInput.Clear();
        OwnerAuthErrorText.Visibility = Visibility.Collapsed;
        OwnerAuthOverlay.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Opens the vault. The text is built once per unlock, off the UI thread, and kept in
    /// cachedVaultAllText until the vault is locked.
    /// </summary>
    private async Task OpenOwnerVaultAsync()
    {
        OwnerVaultOverlay.Visibility = Visibility.Visible;
        OwnerVaultLoadingText.Visibility = Visibility.Visible;
        OwnerVaultTextBox.Text = string.Empty;
        OwnerVaultStatusText.Text = string.Empty;

        var tweaks = tweakManager.Tweaks.ToList();
        var definitions = tweakManager.Definitions.ToList();
        cachedVaultAllText ??= await Task.Run(() => BuildOwnerVaultText(tweaks, definitions));

        var categories = tweaks.Select(t => t.Category).Concat(definitions.Select(d => d.Category))
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase);
        OwnerVaultCategoryCombo.Items.Clear();
        OwnerVaultCategoryCombo.Items.Add(OwnerVaultAllCategories);
        foreach (string category in categories) OwnerVaultCategoryCombo.Items.Add(category);
        // Selecting the first item runs the filter, which fills the text box.
        OwnerVaultCategoryCombo.SelectedIndex = 0;
        OwnerVaultCountText.Text = $"{tweaks.Count} tweaks · {definitions.Count} definitions";
        OwnerVaultLoadingText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// One block per entry, blocks split by a blank line; each block starts with its "[Category]"
    /// so the filter can pick blocks by category.
    /// </summary>
    private static string BuildOwnerVaultText(List<Tweak> tweaks, List<TweakDefinition> definitions)
    {
        var text = new StringBuilder();
        foreach (var tweak in tweaks)
        {
            text.AppendLine($"[{tweak.Category}] {tweak.Title}");
            if (!string.IsNullOrWhiteSpace(tweak.RegistryPath)) text.AppendLine($"  Registry: {tweak.RegistryPath}");
            if (!string.IsNullOrWhiteSpace(tweak.ApplyCmd)) text.AppendLine($"  Apply:    {tweak.ApplyCmd}");
            if (!string.IsNullOrWhiteSpace(tweak.UndoCmd)) text.AppendLine($"  Undo:     {tweak.UndoCmd}");
            text.AppendLine();
        }
        foreach (var definition in definitions)
        {
            text.AppendLine($"[{definition.Category}] {definition.Name}");
            if (!string.IsNullOrWhiteSpace(definition.Description)) text.AppendLine($"  {definition.Description}");
            text.AppendLine();
        }
        return text.ToString();
    }

    private void ApplyOwnerVaultFilter()
    {
        if (cachedVaultAllText is null) return;
        string category = OwnerVaultCategoryCombo.SelectedItem as string ?? OwnerVaultAllCategories;
        string search = OwnerVaultSearchBox.Text.Trim();
        var blocks = cachedVaultAllText.Split(Environment.NewLine + Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
            .Where(b => category == OwnerVaultAllCategories || b.StartsWith($"[{category}]", StringComparison.OrdinalIgnoreCase))
            .Where(b => search.Length == 0 || b.Contains(search, StringComparison.OrdinalIgnoreCase))
            .ToList();
        OwnerVaultTextBox.Text = string.Join(Environment.NewLine + Environment.NewLine, blocks);
        OwnerVaultStatusText.Text = $"{blocks.Count} entries shown.";
    }

    private void OwnerVaultCategoryCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) => ApplyOwnerVaultFilter();

    private void OwnerVaultSearchBox_TextChanged(object sender, TextChangedEventArgs e) => ApplyOwnerVaultFilter();

    private void OwnerVaultCopyAllBtn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Clipboard.SetText(OwnerVaultTextBox.Text);
            OwnerVaultStatusText.Text = $"📋 Copied {OwnerVaultTextBox.Text.Length:N0} characters to the clipboard.";
        }
        catch (Exception ex)
        {
            OwnerVaultStatusText.Text = $"Copy failed: {ex.Message}";
        }
    }

    private void OwnerVaultClose_Click(object sender, RoutedEventArgs e) => OwnerVaultOverlay.Visibility = Visibility.Collapsed;
}
