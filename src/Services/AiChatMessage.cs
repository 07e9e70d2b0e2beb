/*
 * Holds one chat message as a value-compared record, with optional action and image details.
 */
using System;

namespace planet_tweaks.Services;

/// <summary>
/// Only sender, content and timestamp are required; other values default to false or null.
/// </summary>
public sealed record AiChatMessage(string Sender, string Content, DateTime Timestamp, bool IsActionable = false, string? ActionTweakCategory = null, string? ActionType = null, string? ActionParam = null, string? ExecutionStatus = null, string? ImageAttachmentPath = null);
