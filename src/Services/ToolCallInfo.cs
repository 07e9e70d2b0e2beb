namespace planet_tweaks.Services;

/// <summary>
/// An AI action waiting for the user's approval: tool name, "Key = Value" arguments, description and risk.
/// </summary>
public sealed record ToolCallInfo(string ToolName, string Arguments, string Description, ToolRiskLevel Risk);
