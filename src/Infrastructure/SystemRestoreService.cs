/*
 * Wraps Windows System Restore actions: creating a restore point, listing existing points, opening
 * the restore wizard, restoring to a point, and restarting into advanced recovery. Most actions
 * run PowerShell or shutdown.exe through the injected executor and return its CommandResult.
 * Listing parses PowerShell's JSON output into RestorePointInfo records, sorted newest first. The
 * description for a new point is cleaned before it goes into the script text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using planet_tweaks.Domain;

namespace planet_tweaks.Infrastructure;

/// <summary>
/// IsPlanetTweaks marks any point whose description contains "Planet" in any letter case, not only
/// points made with the default description.
/// </summary>
public sealed record RestorePointInfo(int SequenceNumber, string Description, string CreationTimeRaw, string DisplayDate, bool IsPlanetTweaks);

public sealed class SystemRestoreService
{
    private readonly ICommandExecutor commands;
    private const string DefaultDescription = "Planet Tweaks Backup";

    public SystemRestoreService(ICommandExecutor commands) => this.commands = commands;

    public Task<CommandResult> CreateRestorePointAsync(string description = DefaultDescription, CancellationToken cancellationToken = default)
    {
        // The description is placed inside a single-quoted PowerShell string that sits inside a
        // double-quoted argument, so quote characters must be removed first.
        var safeDescription = SanitizeDescription(description);

        var arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command " +
            "\"Checkpoint-Computer -Description '" + safeDescription + "' -RestorePointType 'MODIFY_SETTINGS'\"";
            
        return commands.RunAsync("powershell.exe", arguments, cancellationToken);
    }

    /// <summary>
    /// Returns an empty list when the command fails or prints nothing. If parsing throws partway
    /// through, the points already added are still returned, sorted.
    /// </summary>
    public async Task<List<RestorePointInfo>> GetRestorePointsAsync(CancellationToken cancellationToken = default)
    {
        var result = new List<RestorePointInfo>();
        try
        {
            // The script tries the CIM SystemRestore class first and uses Get-ComputerRestorePoint
            // only if that returns nothing. Because the array is piped into ConvertTo-Json, a
            // single point comes out as a bare object, not a one-element array, which is why both
            // shapes are handled below.
            var args = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command " +
                       "\"$pts = @(Get-CimInstance -Namespace root/default -ClassName SystemRestore -ErrorAction SilentlyContinue); " +
                       "if (-not $pts -or $pts.Count -eq 0) { $pts = @(Get-ComputerRestorePoint -ErrorAction SilentlyContinue) }; " +
                       "@($pts | Select-Object SequenceNumber, Description, CreationTime) | ConvertTo-Json -Compress\"";
            var commandResult = await commands.RunAsync("powershell.exe", args, cancellationToken);
            
            if (!commandResult.Success || string.IsNullOrWhiteSpace(commandResult.StandardOutput))
                return result;

            using var doc = JsonDocument.Parse(commandResult.StandardOutput.Trim());
            var root = doc.RootElement;
            
            if (root.ValueKind == JsonValueKind.Array)
            {
                foreach (var element in root.EnumerateArray())
                {
                    // A missing SequenceNumber becomes 0. A non-numeric one makes GetInt32 throw,
                    // which ends parsing through the outer catch.
                    int seq = element.TryGetProperty("SequenceNumber", out var seqProp) ? seqProp.GetInt32() : 0;
                    string desc = element.TryGetProperty("Description", out var descProp) ? descProp.GetString() ?? "Unknown" : "Unknown";
                    // A missing CreationTime becomes an empty string, and FormatCimDateTime then
                    // returns it unchanged.
                    string creation = element.TryGetProperty("CreationTime", out var crtProp) ? crtProp.GetString() ?? "" : "";
                    string dispDate = FormatCimDateTime(creation);
                    
                    bool isPlanet = desc.IndexOf("Planet", StringComparison.OrdinalIgnoreCase) >= 0;
                    result.Add(new RestorePointInfo(seq, desc, creation, dispDate, isPlanet));
                }
            }
            else if (root.ValueKind == JsonValueKind.Object)
            {
                int seq = root.TryGetProperty("SequenceNumber", out var seqProp) ? seqProp.GetInt32() : 0;
                string desc = root.TryGetProperty("Description", out var descProp) ? descProp.GetString() ?? "Unknown" : "Unknown";
                string creation = root.TryGetProperty("CreationTime", out var crtProp) ? crtProp.GetString() ?? "" : "";
                string dispDate = FormatCimDateTime(creation);
                
                bool isPlanet = desc.IndexOf("Planet", StringComparison.OrdinalIgnoreCase) >= 0;
                result.Add(new RestorePointInfo(seq, desc, creation, dispDate, isPlanet));
            }
        }
        catch { }
        
        // Sort descending by sequence number (newest first)
        return result.OrderByDescending(x => x.SequenceNumber).ToList();
    }

    /// <summary>
    /// First starts the wizard elevated through the "runas" verb, using the copy in the system
    /// folder when it exists. If that start throws, for example when elevation is declined, it
    /// retries without elevation. Returns false only when both attempts throw, and it does not wait
    /// for the wizard.
    /// </summary>
    public bool LaunchRestoreWizard()
    {
        try
        {
            var rstrui = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "rstrui.exe");
            Process.Start(new ProcessStartInfo
            {
                FileName = File.Exists(rstrui) ? rstrui : "rstrui.exe",
                UseShellExecute = true,
                Verb = "runas"
            });
            return true;
        }
        catch
        {
            try
            {
                Process.Start(new ProcessStartInfo("rstrui.exe") { UseShellExecute = true });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public Task<CommandResult> RebootToAdvancedRecoveryAsync(CancellationToken cancellationToken = default)
    {
        // /r restarts, /o boots into the advanced startup options, and /t 0 removes the delay.
        return commands.RunAsync("shutdown.exe", "/r /o /t 0", cancellationToken);
    }

    public Task<CommandResult> RestoreToPointAsync(int sequenceNumber, CancellationToken cancellationToken = default)
    {
        // -Confirm:$false skips the confirmation prompt, which a -NonInteractive session could not
        // answer. The "$false" is plain text here, not interpolation.
        var args = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -Command " +
                   $"\"Restore-Computer -RestorePoint {sequenceNumber} -Confirm:$false\"";
        return commands.RunAsync("powershell.exe", args, cancellationToken);
    }

    /// <summary>
    /// Removes straight, back and curly single and double quote marks, trims, and cuts the result
    /// to 60 characters. Null, blank or all-quote input gives the default description; e.g. "It's
    /// done" becomes "Its done".
    /// </summary>
    private static string SanitizeDescription(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return DefaultDescription;
        var safe = input.Replace("'", "").Replace("\"", "").Replace("`", "")
            .Replace("\u2018", "").Replace("\u2019", "").Replace("\u201A", "").Replace("\u201B", "").Trim();
        if (safe.Length > 60) safe = safe.Substring(0, 60);
        return string.IsNullOrWhiteSpace(safe) ? DefaultDescription : safe;
    }

    private static string FormatCimDateTime(string? raw)
    {
        // Text shorter than the 14-character yyyyMMddHHmmss prefix is returned as it is.
        if (string.IsNullOrWhiteSpace(raw) || raw.Length < 14) return raw ?? "";
        try
        {
            // Only the first 14 characters are parsed, so the fractional seconds and UTC offset in
            // a CIM datetime are dropped. If parsing fails, the raw text is returned.
            if (DateTime.TryParseExact(raw.Substring(0, 14), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dt))
            {
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        catch { }
        return raw;
    }
}
