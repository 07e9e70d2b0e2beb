/*
 * Tests the CrosshairService singleton against its two JSON files in TestEnvironment.AppFolder.
 * crosshair_presets.json is seeded with six defaults when missing or empty, but left alone when
 * unparseable. Preset saves and deletes write through to that file, and LoadPresets re-reads it to
 * confirm what was stored. crosshair_config.json must round-trip every config field, and a broken
 * config file must not replace the config in memory. Because the service and its files are shared,
 * every preset test first calls ReseedPresets.
 */
using System.Text.Json;
using planet_tweaks.Services;
using Xunit;

namespace planet_tweaks.Tests;

[Collection("AppData")]
public class CrosshairTests
{
    /// <summary>
    /// One shared instance for all tests; the "AppData" collection keeps tests on these files from
    /// running in parallel.
    /// </summary>
    private static readonly CrosshairService Service = CrosshairService.Instance;
    private static string PresetsFile => Path.Combine(TestEnvironment.AppFolder, "crosshair_presets.json");
    private static string ConfigFile => Path.Combine(TestEnvironment.AppFolder, "crosshair_config.json");

    /// <summary>
    /// Deleting the file makes LoadPresets seed the six defaults again, giving each test the same
    /// starting list.
    /// </summary>
    private static void ReseedPresets()
    {
        Directory.CreateDirectory(TestEnvironment.AppFolder);
        File.Delete(PresetsFile);
        Service.LoadPresets();
    }

    [Fact]
    public void LoadPresetsSeedsTheDefaultsWhenTheFileIsMissingEmptyOrBroken()
    {
        ReseedPresets();
        Assert.Equal(6, Service.Presets.Count);
        Assert.True(File.Exists(PresetsFile));

        // An empty array is treated like a missing file: six presets in memory, and six written
        // back to disk.
        File.WriteAllText(PresetsFile, "[]");
        Service.LoadPresets();
        Assert.Equal(6, Service.Presets.Count);
        Assert.Equal(6, JsonSerializer.Deserialize<List<planet_tweaks.Domain.CrosshairPreset>>(File.ReadAllText(PresetsFile))!.Count);

        // A file it cannot parse, such as one left by an interrupted write, keeps the user's presets.
        File.WriteAllText(PresetsFile, "{ not json");
        // The in-memory presets from the previous load stay at six, and the broken file is left
        // exactly as it was.
        Service.LoadPresets();
        Assert.Equal(6, Service.Presets.Count);
        Assert.Equal("{ not json", File.ReadAllText(PresetsFile));
    }

    [Fact]
    public void SaveCurrentAsPresetNamesInsertsAndOverwrites()
    {
        ReseedPresets();

        // A blank name falls back to "My Reticle".
        Assert.Equal("My Reticle", Service.SaveCurrentAsPreset("   ").Name);

        Service.Config.Style = "Box";
        // The name is trimmed, and the new preset goes to the front of the list. Reloading shows
        // it was written to the file.
        Service.SaveCurrentAsPreset(" Sharp Box ");
        Service.LoadPresets();
        Assert.Equal("Sharp Box", Service.Presets[0].Name);
        Assert.Equal("Box", Service.Presets[0].Config.Style);
        int count = Service.Presets.Count;

        Service.Config.Style = "Star";
        // The name match ignores case, so this overwrites the existing preset in place. The count
        // does not change and the stored name keeps its first casing.
        Service.SaveCurrentAsPreset("SHARP BOX");
        Assert.Equal(count, Service.Presets.Count);
        Assert.Equal("Sharp Box", Service.Presets[0].Name);
        Assert.Equal("Star", Service.Presets[0].Config.Style);
    }

    [Fact]
    public void DeletePresetRemovesOnlyAKnownIdForGood()
    {
        ReseedPresets();
        string id = Service.Presets[2].Id;

        // An unknown id returns false and leaves all six presets.
        Assert.False(Service.DeletePreset("no-such-id"));
        Assert.Equal(6, Service.Presets.Count);

        Assert.True(Service.DeletePreset(id));
        // Reloading shows the deletion was written to the file.
        Service.LoadPresets();
        Assert.Equal(5, Service.Presets.Count);
        Assert.DoesNotContain(Service.Presets, p => p.Id == id);
    }

    [Fact]
    public void LoadConfigRoundTripsEveryFieldAndIgnoresABrokenFile()
    {
        // Every field is set away from its default, so a field lost in saving would change the
        // serialized form.
        var config = Service.Config;
        config.Name = "Round Trip";
        config.Style = "Chevron";
        config.ColorHex = "#123456";
        config.Size = 21;
        config.Thickness = 3;
        config.Gap = 7;
        config.ShowDot = false;
        config.DotSize = 4.5;
        config.Opacity = 0.6;
        config.ShowOutline = false;
        config.OutlineColorHex = "#FFFFFF";
        config.OutlineThickness = 2.5;
        config.RotationAngle = 45;
        config.IsVisible = true;
        string expected = JsonSerializer.Serialize(config);

        Service.SaveConfigNow();
        Service.LoadConfig();
        // LoadConfig replaces the object instead of filling in the old one, yet its serialized
        // form is identical.
        Assert.NotSame(config, Service.Config);
        Assert.Equal(expected, JsonSerializer.Serialize(Service.Config));

        var current = Service.Config;
        // A broken file keeps the very same object, not a fresh default.
        File.WriteAllText(ConfigFile, "{ broken");
        Service.LoadConfig();
        Assert.Same(current, Service.Config);
    }
}
