using System;
using System.Collections.Generic;

namespace planet_tweaks.Services;

/// <summary>
/// Bir sistem tepsisine inen (Session 1+) işlemi temsil eden model sınıfı.
/// </summary>
public sealed class TaskProcessInfo
{
    /// <summary>
    /// İşlemin RAM üzerindeki kullanım boyutu (byte cinsinden).
    /// </summary>
    public long MemoryBytes { get; set; }
    
    /// <summary>
    /// İşlemin RAM kullanımı megabayt (MB) cinsinden.
    /// </summary>
    public double MemoryMb => Math.Round(MemoryBytes / 1048576.0, 1);
    
    /// <summary>
    /// İşlem adı.
    /// </summary>
    public string ProcessName { get; init; } = string.Empty;
    
    /// <summary>
    /// İşlem üzerindeki ekran görünen adı.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;
    
    /// <summary>
    /// İşlem penceresi başlığı.
    /// </summary>
    public string WindowTitle { get; init; } = string.Empty;
    
    /// <summary>
    /// Aynı isimdeki aktif alt işlem veya Helper sayısı.
    /// </summary>
    public int ProcessCount { get; set; } = 1;
    
    /// <summary>
    /// İşlemin Windows PID listesi.
    /// </summary>
    public List<int> Pids { get; } = new();
    
    /// <summary>
    /// İşlemin kritik sistem alanı olduğunu belirtir.
    /// </summary>
    public bool IsProtected { get; init; }
    
    /// <summary>
    /// İşlemin gereksiz RAM israfı olduğunu (Safe Bloat) belirtir.
    /// </summary>
    public bool IsSafeBloat { get; init; }
    
    /// <summary>
    /// İşlemin tepsi optimizasyonundan haric tutulup tutulmayacağını belirtir.
    /// </summary>
    public bool IsUserExcluded { get; set; }
    
    /// <summary>
    /// İşlemin sonlandırma listesine seçildiğini belirtir.
    /// </summary>
    public bool IsSelectedToClose { get; set; } = true;
    
    /// <summary>
    /// İşlemin sınıflandırma kategorisi (Arka Plan / Yardımcı).
    /// </summary>
    public string Category { get; init; } = "Background Process";
    
    /// <summary>
    /// İşlemin bir uygulama olduğunu belirtir.
    /// </summary>
    public bool IsApp { get; init; }
}
