using System.Buffers.Text;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using planet_tweaks.Domain;

namespace planet_tweaks.Services;

/// <summary>
/// The parts a setup code carries; a part left out of the export stays null.
/// </summary>
public sealed class SetupPayload
{
    public int Version { get; set; } = 1;
    public CrosshairConfig? Crosshair { get; set; }
    public List<KeyRemapEntry>? Remaps { get; set; }
    public SnapTapConfig? SnapTap { get; set; }
    public List<MacroDefinition>? Macros { get; set; }
    public SetupTheme? Theme { get; set; }
}

public sealed class SetupTheme
{
    public string ThemeId { get; set; } = "mocha";
    public string CustomAccentColor { get; set; } = string.Empty;
    public string CustomBackgroundColor { get; set; } = string.Empty;
}

/// <summary>
/// Exports and imports the shareable PLNT1 setup codes (crosshair, remaps, Snap Tap, macros, theme).
/// </summary>
public static class SetupCodeService
{
    private const string CodePrefix = "PLNT1-";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Only the ticked parts are read; Snap Tap travels with the remaps, since both are key
    /// bindings and the page has no box of its own for it.
    /// </summary>
    public static string ExportJson(MacroManager macroManager, AppSettings settings, bool crosshair, bool remaps, bool macros, bool theme)
    {
        var payload = new SetupPayload
        {
            Crosshair = crosshair ? CrosshairService.Instance.Config : null,
            Remaps = remaps ? KeyboardManagerService.Instance.RemapEntries.ToList() : null,
            SnapTap = remaps ? SnapTapService.Instance.Config : null,
            Macros = macros ? macroManager.Macros.ToList() : null,
            Theme = theme ? new SetupTheme
            {
                ThemeId = settings.SelectedThemeId,
                CustomAccentColor = settings.CustomAccentColor,
                CustomBackgroundColor = settings.CustomBackgroundColor
            } : null
        };
        return JsonSerializer.Serialize(payload, JsonOptions);
    }

    /// <summary>
    /// "PLNT1-" followed by the URL-safe Base64 of the deflated JSON, so it pastes as one word.
    /// </summary>
    public static string ExportCode(MacroManager macroManager, AppSettings settings, bool crosshair, bool remaps, bool macros, bool theme)
    {
        byte[] json = Encoding.UTF8.GetBytes(ExportJson(macroManager, settings, crosshair, remaps, macros, theme));
        using var buffer = new MemoryStream();
        using (var deflate = new DeflateStream(buffer, CompressionLevel.SmallestSize))
            deflate.Write(json);
        return CodePrefix + Base64Url.EncodeToString(buffer.ToArray());
    }

    /// <summary>
    /// Turns a pasted code, or the JSON of a setup file, back into JSON; null with the reason when
    /// the text is blank, has no PLNT1 prefix or does not decode.
    /// </summary>
    internal static string? DecodeToJson(string? text, out string error)
    {
        error = string.Empty;
        string trimmed = (text ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            error = "Paste a PLNT1 setup code (or import a .plntsetup file) first.";
            return null;
        }
        if (trimmed.StartsWith('{')) return trimmed;
        if (!trimmed.StartsWith(CodePrefix, StringComparison.OrdinalIgnoreCase))
        {
            error = "That is not a PLNT1 setup code.";
            return null;
        }

        try
        {
            using var input = new MemoryStream(Base64Url.DecodeFromChars(trimmed.AsSpan(CodePrefix.Length)));
            using var deflate = new DeflateStream(input, CompressionMode.Decompress);
            using var reader = new StreamReader(deflate, Encoding.UTF8);
            return reader.ReadToEnd();
        }
        catch (Exception ex) when (ex is FormatException or InvalidDataException)
        {
            error = "The setup code is damaged or incomplete. Copy it again.";
            return null;
        }
    }

    /// <summary>
    /// Applies every part the code carries. Imported macros get new Ids, so they sit beside the
    /// user's own instead of replacing them.
    /// </summary>
    public static async Task<(bool, string)> ImportAsync(string text, MacroManager macroManager, ThemeManager themeManager, AppSettings settings, ResourceDictionary resources)
    {
        string? json = DecodeToJson(text, out string error);
        if (json == null) return (false, error);

        SetupPayload? payload;
        try
        {
            payload = JsonSerializer.Deserialize<SetupPayload>(json);
        }
        catch (JsonException)
        {
            payload = null;
        }
        if (payload == null) return (false, "The setup code holds no readable setup.");

        var applied = new List<string>();
        try
        {
            if (payload.Crosshair != null)
            {
                CrosshairService.Instance.ApplyPreset(new CrosshairPreset { Config = payload.Crosshair });
                applied.Add("Crosshair");
            }
            if (payload.Remaps != null)
            {
                foreach (var remap in payload.Remaps)
                    await KeyboardManagerService.Instance.AddRemapAsync(remap.OriginalKey, remap.RemappedKey, remap.Description, remap.Mode);
                applied.Add($"{payload.Remaps.Count} Remap(s)");
            }
            if (payload.SnapTap != null)
            {
                SnapTapService.Instance.SetEnabled(payload.SnapTap.IsEnabled);
                SnapTapService.Instance.SetForwardBack(payload.SnapTap.EnableForwardBack);
                applied.Add("Snap Tap");
            }
            if (payload.Macros != null)
            {
                foreach (var macro in payload.Macros)
                {
                    // Id is init-only, so the copy is rebuilt from JSON without it to get a new one.
                    var node = JsonSerializer.SerializeToNode(macro)!.AsObject();
                    node.Remove(nameof(MacroDefinition.Id));
                    macroManager.AddMacro(node.Deserialize<MacroDefinition>()!);
                }
                macroManager.Save();
                applied.Add($"{payload.Macros.Count} Macro(s)");
            }
            if (payload.Theme != null)
            {
                settings.SelectedThemeId = payload.Theme.ThemeId;
                settings.CustomAccentColor = payload.Theme.CustomAccentColor;
                settings.CustomBackgroundColor = payload.Theme.CustomBackgroundColor;
                themeManager.ApplyTheme(payload.Theme.ThemeId, resources);
                await settings.SaveAsync();
                applied.Add("Theme");
            }
        }
        catch (Exception ex)
        {
            return (false, $"Import stopped: {ex.Message}");
        }

        return applied.Count == 0
            ? (false, "The setup code holds no parts to import.")
            : (true, "✓ Imported " + string.Join(", ", applied) + "!");
    }
}
