/*
 * Record types that carry diagnostic data: single issues, a scan report that groups them with
 * counts and summary text, and the result of an automatic repair.
 */
using System;
using System.Collections.Generic;

namespace planet_tweaks.Services
{
    /// <summary>
    /// IsRepairable defaults to true, so an issue that cannot be repaired automatically must pass
    /// false explicitly.
    /// </summary>
    public sealed record DiagnosticIssue(
        string Category,
        string Severity,
        string Title,
        string TechnicalDetails,
        string RecommendedFix,
        string ActionType,
        bool IsRepairable = true
    );

    /// <summary>
    /// The three counts are stored as given and are not derived from Issues here.
    /// </summary>
    public sealed record DiagnosticReport(
        DateTime ScanTime,
        int OverallHealthScore,
        int CriticalCount,
        int WarningCount,
        int HealthyCount,
        string PlainEnglishSummary,
        IReadOnlyList<DiagnosticIssue> Issues,
        string GpuDriverInfo,
        string CrashSummary,
        string SystemIntegritySummary
    );

    /// <summary>
    /// FixedActions is a mutable List, so its contents can still change after the record is built.
    /// </summary>
    public sealed record AutoRepairResult(
        bool Success,
        int FixedCount,
        long FreedBytes,
        List<string> FixedActions,
        string Summary
    );
}
