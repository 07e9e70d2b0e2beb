using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using System.Windows.Shapes;
using System.Windows.Threading;
using planet_tweaks.Domain;
using planet_tweaks.Infrastructure;
using planet_tweaks.Services;
using forms = System.Windows.Forms;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    private string _selectedClipVideoPath = string.Empty;
    private CancellationTokenSource? _clipCompressorCts;
    private System.Windows.Threading.DispatcherTimer? _antiGhostingScanTimer;
    private readonly TweakManager tweakManager;
    private readonly SystemInformationService systemInformation;
    private readonly MacroManager macroManager;
    private readonly SystemRestoreService systemRestore;
    private readonly HardwareMonitorService hardwareMonitor;
    private readonly ThemeManager themeManager;
    private readonly UltraProTweaksService uptService;
    private readonly MsiInterruptService msiService;
    private readonly DeepCleanerService cleanerService;
    /// <summary>
    /// Holds one tool call waiting for the user's decision, along with the source that completes
    /// its approval task. A null value means nothing is waiting.
    /// </summary>
    private (ToolCallInfo Call, TaskCompletionSource<bool> Approved)? pendingToolApproval;
    private bool isAiAgentBusy;
    private string? aiChatPendingImage;
    /// <summary>
    /// Set while the gamer-tag fields are filled in by code, so that their change handlers do not
    /// treat the update as user input.
    /// </summary>
    private bool _isUpdatingAccountGamerTagUI;
    private readonly System.Windows.Threading.DispatcherTimer hardwareTimer;
    private ScreenshotService screenshotService;
    private forms.NotifyIcon? trayIcon;
    private NotificationService notificationService;
    private bool isExiting;

    /// <summary>
    /// Number of items shown per page by the paginated views.
    /// </summary>
    private const int PageSize = 16;
    private Action<string, bool>? _antiGhostingKeyHandler;
    private bool _panicToastSubscribed;
    private Grid? _activeTweakTwoColGrid;
    private int _activeTweakGridCount;

    /// <summary>
    /// Starts a new two-column section at the current end of ContentPanel. Every card appended
    /// after this goes into the section until EndTweakTwoColumnGrid is called. Calling it again
    /// without ending opens a fresh grid below the old one, and the old grid takes no further
    /// cards.
    /// </summary>
    private void BeginTweakTwoColumnGrid()
    {
        // The count is reset so the first card of this grid lands in row 0, column 0 and does not
        // follow on from an earlier section's slots.
        _activeTweakGridCount = 0;
        var grid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        // Two equal star columns split the width evenly, whatever each card's content is.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _activeTweakTwoColGrid = grid;
        // The grid is added to the panel before it has any cards, so its place in the page is
        // fixed now, ahead of any content added later.
        ContentPanel.Children.Add(grid);
    }

    /// <summary>
    /// Closes the current section. After this, AppendCardToActiveGrid goes back to full-width
    /// cards, and the finished grid stays in ContentPanel as it is.
    /// </summary>
    private void EndTweakTwoColumnGrid()
    {
        // Clearing the reference is what switches AppendCardToActiveGrid back to full-width
        // placement, and the count is reset along with it.
        _activeTweakTwoColGrid = null;
        _activeTweakGridCount = 0;
    }

    /// <summary>
    /// Places a card in the open two-column grid, or straight into ContentPanel when no grid is
    /// open. Cards fill left to right, then top to bottom, so the fifth card (index 4) lands in row
    /// 2, column 0.
    /// </summary>
    private void AppendCardToActiveGrid(System.Windows.Controls.Border card)
    {
        if (_activeTweakTwoColGrid is null)
        {
            // Without an open grid, the card spans the full width and keeps only the vertical
            // spacing that grid cards use.
            card.Margin = new Thickness(0, 0, 0, 10);
            ContentPanel.Children.Add(card);
            return;
        }

        // The post-increment uses the current count as this card's slot and reserves the next one,
        // so the grid's order always matches the order in which cards were appended.
        int idx = _activeTweakGridCount++;
        int row = idx / 2;
        int col = idx % 2;

        // Rows are only added on demand, one per pair of cards, each sized to its content. An odd
        // card count leaves the last row with only its left cell filled.
        while (_activeTweakTwoColGrid.RowDefinitions.Count <= row)
        {
            _activeTweakTwoColGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        // Left cards get 6 px of right margin and right cards 6 px of left margin, which makes a
        // 12 px gutter between the columns. Both keep the same 10 px bottom spacing as cards
        // placed without a grid.
        card.Margin = col == 0 ? new Thickness(0, 0, 6, 10) : new Thickness(6, 0, 0, 10);
        Grid.SetRow(card, row);
        Grid.SetColumn(card, col);
        _activeTweakTwoColGrid.Children.Add(card);
    }
    /// <summary>
    /// State of the reaction-time test. The green timestamp marks when the target appeared, and the
    /// result is measured from that point.
    /// </summary>
    private LatencyTestState latencyState = LatencyTestState.Idle;
    private long latencyGreenTimestamp;
    private System.Windows.Threading.DispatcherTimer? latencyGreenTimer;

    /// <summary>
    /// Click-speed test state. The score is clicks divided by the time elapsed since cpsStartTime,
    /// and cpsBestScore keeps the highest score from this session.
    /// </summary>
    private int cpsClicks;
    private bool cpsRunning;
    private DateTime cpsStartTime;
    private System.Windows.Threading.DispatcherTimer? cpsTimer;
    private double cpsCurrentScore;
    private double cpsBestScore;

    /// <summary>
    /// Current and highest observed mouse report rate. The reset timer is what allows the live
    /// value to drop back after movement stops.
    /// </summary>
    private double liveMouseHz;
    private double peakMouseHz;
    private System.Windows.Threading.DispatcherTimer? mouseHzResetTimer;

    private bool _showAllRestorePoints = false;
    private bool isOwnerVaultUnlocked = false;
    private string? cachedVaultAllText;
    private MacroDefinition? recordingTargetMacro;
    private string? recordingTargetField;
    private bool isRecording;
    private UltraProProfile? currentUptProfile;
    private SystemSnapshot lastSnapshot;
    private System.Windows.Threading.DispatcherTimer? notificationTimer;
    private TextBlock? cpuLiveValueText;
    private TextBlock? cpuClockText;
    private TextBlock? cpuTempText;
    private ProgressBar? cpuLiveBar;
    private TextBlock? ramLiveValueText;
    private TextBlock? ramUsedText;
    private TextBlock? ramFreeText;
    private ProgressBar? ramLiveBar;
    private TextBlock? gpuLiveValueText;
    private TextBlock? gpuTempText;
    private ProgressBar? gpuLiveBar;
    private UpdateInfo? pendingUpdate;
    private DnsBenchmarkResult? lastDnsBenchmarkResult;
    /// <summary>
    /// Window message sent when the window's size or position is about to change.
    /// </summary>
    private const int WM_GETMINMAXINFO = 0x0024;
    /// <summary>
    /// Makes MonitorFromWindow return the closest monitor instead of null when the window is on no
    /// monitor.
    /// </summary>
    private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;
    /// <summary>
    /// The update flags are combined as a bit mask in SystemParametersInfo's fWinIni argument.
    /// </summary>
    private const uint SPI_SETCURSORS = 0x0057;
    private const uint SPIF_UPDATEINIFILE = 0x01;
    private const uint SPIF_SENDCHANGE = 0x02;

    /// <summary>
    /// PreserveSig keeps the HRESULT as the returned int instead of turning failures into
    /// exceptions, so callers have to check the value themselves.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int attrValue, int attrSize);

    /// <summary>
    /// Window attribute ids and values for DwmSetWindowAttribute. The value is passed by reference
    /// along with its size in bytes, which is 4 for an int.
    /// </summary>
    private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
    private const int DWMWCP_ROUND = 2;
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

    /// <summary>
    /// SetLastError lets a false return be explained through Marshal.GetLastWin32Error right after
    /// the call.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, nint pvParam, uint fWinIni);

    [DllImport("user32.dll")]
    private static extern nint MonitorFromWindow(nint hwnd, uint dwFlags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);

    private string? _lastRightClickTarget = null;
    /// <summary>
    /// Set while code updates the color controls itself, so that their change handlers can tell
    /// those updates apart from user edits.
    /// </summary>
    private bool _updatingColorInternally;
    private bool _isCustomizeModeActive = false;
    private bool _isResizingDrawer = false;
    private Point _drawerResizeStartPoint;
    private double _drawerStartHeight;

    /// <summary>
    /// Static, so the set is shared by every MainWindow instance for the life of the process. A
    /// null value means it has not been filled yet.
    /// </summary>
    private static HashSet<string>? _cachedInstalledPackages;

    private bool isAuthSignUpMode = false;
}
