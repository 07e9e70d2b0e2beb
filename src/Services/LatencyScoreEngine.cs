/*
 * Computes a latency-readiness score by adding points from nine checks in a fixed order: timer
 * resolution, the share of tweaks applied, five registry settings, FilterKeys state and RAM usage.
 * Each check that awards points also appends one bullet line to a shared StringBuilder, so the
 * breakdown text follows the same order as the points. The total is clamped to 10–100 and then
 * mapped to one of four status tiers, each with its own label, grade and hex color, all returned
 * together in a LatencyScoreResult.
 */
using System;
using System.Text;

namespace planet_tweaks.Services;

/// <summary>
/// BreakdownSummary holds the bullet lines separated by newlines, and MaxScore is always passed as
/// 100 by CalculateScore.
/// </summary>
public sealed record LatencyScoreResult(
    int TotalScore,
    string StatusText,
    string StatusGrade,
    string ColorHex,
    int MaxScore = 100,
    string BreakdownSummary = "");

public static class LatencyScoreEngine
{
    /// <summary>
    /// Negative arguments mean "unknown". Unknown tweak counts or RAM usage earn fixed baseline
    /// points instead of being scored, and an unknown timer falls back to the live value from
    /// TimerResolutionService. The nine category maxima add up to exactly 100.
    /// </summary>
    public static LatencyScoreResult CalculateScore(
        int activeTweaks = -1,
        int totalTweaks = 158,
        double timerResolutionMs = -1.0,
        double ramUsedPct = -1.0)
    {
        int score = 0;
        StringBuilder builder = new StringBuilder();

        // 1. Timer Resolution Optimization (Max 20 points)
        double timerMs = timerResolutionMs > 0 ? timerResolutionMs : TimerResolutionService.Instance.CurrentResolutionMs;
        // Any timerResolutionMs of zero or below, including the default -1, causes
        // TimerResolutionService's current resolution to be used instead.
        int timerPoints;
        string timerDetail;
        // The thresholds sit slightly above round values so readings near them still qualify. For
        // example, 0.5 scores 20, 1.0 scores 15, 4.0 scores 10 and 15.6 scores 3.
        if (timerMs <= 0.55)
        {
            timerPoints = 20;
            timerDetail = "• 0.500ms Timer Locked: +20 pts (Maximum)";
        }
        else if (timerMs <= 1.05)
        {
            timerPoints = 15;
            timerDetail = "• 1.000ms Timer: +15 pts";
        }
        else if (timerMs <= 5.0)
        {
            timerPoints = 10;
            timerDetail = "• Low-Latency Timer: +10 pts";
        }
        else
        {
            timerPoints = 3;
            timerDetail = "• Stock Windows Timer (15.6ms): +3 pts (High input jitter)";
        }
        score += timerPoints;
        builder.AppendLine(timerDetail);

        // 2. Tweak Deployment (Max 25 points continuously scaled)
        if (activeTweaks >= 0 && totalTweaks > 0)
        {
            double ratio = (double)activeTweaks / totalTweaks;
            // Worked example: 100 of 158 gives 0.633, times 25 is 15.8, which rounds to 16 points.
            // The clamp caps the points at 25 if activeTweaks exceeds totalTweaks. Math.Round
            // rounds midpoints to even, so 12.5 becomes 12.
            int tweakPoints = (int)Math.Round(Math.Clamp(ratio, 0.0, 1.0) * 25.0);
            score += tweakPoints;
            builder.AppendLine($"• Optimizations Applied ({activeTweaks}/{totalTweaks}): +{tweakPoints} pts");
        }
        else
        {
            // This branch runs when activeTweaks is negative or totalTweaks is zero or below,
            // which also avoids dividing by zero.
            score += 18; // Default baseline if tweak counts are unavailable
            builder.AppendLine("• System Optimizations: +18 pts");
        }

        // 3. Priority Separation (Max 7 points: 22, 38, 40 or 42)
        try
        {
            // A missing key makes OpenSubKey return null, and the ?. then leaves the value null,
            // so no points are awarded. A non-numeric value makes Convert throw, which the empty
            // catch absorbs, so that check alone scores zero.
            using var prioKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\PriorityControl");
            object? priorityObj = prioKey?.GetValue("Win32PrioritySeparation");
            if (priorityObj != null)
            {
                int separation = Convert.ToInt32(priorityObj);
                // Only these four separation values earn points. Any other value adds nothing and
                // writes no breakdown line.
                if (separation is 22 or 38 or 40 or 42)
                {
                    score += 7;
                    builder.AppendLine("• Short Quantum Foreground Scheduling: +7 pts");
                }
            }
        }
        catch { }

        // 4. Game Responsiveness (Max 7 points: SystemResponsiveness = 0)
        try
        {
            using var multimediaKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile");
            object? respObj = multimediaKey?.GetValue("SystemResponsiveness");
            if (respObj != null && Convert.ToInt32(respObj) == 0)
            {
                score += 7;
                builder.AppendLine("• 100% Gaming CPU Responsiveness (Zero 20% Throttling): +7 pts");
            }
        }
        catch { }

        // 5. Network Throttling Index (Max 7 points: 0xFFFFFFFF)
        try
        {
            using var multimediaKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile");
            object? netObj = multimediaKey?.GetValue("NetworkThrottlingIndex");
            if (netObj != null)
            {
                long throttlingIndex = Convert.ToInt64(netObj);
                // A REG_DWORD of 0xFFFFFFFF comes back as the Int32 value -1, which the first test
                // matches. The uint.MaxValue test matches the same bit pattern when the value
                // arrives as a wider number.
                if (throttlingIndex == -1 || throttlingIndex == uint.MaxValue || Convert.ToInt32(netObj) == -1)
                {
                    score += 7;
                    builder.AppendLine("• Network Packet Throttling Disabled: +7 pts");
                }
            }
        }
        catch { }

        // 6. GameDVR Background Capture (Max 7 points: AllowGameDVR = 0)
        try
        {
            // The machine-wide policy is checked first. Only if it does not disable GameDVR are
            // the per-user GameConfigStore values consulted, and any one of the three matching
            // values there is enough to award the points.
            bool gameDvrOff = false;
            using (var policyKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows\GameDVR"))
            {
                object? allowObj = policyKey?.GetValue("AllowGameDVR");
                if (allowObj != null && Convert.ToInt32(allowObj) == 0)
                {
                    gameDvrOff = true;
                }
            }

            if (!gameDvrOff)
            {
                using var gameConfigKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"System\GameConfigStore");
                object? fseModeObj = gameConfigKey?.GetValue("GameDVR_FSEBehaviorMode");
                object? fseObj = gameConfigKey?.GetValue("GameDVR_FSEBehavior");
                object? dvrEnabledObj = gameConfigKey?.GetValue("GameDVR_Enabled");
                if ((fseModeObj != null && Convert.ToInt32(fseModeObj) == 0) ||
                    (fseObj != null && Convert.ToInt32(fseObj) == 2) ||
                    (dvrEnabledObj != null && Convert.ToInt32(dvrEnabledObj) == 0))
                {
                    gameDvrOff = true;
                }
            }

            if (gameDvrOff)
            {
                score += 7;
                builder.AppendLine("• GameDVR Background Capture Disabled: +7 pts");
            }
        }
        catch { }

        // 7. Diagnostic Telemetry (Max 7 points: AllowTelemetry = 0)
        try
        {
            using var telemetryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows\DataCollection");
            object? telObj = telemetryKey?.GetValue("AllowTelemetry");
            if (telObj != null && Convert.ToInt32(telObj) == 0)
            {
                score += 7;
                builder.AppendLine("• Telemetry & Background Telemetry Stripped: +7 pts");
            }
        }
        catch { }

        // 8. FilterKeys Pro Latency Bypass (Max 10 points)
        try
        {
            // Any exception thrown by FilterKeysService is swallowed, so the check simply scores
            // zero.
            if (FilterKeysService.IsFilterKeysActive())
            {
                score += 10;
                builder.AppendLine("• FilterKeys Pro (0ms Input Latency): +10 pts");
            }
        }
        catch { }

        // 9. RAM Headroom (Max 10 points)
        if (ramUsedPct >= 0)
        {
            // Worked example: 60% used scores 7 points and 90% scores 1. The F0 format rounds only
            // the displayed percentage, not the tier comparison.
            if (ramUsedPct <= 55)
            {
                score += 10;
                builder.AppendLine($"• Optimal RAM Headroom ({ramUsedPct:F0}% Used): +10 pts");
            }
            else if (ramUsedPct <= 75)
            {
                score += 7;
                builder.AppendLine($"• Healthy RAM Headroom ({ramUsedPct:F0}% Used): +7 pts");
            }
            else if (ramUsedPct <= 85)
            {
                score += 4;
                builder.AppendLine($"• Moderate RAM Load ({ramUsedPct:F0}% Used): +4 pts");
            }
            else
            {
                score += 1;
                builder.AppendLine($"• High RAM Pressure ({ramUsedPct:F0}% Used): +1 pt");
            }
        }
        else
        {
            score += 8;
            builder.AppendLine("• Memory Headroom: +8 pts");
        }

        // The lowest possible raw total is 3 + 0 + 1 = 4 (slow timer, no tweaks applied, high RAM
        // use), which the clamp raises to 10.
        score = Math.Clamp(score, 10, 100);

        string statusText;
        string statusGrade;
        string colorHex;
        // Tiers are checked from the highest down, so a score of 82 lands in COMPETITIVE READY and
        // a score of 59 lands in HIGH INPUT DELAY.
        if (score >= 95)
        {
            statusText = "TOURNAMENT READY";
            statusGrade = "ZERO DELAY";
            colorHex = "#10B981"; // Emerald green
        }
        else if (score >= 80)
        {
            statusText = "COMPETITIVE READY";
            statusGrade = "LOW LATENCY";
            colorHex = "#06B6D4"; // Cyan blue
        }
        else if (score >= 60)
        {
            statusText = "MODERATE LATENCY";
            statusGrade = "SUB-OPTIMAL";
            colorHex = "#F59E0B"; // Amber gold
        }
        else
        {
            statusText = "HIGH INPUT DELAY";
            statusGrade = "STOCK WINDOWS";
            colorHex = "#EF4444"; // Critical coral red
        }

        // TrimEnd removes the newline left by the last AppendLine, so the summary does not end
        // with an empty line.
        return new LatencyScoreResult(score, statusText, statusGrade, colorHex, 100, builder.ToString().TrimEnd());
    }
}
