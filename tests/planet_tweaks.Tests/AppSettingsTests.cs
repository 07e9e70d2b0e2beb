/*
 * Tests AppSettings persistence in TestEnvironment.AppFolder. Every save writes app_settings.json
 * plus a workspace_layout.json that holds the layout fields. Loading falls back to that layout
 * file when the main file is corrupt, and to built-in defaults when neither file exists. Saving
 * also makes the saved object AppSettings.Instance.
 */
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

[Collection("AppData")]
public class AppSettingsTests
{
    public AppSettingsTests()
    {
        // Runs before every test, so each one starts with no settings files left by another.
        if (Directory.Exists(TestEnvironment.AppFolder)) Directory.Delete(TestEnvironment.AppFolder, true);
    }

    [Fact]
    public async Task SaveThenLoadRoundTripsTheLayout()
    {
        var settings = new AppSettings
        {
            SidebarPosition = "Right",
            SelectedThemeId = "crimson",
            DeletedSidebarTabs = { "Debloat" },
            TabCategoryAssignments = { ["DNS Optimizer"] = "Random" }
        };
        await settings.SaveAsync();

        Assert.True(File.Exists(Path.Combine(TestEnvironment.AppFolder, "app_settings.json")));
        Assert.True(File.Exists(Path.Combine(TestEnvironment.AppFolder, "workspace_layout.json")));
        var loaded = await AppSettings.LoadAsync();
        Assert.Equal("Right", loaded.SidebarPosition);
        Assert.Equal("crimson", loaded.SelectedThemeId);
        Assert.Equal(new[] { "Debloat" }, loaded.DeletedSidebarTabs);
        Assert.Equal("Random", loaded.TabCategoryAssignments["DNS Optimizer"]);
    }

    [Fact]
    public void CorruptSettingsFileFallsBackToTheLayoutMirror()
    {
        var settings = new AppSettings { SidebarPosition = "Right", DeletedSidebarTabs = { "Logs" }, CustomAiAgentName = "kept only in the main file" };
        settings.Save();
        // Only the main file is corrupted, while the layout file stays valid.
        File.WriteAllText(Path.Combine(TestEnvironment.AppFolder, "app_settings.json"), "{ not json");

        var loaded = AppSettings.LoadSync();

        Assert.Equal("Right", loaded.SidebarPosition);
        Assert.Equal(new[] { "Logs" }, loaded.DeletedSidebarTabs);
        // The agent name is stored only in the main file, so after the fallback it is back at its
        // default.
        Assert.NotEqual("kept only in the main file", loaded.CustomAiAgentName);
    }

    [Fact]
    public void NoFilesGiveTheDefaults()
    {
        // With the folder deleted by the constructor, loading yields the defaults checked below.
        var loaded = AppSettings.LoadSync();

        Assert.Equal("mocha", loaded.SelectedThemeId);
        Assert.Equal("Left", loaded.SidebarPosition);
        Assert.Equal("PlanetGamer", loaded.CustomGamerTag);
    }

    [Fact]
    public void SaveMakesTheObjectTheSharedInstance()
    {
        var settings = new AppSettings();
        settings.Save();

        // Save replaces the shared instance with this very object, not a copy.
        Assert.Same(settings, AppSettings.Instance);
    }
}
