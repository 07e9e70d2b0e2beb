/*
 * Provides small helper classes nested in MainWindow. Each one holds a reference to the window and
 * to controls, so its event handlers can read and write the window's shared state. The clip
 * compressor panel keeps the chosen video path, output folder and resolution in window fields,
 * then passes them to ClipCompressorService together with a cancellation token source stored on
 * the window. The service's progress text comes back through ReportStatus. The key matcher
 * compares one key against tweak titles, names and ids; the restorer uses it to drop entries from
 * the deleted list, save settings and rebuild navigation. The color preview repaints sample
 * elements from the window's accent and background channel bytes.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using planet_tweaks.Domain;
using planet_tweaks.Services;

namespace planet_tweaks;

public partial class MainWindow : Window
{
  /// <summary>
  /// Every field starts as null! and must be assigned before any handler here runs, because the
  /// handlers dereference them without checks.
  /// </summary>
  private sealed class ClipCompressorPanel
  {
    public MainWindow owner = null!;
    public TextBlock inputText = null!;
    public TextBlock outText = null!;
    public Button pill1080 = null!;
    public Button pill720 = null!;
    public TextBlock statusBlock = null!;
    public Button compressBtn = null!;
    public ProgressBar progressBar = null!;

    public void BrowseFfmpeg_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new OpenFileDialog
      {
        Title = "Locate ffmpeg.exe",
        Filter = "FFmpeg Executable (ffmpeg.exe)|ffmpeg.exe|Executable Files (*.exe)|*.exe|All Files (*.*)|*.*"
      };
      if (dlg.ShowDialog() == true)
      {
        // The path goes into a static property on the service before either view is re-rendered.
        ClipCompressorService.CustomFfmpegPath = dlg.FileName;
        owner.ShowNotification("✓ FFmpeg path set: " + dlg.FileName, true);
        // If the clip compressor sub-tab is showing, only that view is redrawn; otherwise
        // RenderWindowsToolsAsync is started without being awaited.
        if (owner._activeRandomSubTab == "clipcompressor")
        {
          owner.RenderRandomClipCompressorView();
          return;
        }
        owner.RenderWindowsToolsAsync();
      }
    }

    public void BrowseVideo_Click(object sender, RoutedEventArgs e)
    {
      var videosDir = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
      // A failure to create the folder is swallowed on purpose, because the next line falls back
      // to the Videos folder whenever the output folder still does not exist.
      if (!Directory.Exists(owner._selectedClipOutputFolder))
      {
        try
        {
          Directory.CreateDirectory(owner._selectedClipOutputFolder);
        }
        catch
        {
        }
      }
      var initialDir = Directory.Exists(owner._selectedClipOutputFolder) ? owner._selectedClipOutputFolder : videosDir;

      var dlg = new OpenFileDialog
      {
        Title = "Select Gaming Clip to Compress (Discord 10MB Ready)",
        Filter = "Video Files (*.mp4;*.mov;*.mkv;*.avi;*.webm)|*.mp4;*.mov;*.mkv;*.avi;*.webm|All Files (*.*)|*.*",
        InitialDirectory = initialDir
      };
      if (dlg.ShowDialog() == true)
      {
        // The path is stored before the size is read, so it stays selected even if the FileInfo
        // step below fails.
        owner._selectedClipVideoPath = dlg.FileName;
        try
        {
          var info = new FileInfo(dlg.FileName);
          // 1048576 is 1024 × 1024, so bytes become MiB; for example 15,728,640 bytes shows as
          // 15.0 MB.
          var sizeMb = info.Length / 1048576.0;
          inputText.Text = $"🎬 {System.IO.Path.GetFileName(dlg.FileName)} ({sizeMb:F1} MB)";
          inputText.Foreground = (Brush)owner.FindResource("TextPrimaryBrush");
        }
        catch
        {
          // Fallback shows the full path and leaves the foreground brush unchanged.
          inputText.Text = dlg.FileName;
        }
      }
    }

    public void BrowseOutputFolder_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new OpenFolderDialog
      {
        Title = "Select Destination Folder for Compressed Clips",
        InitialDirectory = owner._selectedClipOutputFolder
      };
      if (dlg.ShowDialog() == true)
      {
        owner._selectedClipOutputFolder = dlg.FolderName;
        outText.Text = "📁 Output: " + owner._selectedClipOutputFolder;
      }
    }

    /// <summary>
    /// Only the exact text "1080p", ignoring case, selects the 1080p style; any other value falls
    /// through to the 720p branch. The chosen pill takes the accent brush, the other is reset, and
    /// the status text and button label change to match.
    /// </summary>
    public void UpdateResolutionPills()
    {
      if (owner._selectedClipResolution.Equals("1080p", StringComparison.OrdinalIgnoreCase))
      {
        pill1080.Background = (Brush)owner.FindResource("AccentBrush");
        pill1080.Foreground = Brushes.Black;
        pill1080.BorderBrush = (Brush)owner.FindResource("AccentBrush");
        pill720.Background = (Brush)owner.FindResource("SidebarBrush");
        pill720.Foreground = (Brush)owner.FindResource("TextSecondaryBrush");
        pill720.BorderBrush = (Brush)owner.FindResource("CardBorderBrush");
        statusBlock.Text = "Target format: 1920x1080 · libx264 faster · CRF 26 · AAC 128k (Full HD Crisp Mode)";
        compressBtn.Content = "🎬 Transcode to 1080p";
        return;
      }

      pill720.Background = (Brush)owner.FindResource("AccentBrush");
      pill720.Foreground = Brushes.Black;
      pill720.BorderBrush = (Brush)owner.FindResource("AccentBrush");
      pill1080.Background = (Brush)owner.FindResource("SidebarBrush");
      pill1080.Foreground = (Brush)owner.FindResource("TextSecondaryBrush");
      pill1080.BorderBrush = (Brush)owner.FindResource("CardBorderBrush");
      statusBlock.Text = "Target format: 1280x720 · libx264 faster · CRF 28 · AAC 96k (10MB Discord Cap)";
      compressBtn.Content = "⚡ Compress to 10MB";
    }

    public void Pill720_Click(object sender, RoutedEventArgs e)
    {
      owner._selectedClipResolution = "720p";
      UpdateResolutionPills();
    }

    public void Pill1080_Click(object sender, RoutedEventArgs e)
    {
      owner._selectedClipResolution = "1080p";
      UpdateResolutionPills();
    }

    public void OpenOutputFolder_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (!Directory.Exists(owner._selectedClipOutputFolder))
        {
          Directory.CreateDirectory(owner._selectedClipOutputFolder);
        }
        // Quoting the folder keeps a path that contains spaces as a single explorer argument.
        Process.Start(new ProcessStartInfo("explorer.exe", "\"" + owner._selectedClipOutputFolder + "\"") { UseShellExecute = true });
      }
      catch (Exception ex)
      {
        owner.ShowNotification("Failed to open folder: " + ex.Message, false);
      }
    }

    public async void Compress_Click(object sender, RoutedEventArgs e)
    {
      // Precondition: the path must be set and the file must still exist on disk; otherwise
      // nothing changes except a notification.
      if (string.IsNullOrWhiteSpace(owner._selectedClipVideoPath) || !File.Exists(owner._selectedClipVideoPath))
      {
        owner.ShowNotification("Please select a video file first (.mp4, .mov, .mkv, .avi, .webm)!", false);
        return;
      }

      // The button stays disabled during the await, so a second click cannot start an overlapping
      // encode. A new token source replaces the one on the window for each run.
      compressBtn.IsEnabled = false;
      compressBtn.Content = "⏳ Encoding...";
      progressBar.Visibility = Visibility.Visible;
      progressBar.IsIndeterminate = true;
      owner._clipCompressorCts = new CancellationTokenSource();

      var result = await ClipCompressorService.CompressVideoAsync(
        owner._selectedClipVideoPath,
        owner._selectedClipOutputFolder,
        owner._selectedClipResolution,
        ReportStatus,
        owner._clipCompressorCts.Token);

      // These run after the await on the UI context. The label is recomputed from the current
      // resolution with the same test and text that UpdateResolutionPills uses.
      progressBar.Visibility = Visibility.Collapsed;
      progressBar.IsIndeterminate = false;
      compressBtn.IsEnabled = true;
      compressBtn.Content = owner._selectedClipResolution.Equals("1080p", StringComparison.OrdinalIgnoreCase) ? "🎬 Transcode to 1080p" : "⚡ Compress to 10MB";

      // Success shows the message in green; failure adds a ✕ prefix and shows it in red. Both also
      // raise a notification.
      if (result.Success)
      {
        statusBlock.Text = result.Message;
        statusBlock.Foreground = new SolidColorBrush(Color.FromRgb(74, 222, 128));
        owner.ShowNotification(result.Message, true);
      }
      else
      {
        statusBlock.Text = "✕ " + result.Message;
        statusBlock.Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113));
        owner.ShowNotification(result.Message, false);
      }
    }

    /// <summary>
    /// Dispatcher.Invoke runs the update on the UI thread and blocks the caller until it finishes,
    /// so the service can report from any thread. Each report resets the color to the accent brush.
    /// </summary>
    public void ReportStatus(string status)
    {
      owner.Dispatcher.Invoke(() =>
      {
        statusBlock.Text = status;
        statusBlock.Foreground = (Brush)owner.FindResource("AccentBrush");
      });
    }
  }

  /// <summary>
  /// Holds one lookup key shared by the predicates below. The restorer reaches the window through
  /// this matcher's owner field.
  /// </summary>
  private sealed class TweakKeyMatcher
  {
    public string tweakKey = string.Empty;
    public MainWindow owner = null!;

    public bool MatchesTweak(Tweak t)
    {
      // True when the key equals either the title or the id, ignoring case.
      return t.Title.Equals(tweakKey, StringComparison.OrdinalIgnoreCase) || t.Id.Equals(tweakKey, StringComparison.OrdinalIgnoreCase);
    }

    public bool MatchesDefinition(TweakDefinition d)
    {
      // Same rule as MatchesTweak, but compares the definition's Name instead of a Title.
      return d.Name.Equals(tweakKey, StringComparison.OrdinalIgnoreCase) || d.Id.Equals(tweakKey, StringComparison.OrdinalIgnoreCase);
    }
  }

  private sealed class DeletedTweakRestorer
  {
    public string title = string.Empty;
    public string category = string.Empty;
    public TweakKeyMatcher matcher = null!;

    /// <summary>
    /// A deleted-list entry matches if it equals the matcher key or this restorer's title, ignoring
    /// case.
    /// </summary>
    public bool MatchesDeleted(string d)
    {
      return d.Equals(matcher.tweakKey, StringComparison.OrdinalIgnoreCase) || d.Equals(title, StringComparison.OrdinalIgnoreCase);
    }

    public async void Restore_Click(object sender, RoutedEventArgs e)
    {
      var window = matcher.owner;
      // RemoveAll drops every matching entry, including duplicates stored under the key or the
      // title. The list is then saved, navigation is rebuilt, and the deleted tabs are re-rendered
      // from the updated list.
      window.appSettings.DeletedTweaks.RemoveAll(MatchesDeleted);
      await window.appSettings.SaveAsync();

      window.BuildNavigation();
      window.ShowNotification($"↩️ '{title}' restored to {category} category.", true);

      await window.RenderDeletedTabsAsync();
    }
  }

  private sealed partial class ColorCustomizerPreview
  {
    public MainWindow owner = null!;
    public Border previewCard = null!;
    public Border miniWindow = null!;
    public System.Windows.Shapes.Ellipse miniDot = null!;
    public Border bigColorBox = null!;
    public Border mockBtn = null!;
    public Border mockBadge = null!;
    public TextBlock accentChipText = null!;
    public TextBlock bgChipText = null!;
    public Slider rSlider = null!;
    public Slider gSlider = null!;
    public Slider bSlider = null!;
    public TextBlock rValText = null!;
    public TextBlock gValText = null!;
    public TextBlock bValText = null!;
    public TextBox hexBox = null!;
    public Slider bgRSlider = null!;
    public Slider bgGSlider = null!;
    public Slider bgBSlider = null!;
    public TextBlock bgRValText = null!;
    public TextBlock bgGValText = null!;
    public TextBlock bgBValText = null!;
    public TextBox bgHexBox = null!;

    /// <summary>
    /// Builds both colors from the window's six channel bytes and assigns new brushes on every
    /// call.
    /// </summary>
    public void UpdatePreview()
    {
      var accent = Color.FromRgb(owner._customColorR, owner._customColorG, owner._customColorB);
      var background = Color.FromRgb(owner._customBgColorR, owner._customBgColorG, owner._customBgColorB);

      previewCard.Background = new SolidColorBrush(background);
      previewCard.BorderBrush = new SolidColorBrush(accent);
      miniWindow.Background = new SolidColorBrush(background);
      // The mini window border is the background shifted by 30 through ThemeManager.ShiftColor.
      miniWindow.BorderBrush = new SolidColorBrush(ThemeManager.ShiftColor(background, 30));
      miniDot.Fill = new SolidColorBrush(accent);
      bigColorBox.Background = new SolidColorBrush(accent);
      mockBtn.Background = new SolidColorBrush(accent);
      // Alpha 40 out of 255 gives the badge a faint accent tint behind a full-accent border and
      // text.
      mockBadge.Background = new SolidColorBrush(Color.FromArgb(40, owner._customColorR, owner._customColorG, owner._customColorB));
      mockBadge.BorderBrush = new SolidColorBrush(accent);
      ((TextBlock)mockBadge.Child).Foreground = new SolidColorBrush(accent);

      // X2 writes each byte as two uppercase hex digits; for example R=255, G=128, B=0 gives
      // #FF8000.
      accentChipText.Text = $"Button Accent: #{owner._customColorR:X2}{owner._customColorG:X2}{owner._customColorB:X2}";
      accentChipText.Foreground = new SolidColorBrush(accent);
      bgChipText.Text = $"Window Canvas: #{owner._customBgColorR:X2}{owner._customBgColorG:X2}{owner._customBgColorB:X2}";
    }

    /// <summary>
    /// Derives a dark background by taking 8% of each accent channel, truncated, then clamped to
    /// 3–40, 4–45 and 5–55. Example: accent (0, 200, 255) gives R 0 raised to 3, G 16, B 20.4
    /// truncated to 20, so #031014.
    /// </summary>
    public void DeriveBackground_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // The flag is set while the sliders, labels and hex box are written and cleared before
      // UpdatePreview runs.
      owner._updatingColorInternally = true;
      owner._customBgColorR = (byte)Math.Clamp((int)(owner._customColorR * 0.08), 3, 40);
      owner._customBgColorG = (byte)Math.Clamp((int)(owner._customColorG * 0.08), 4, 45);
      owner._customBgColorB = (byte)Math.Clamp((int)(owner._customColorB * 0.08), 5, 55);

      bgRSlider.Value = owner._customBgColorR;
      bgGSlider.Value = owner._customBgColorG;
      bgBSlider.Value = owner._customBgColorB;
      bgRValText.Text = owner._customBgColorR.ToString();
      bgGValText.Text = owner._customBgColorG.ToString();
      bgBValText.Text = owner._customBgColorB.ToString();
      bgHexBox.Text = $"#{owner._customBgColorR:X2}{owner._customBgColorG:X2}{owner._customBgColorB:X2}";
      owner._updatingColorInternally = false;

      UpdatePreview();
    }
  }
}
