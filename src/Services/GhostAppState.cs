/*
 * Three states for an app: NotInstalled, RunningGhost, or OptimizedDemand.
 */
namespace planet_tweaks.Services;

public enum GhostAppState
{
    NotInstalled,
    RunningGhost,
    OptimizedDemand
}
