/*
 * Lists the CPU core sets an affinity optimization can target, by core type and SMT.
 */
namespace planet_tweaks.Services;

public enum AffinityOptimizationMode
{
    AllPCoresWithSmt,
    PhysicalPCoresOnly,
    AllCores
}
