using System.Collections.Generic;

namespace planet_tweaks.Services;

/// <summary>
/// Oyun boost sonucu detaylarını taşıyan kayıt modeli.
/// </summary>
public sealed record GameBoostResult(
    int InitialProcessCount,
    int FinalProcessCount,
    int TerminatedCount,
    long MemoryFreedMb,
    List<string> TerminatedProcesses,
    List<string> KeptProcesses);
