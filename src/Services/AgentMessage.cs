using System;
using System.Collections.Generic;

namespace planet_tweaks.Services
{
    /// <summary>
    /// Output from execution of a tool/agent task.
    /// </summary>
    /// <param name="ToolName">name of the tool that was executed</param>
    /// <param name="Success">whether the tool execution succeeded</param>
    /// <param name="Summary">human-readable summary of the execution result</param>
    /// <param name="Data">optional additional structured data returned by the tool</param>
    public sealed record ToolExecutionOutput(
        string ToolName,
        bool Success,
        string Summary,
        object? Data = null
    );

    /// <summary>
    /// Message used in AI agent orchestration.
    /// </summary>
    /// <param name="Sender">Who sent the message</param>
    /// <param name="Content">Text content of the message</param>
    /// <param name="Timestamp">When the message was sent</param>
    /// <param name="ExecutedTools">List of executed tools (optional)</param>
    /// <param name="PendingConfirmation">Pending confirmation details (optional)</param>
    public sealed record AgentMessage(
        string Sender,
        string Content,
        DateTime Timestamp,
        List<ToolExecutionOutput>? ExecutedTools = null,
        ToolCallInfo? PendingConfirmation = null,
        string? ImageAttachmentPath = null  // Path to an attached image
    );
}
