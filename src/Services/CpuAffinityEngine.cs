/*
 * Reads the processor's core layout through the Windows GetLogicalProcessorInformationEx API and
 * splits the cores into performance and efficiency sets, each held as a 64-bit affinity mask. It
 * then applies those masks to running processes that it finds by executable name. DetectTopology
 * builds a CpuTopologyInfo once and caches it in a static field. OptimizeRunningProcesses starts
 * from that cached result, moves listed game processes onto a performance-core mask (optionally
 * raising them to High priority), and on hybrid parts moves listed background apps onto the
 * efficiency mask. When the native query gives nothing usable, a heuristic topology is used
 * instead, with every logical processor in every mask.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace planet_tweaks.Services;

/// <summary>
/// P-Core affinity controller for hybrid CPUs.
/// Pins competitive games to high-performance cores and confines background apps to efficiency cores.
/// </summary>
public sealed class CpuAffinityEngine
{
    /// <summary>
    /// Relationship value 0 asks the API for one record per physical core, and the same constant is
    /// compared against each record's Relationship field while parsing.
    /// </summary>
    private const int RelationProcessorCore = 0;

    // Executables of common competitive games and game streaming clients
    public static readonly string[] CompetitiveGames =
    [
        "FortniteClient-Win64-Shipping", "FortniteClient-Win64-Shipping_EAC", "FortniteClient-Win64-Shipping_BE", "FortniteLauncher",
        "VALORANT-Win64-Shipping", "cs2", "Overwatch", "RobloxPlayerBeta", "r5apex", "RocketLeague",
        "CallOfDuty", "ModernWarfare", "RainbowSix", "Destiny2", "League of Legends", "Deadlock",
        "GeForceNOW", "GeForceNOWContainer", "GeForceNOWStreamer"
    ];

    // Background apps confined to E-Cores on hybrid CPUs
    public static readonly string[] BackgroundApps =
    [
        "Discord", "Spotify", "chrome", "msedge", "firefox", "brave",
        "EpicGamesLauncher", "EpicWebHelper", "Steam", "steamwebhelper"
    ];

    /// <summary>
    /// Holds the first result of DetectTopology, whether native or heuristic. Once it is set, later
    /// calls return it unchanged, so a different friendlyCpuName passed later has no effect and the
    /// native API is not queried again.
    /// </summary>
    private static CpuTopologyInfo? cachedTopology;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetLogicalProcessorInformationEx(int relationshipType, IntPtr buffer, ref int returnedLength);

    /// <summary>
    /// Detects and returns structured topology including P-Core / E-Core split.
    /// Falls back to a logical-processor heuristic when the native API fails.
    /// </summary>
    public static CpuTopologyInfo DetectTopology(string? friendlyCpuName = null)
    {
        if (cachedTopology is not null) return cachedTopology;

        // Query buffer size
        int size = 0;
        // With a null buffer and a zero length the call fails, but it writes the needed byte count
        // into size, which is why its return value is ignored here.
        GetLogicalProcessorInformationEx(RelationProcessorCore, IntPtr.Zero, ref size);

        // These accumulators are filled from the parsed records; each mask is the OR of the
        // per-core masks in its set.
        int physicalCores = 0;
        int pCores = 0;
        int eCores = 0;
        long pMask = 0;
        long physicalPMask = 0;
        long eMask = 0;
        long fullMask = 0;

        // A size of zero means the first call reported nothing, and control goes straight to the
        // heuristic.
        if (size > 0)
        {
            // This unmanaged buffer is owned here and released in the finally block, including on
            // the return from inside the try.
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // The second call fills the buffer. If it returns false, control leaves the try
                // without a result and the heuristic below runs.
                if (GetLogicalProcessorInformationEx(RelationProcessorCore, buffer, ref size))
                {
                    int offset = 0;
                    var coreEntries = new List<(byte flags, byte efficiencyClass, long mask)>();

                    // Iterate structures (SYSTEM_LOGICAL_PROCESSOR_INFORMATION_EX)
                    // Layout: Relationship (4), Size (4), Processor (PROCESSOR_RELATIONSHIP): Flags (1), EfficiencyClass (1), then GroupMask array (GROUP_AFFINITY 16 bytes)
                    while (offset < size)
                    {
                        // Each record starts with Relationship and Size as 32-bit ints. Size gives
                        // the full record length, so the loop steps by it rather than by a fixed
                        // stride.
                        int relType = Marshal.ReadInt32(buffer, offset);
                        int structSize = Marshal.ReadInt32(buffer, offset + 4);

                        if (relType == RelationProcessorCore)
                        {
                            // Bit 0 of Flags marks a core with more than one logical processor
                            // (SMT); the code treats the highest EfficiencyClass as the
                            // performance class.
                            byte flags = Marshal.ReadByte(buffer, offset + 8);
                            byte efficiencyClass = Marshal.ReadByte(buffer, offset + 9);
                            // Only one 64-bit mask is read per record, at byte 32, so each core
                            // contributes only the logical-processor bits of its first group
                            // entry.
                            long mask = Marshal.ReadInt64(buffer, offset + 32); // GROUP_AFFINITY: Mask (8 bytes) + Group (2 bytes) + Reserved (6 bytes) => Mask starts at offset 32

                            coreEntries.Add((flags, efficiencyClass, mask));
                            // physicalCores counts core records, not logical processors.
                            physicalCores++;
                        }

                        offset += structSize;
                    }

                    // The CPU is hybrid when efficiency classes differ or when SMT and non-SMT cores are mixed.
                    // P-Cores are the cores of the highest efficiency class; with one class only, the SMT cores.
                    byte maxClass = coreEntries.Count > 0 ? coreEntries.Max(c => c.efficiencyClass) : (byte)0;
                    // With no records both classes are 0, which leaves isHybridDetected false.
                    byte minClass = coreEntries.Count > 0 ? coreEntries.Min(c => c.efficiencyClass) : (byte)0;
                    // For example, 8 class-1 SMT cores plus 16 class-0 cores give maxClass 1 and
                    // minClass 0, so the part is hybrid. A part whose cores all share one class is
                    // still hybrid if some cores have the SMT bit and others do not.
                    bool isHybridDetected = maxClass > minClass || coreEntries.Any(c => (c.flags & 1) != 0 && coreEntries.Any(c2 => (c2.flags & 1) == 0));

                    foreach (var (flags, efficiencyClass, mask) in coreEntries)
                    {
                        fullMask |= mask;

                        // On a hybrid part a core is a P-Core only at the top class, and when all
                        // classes are equal only if it has SMT; on a non-hybrid part every core
                        // counts. In the example above the 8 class-1 cores become P-Cores and the
                        // 16 others become E-Cores.
                        bool isPCore = isHybridDetected ? (efficiencyClass == maxClass && (maxClass > minClass || (flags & 1) != 0)) : true;
                        if (isPCore)
                        {
                            pCores++;
                            pMask |= mask;

                            // Physical P-Cores Only (one thread per P-Core)
                            long firstThread = mask & -mask;
                            // mask & -mask keeps only the lowest set bit. A core on logical
                            // processors 2 and 3 has mask 0b1100 (12), and 12 & -12 is 4, so only
                            // processor 2 enters the physical-only mask.
                            physicalPMask |= firstThread;
                        }
                        else
                        {
                            eCores++;
                            eMask |= mask;
                        }
                    }

                    // These lines guard against empty sets: with no P-Core bits every core is
                    // used, and the physical-only mask falls back to the P-Core mask.
                    if (pMask == 0) pMask = fullMask;
                    if (physicalPMask == 0) physicalPMask = pMask;

                    // Counts fall back to Environment.ProcessorCount where no cores were parsed.
                    // IsHybrid also needs at least one E-Core, and ECoreMask falls back to the
                    // full mask when no E-Core bits were found.
                    return cachedTopology = new CpuTopologyInfo
                    {
                        CpuName = friendlyCpuName ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "Processor",
                        PhysicalCoreCount = physicalCores > 0 ? physicalCores : Environment.ProcessorCount,
                        LogicalProcessorCount = Environment.ProcessorCount,
                        PCoreCount = pCores > 0 ? pCores : (physicalCores > 0 ? physicalCores : Environment.ProcessorCount),
                        ECoreCount = eCores,
                        IsHybrid = isHybridDetected && eCores > 0,
                        PCoreMask = pMask,
                        PhysicalPCoresOnlyMask = physicalPMask,
                        ECoreMask = eMask > 0 ? eMask : fullMask,
                        FullMask = fullMask > 0 ? fullMask : (1L << Math.Min(64, Environment.ProcessorCount)) - 1
                    };
                }
            }
            catch
            {
                // fall through to heuristic
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        // Fallback heuristic
        int logicalCount = Environment.ProcessorCount;
        // Shifting a long in C# uses only the low six bits of the count, so 64 or more processors
        // take -1 (all 64 bits set) instead. For example, 12 processors give (1 << 12) - 1 =
        // 0xFFF.
        long fallbackFullMask = logicalCount >= 64 ? -1L : (1L << logicalCount) - 1;

        // The heuristic assumes two logical processors per core, reports no E-Cores and puts every
        // processor in every mask. Game pinning then spans all processors, and background
        // confinement is skipped because IsHybrid is false.
        return cachedTopology = new CpuTopologyInfo
        {
            CpuName = friendlyCpuName ?? "Processor",
            PhysicalCoreCount = Math.Max(1, logicalCount / 2),
            LogicalProcessorCount = logicalCount,
            PCoreCount = Math.Max(1, logicalCount / 2),
            ECoreCount = 0,
            IsHybrid = false,
            PCoreMask = fallbackFullMask,
            PhysicalPCoresOnlyMask = fallbackFullMask,
            ECoreMask = fallbackFullMask,
            FullMask = fallbackFullMask
        };
    }

    /// <summary>
    /// Lock running competitive games to P-Cores + HighPriority, and confine background apps to E-Cores.
    /// </summary>
    public static (int Locked, int ConfinedBackground, string Message) OptimizeRunningProcesses(
        AffinityOptimizationMode mode = AffinityOptimizationMode.AllPCoresWithSmt,
        bool confineBackground = true,
        bool elevatePriority = true)
    {
        var topo = DetectTopology();
        int locked = 0;
        int confined = 0;
        var log = new List<string>();

        // 1. Lock Games to P-Cores
        foreach (var gameName in CompetitiveGames)
        {
            try
            {
                // GetProcessesByName takes the name without the .exe extension and returns every
                // running instance. If the lookup for one name fails, the outer catch skips to the
                // next name.
                foreach (var p in Process.GetProcessesByName(gameName))
                {
                    // Changing a process it cannot modify throws on property access; the inner
                    // catch skips that process, and the finally disposes its handle either way.
                    try
                    {
                        if (p.HasExited) continue;

                        // AllPCoresWithSmt and any other value not listed fall to the default arm,
                        // which uses every P-Core logical processor. PhysicalPCoresOnly uses one
                        // thread per P-Core.
                        long targetMask = mode switch
                        {
                            AffinityOptimizationMode.PhysicalPCoresOnly => topo.PhysicalPCoresOnlyMask,
                            AffinityOptimizationMode.AllCores => topo.FullMask,
                            _ => topo.PCoreMask
                        };

                        // A zero mask is skipped and the process keeps its current affinity, but
                        // the priority step still runs.
                        if (targetMask != 0) p.ProcessorAffinity = (IntPtr)targetMask;
                        if (elevatePriority && p.PriorityClass != ProcessPriorityClass.High)
                        {
                            p.PriorityClass = ProcessPriorityClass.High;
                        }

                        // Counting is per process instance, so two running processes of one game
                        // add 2; a process counts even when elevatePriority is false.
                        locked++;
                        log.Add($"🎮 {p.ProcessName} -> P-Cores Locked (0x{targetMask:X}) + High Priority");
                    }
                    catch { }
                    finally { p.Dispose(); }
                }
            }
            catch { }
        }

        // 2. Confine Background Apps to E-Cores on hybrid CPUs
        if (confineBackground && topo.IsHybrid && topo.ECoreMask != 0)
        {
            // This block is reached only when confinement is requested, the topology is hybrid and
            // the E-Core mask is nonzero, so it never runs on the heuristic topology.
            foreach (var bgName in BackgroundApps)
            {
                try
                {
                    foreach (var p in Process.GetProcessesByName(bgName))
                    {
                        try
                        {
                            if (p.HasExited) continue;
                            p.ProcessorAffinity = (IntPtr)topo.ECoreMask;

                            // Drop priority down if it was elevated
                            if (p.PriorityClass == ProcessPriorityClass.High || p.PriorityClass == ProcessPriorityClass.RealTime)
                            {
                                // Only High and RealTime are lowered, to Normal; Idle, BelowNormal
                                // and AboveNormal are left as they are.
                                p.PriorityClass = ProcessPriorityClass.Normal;
                            }

                            confined++;
                            log.Add($"🛡\uFE0F {p.ProcessName} -> Confined to E-Cores (0x{topo.ECoreMask:X})");
                        }
                        catch { }
                        finally { p.Dispose(); }
                    }
                }
                catch { }
            }
        }

        // The two messages differ only on whether any game process was changed, and the confined
        // count appears in both.
        string resMsg = locked > 0
            ? $"Locked {locked} active game(s) to P-Cores at High Priority ({confined} background apps confined to E-Cores)."
            : $"P-Core Engine active ({confined} background apps confined). Games will be auto-isolated upon launch.";

        return (locked, confined, resMsg);
    }
}
