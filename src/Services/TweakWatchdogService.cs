using System.Globalization;
using Microsoft.Win32;
using planet_tweaks.Infrastructure;

namespace planet_tweaks.Services;

/// <summary>
/// Rewrites the mouse queue and 1:1 mouse values when they drift, on demand and every hour.
/// </summary>
public sealed class TweakWatchdogService
{
    private const string MouClassPath = @"SYSTEM\CurrentControlSet\Services\mouclass\Parameters";
    private const string MousePath = @"Control Panel\Mouse";

    private static TweakWatchdogService? _instance;
    private readonly IRegistryStore _registry;
    private readonly AppSettings _settings;
    private Timer? _timer;

    public TweakWatchdogService(IRegistryStore registry, AppSettings settings)
    {
        _registry = registry;
        _settings = settings;
    }

    public static TweakWatchdogService Instance => _instance ??= new TweakWatchdogService(new RegistryStore(), AppSettings.Instance);

    /// <summary>
    /// Checks each rule and rewrites the values that drifted. A failed read or write is listed in
    /// Results but not counted as fixed. A scheduled run does nothing while the hourly watchdog is
    /// off; a run the user starts always checks.
    /// </summary>
    public Task<(int Checked, int Fixed, IReadOnlyList<string> Results)> EnforceWatchdogRulesAsync(bool scheduledRun) => Task.Run(() =>
    {
        var results = new List<string>();
        if (scheduledRun && !_settings.EnableHourlyWatchdog)
            return (0, 0, (IReadOnlyList<string>)results);

        var rules = new List<(RegistryHive Hive, string Path, string Name, object Target, RegistryValueKind Kind)>
        {
            (RegistryHive.LocalMachine, MouClassPath, "MouseDataQueueSize", _settings.WatchdogMouseQueueTarget, RegistryValueKind.DWord)
        };
        if (_settings.AutoEnforce1To1Mouse)
        {
            // The mouse values are REG_SZ strings; "10" with speed and thresholds at "0" is the
            // 6/11 1:1 setting with no pointer acceleration.
            rules.Add((RegistryHive.CurrentUser, MousePath, "MouseSensitivity", "10", RegistryValueKind.String));
            rules.Add((RegistryHive.CurrentUser, MousePath, "MouseSpeed", "0", RegistryValueKind.String));
            rules.Add((RegistryHive.CurrentUser, MousePath, "MouseThreshold1", "0", RegistryValueKind.String));
            rules.Add((RegistryHive.CurrentUser, MousePath, "MouseThreshold2", "0", RegistryValueKind.String));
        }

        int fixedCount = 0;
        foreach (var rule in rules)
        {
            try
            {
                var current = _registry.Read(rule.Hive, rule.Path, rule.Name);
                var target = Convert.ToString(rule.Target, CultureInfo.InvariantCulture);
                if (current is not null && Convert.ToString(current, CultureInfo.InvariantCulture) == target)
                    continue;

                _registry.Write(rule.Hive, rule.Path, rule.Name, rule.Target, rule.Kind);
                fixedCount++;
                results.Add($"{rule.Name}: {Convert.ToString(current, CultureInfo.InvariantCulture) ?? "(not set)"} → {target}");
            }
            catch (Exception ex)
            {
                results.Add($"{rule.Name}: {ex.Message}");
            }
        }
        return (rules.Count, fixedCount, (IReadOnlyList<string>)results);
    });

    /// <summary>
    /// One scheduled run now, then one every 60 minutes; a second call changes nothing.
    /// </summary>
    public void Start()
    {
        _timer ??= new Timer(_ => _ = EnforceWatchdogRulesAsync(true), null, TimeSpan.Zero, TimeSpan.FromMinutes(60));
    }
}
