namespace planet_tweaks.Services;

/// <summary>
/// Grades a tool's risk from None through High, with None as the default.
/// </summary>
public enum ToolRiskLevel
{
    None,
    Low,
    Medium,
    High
}
