/*
 * Builds the clip compressor card for the main window's tools panel. The card has a header that
 * reports whether an ffmpeg executable was found, rows for choosing an input video and an output
 * folder, two resolution preset pills, a hidden progress bar, status text and action buttons. It
 * reads and writes the window fields _selectedClipVideoPath, _selectedClipOutputFolder and
 * _selectedClipResolution, so a rebuilt card shows the choices made earlier. Pill colouring and
 * the compression run are handed to a ClipCompressorPanel that holds references to this card's
 * controls. Locating ffmpeg saves the chosen path and builds a fresh card into index 0 of the
 * tools panel, so the header badge is checked again.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using planet_tweaks.Models;
using planet_tweaks.Services;
using static planet_tweaks.NativeMethods;

namespace planet_tweaks;

public partial class MainWindow : Window
{
    /// <summary>
    /// Each call creates new controls and handlers and caches nothing. Calling it again produces a
    /// card built from the current field values and the current ffmpeg lookup, which is how the
    /// Locate FFmpeg handler refreshes the badge.
    /// </summary>
    private Border CreateClipCompressorHeroCard()
    {
        var card = new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(20, 16, 20, 18),
            Margin = new Thickness(0, 0, 0, 14)
        };

        var sp = new StackPanel();

        // ── FFmpeg Status Checker ──
        var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        // The first column is star-sized and takes the remaining width for the badges; the auto
        // column is only as wide as the Locate FFmpeg button.
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var statusStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        statusStack.Children.Add(new Border
        {
            Background = (Brush)FindResource("AccentBadgeBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new System.Windows.Controls.TextBlock
            {
                Text = "🎬 1-CLICK CLIP COMPRESSOR",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = (Brush)FindResource("AccentBrush")
            }
        });

        // The engine counts as ready only when the lookup returns a non-blank path and a file
        // exists there. This check runs once per build, so the badge does not change until the
        // card is rebuilt.
        string? currentFfmpegPath = ClipCompressorService.FindFfmpegPath();
        bool isFfmpegReady = !string.IsNullOrWhiteSpace(currentFfmpegPath) && System.IO.File.Exists(currentFfmpegPath);

        // The ready and not-found states use two colour sets. Each has a translucent fill (alpha
        // 30 or 40) under an opaque border and opaque text.
        var statusBadge = new Border
        {
            Background = isFfmpegReady ? new SolidColorBrush(Color.FromArgb(30, 34, 197, 94)) : new SolidColorBrush(Color.FromArgb(40, 239, 68, 68)),
            BorderBrush = isFfmpegReady ? new SolidColorBrush(Color.FromRgb(34, 197, 94)) : new SolidColorBrush(Color.FromRgb(239, 68, 68)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(8, 2, 8, 2),
            Child = new System.Windows.Controls.TextBlock
            {
                Text = isFfmpegReady ? "⚡ FFmpeg Engine: Ready" : "⚠️ FFmpeg: Not Found",
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                Foreground = isFfmpegReady ? new SolidColorBrush(Color.FromRgb(134, 239, 172)) : new SolidColorBrush(Color.FromRgb(252, 165, 165))
            }
        };
        statusStack.Children.Add(statusBadge);

        Grid.SetColumn(statusStack, 0);
        headerGrid.Children.Add(statusStack);

        // ── Locate FFmpeg Button ──
        var locateFfmpegBtn = new System.Windows.Controls.Button
        {
            Content = "🔍 Locate FFmpeg",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 10.5,
            Padding = new Thickness(8, 3, 8, 3),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Activates the application's main window before the file dialog is shown.
        locateFfmpegBtn.Click += (s, e) =>
        {
            if (System.Windows.Application.Current.MainWindow is System.Windows.Window w)
            {
                w.Activate();
            }

            // The using declaration disposes the WinForms dialog when the handler returns,
            // whichever branch runs.
            using var dlg = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Locate ffmpeg.exe on your computer",
                Filter = "FFmpeg Executable|ffmpeg.exe|All Files|*.*",
                Multiselect = false
            };

            // Without a native handle the dialog opens unowned; the rebuilt card goes to the same
            // tools panel either way.
            if (win32WindowHandle != IntPtr.Zero)
            {
                // Passing the wrapped native handle makes the window the dialog's owner. Only an
                // OK result saves the path and rebuilds; cancelling changes nothing.
                if (dlg.ShowDialog(new Win32WindowWrapper(win32WindowHandle!.Value)) == WinFormsDialogResult.OK)
                {
                    // The path is saved before the rebuild because the new card calls
                    // FindFfmpegPath again to set its badge.
                    SaveCustomFfmpegPath(dlg.FileName);
                    // Re-build the window UI to reload
                    var newCard = CreateClipCompressorHeroCard();
                    // Assigning into Children[0] swaps the old card out of the tools panel. The
                    // old card, its controls and this handler are dropped, and the new card comes
                    // with its own handlers.
                    ClipCompressorToolsPanel().Children[0] = newCard;
                }
            }
            else
            {
                // With no native handle the dialog is shown unowned. Otherwise this branch does
                // the same save and rebuild as the owned branch.
                if (dlg.ShowDialog() == WinFormsDialogResult.OK)
                {
                    SaveCustomFfmpegPath(dlg.FileName);
                    var newCard = CreateClipCompressorHeroCard();
                    ClipCompressorToolsPanel().Children[0] = newCard;
                }
            }
        };
        Grid.SetColumn(locateFfmpegBtn, 1);
        headerGrid.Children.Add(locateFfmpegBtn);

        sp.Children.Add(headerGrid);

        sp.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = "1-Click Clip Compressor (Discord 10MB Ready)",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            Foreground = (Brush)FindResource("TextPrimaryBrush")
        });

        sp.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = "Transcode raw gameplay clips (.mp4, .mov, .mkv, .avi, .webm) into Discord-ready ~10MB videos using 720p scaling + CRF 28 + 96k AAC. Zero persistent background processes or services run, maintaining 0ms input delay.",
            FontSize = 11.8,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new Thickness(0, 3, 0, 12)
        });

        // A 2x2 grid. Row 0 holds the input path and Select Video, and row 1 holds the output path
        // and Change Folder. The text boxes share the star column and the buttons share the auto
        // column.
        var fileGrid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        fileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        fileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // Declared separately so the Select Video handler and the ClipCompressorPanel can reach
        // the TextBlock. It is assigned inside the Border initializer through an assignment
        // expression.
        System.Windows.Controls.TextBlock inputText;
        // A blank or whitespace stored path shows the supported-format hint in the muted brush.
        // Any other value shows "Selected:" and the path in the primary brush, so a rebuilt card
        // keeps an earlier selection.
        var inputBorder = new Border
        {
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 8, 6),
            Child = inputText = new System.Windows.Controls.TextBlock
            {
                Text = string.IsNullOrWhiteSpace(_selectedClipVideoPath) ? "No video selected... Supported: .mp4, .mov, .mkv, .avi, .webm" : $"Selected: {_selectedClipVideoPath}",
                Foreground = string.IsNullOrWhiteSpace(_selectedClipVideoPath) ? (Brush)FindResource("MutedBrush") : (Brush)FindResource("TextPrimaryBrush"),
                FontSize = 11.5,
                TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            }
        };
        Grid.SetRow(inputBorder, 0);
        Grid.SetColumn(inputBorder, 0);
        fileGrid.Children.Add(inputBorder);

        var browseBtn = new System.Windows.Controls.Button
        {
            Content = "🎬 Select Video",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("AccentBrush"),
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            Padding = new Thickness(14, 8, 14, 8),
            Margin = new Thickness(0, 0, 0, 6),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Works like the locate handler, but it stores the chosen video instead of rebuilding the
        // card.
        browseBtn.Click += (s, e) =>
        {
            if (System.Windows.Application.Current.MainWindow is System.Windows.Window w)
            {
                w.Activate();
            }

            using var dlg = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Select Video Clip for 1-Click Compression",
                Filter = "Video Files|*.mp4;*.mov;*.mkv;*.avi;*.webm|All Files|*.*",
                Multiselect = false
            };
            // The owned and unowned branches do the same work and differ only in whether the
            // dialog gets an owner window.
            if (win32WindowHandle != IntPtr.Zero)
            {
                if (dlg.ShowDialog(new Win32WindowWrapper(win32WindowHandle!.Value)) == WinFormsDialogResult.OK)
                {
                    // The path goes on the window field as well as on the label. A later rebuild,
                    // such as one from Locate FFmpeg, can then show it again.
                    _selectedClipVideoPath = dlg.FileName;
                    inputText.Text = $"Selected: {_selectedClipVideoPath}";
                    inputText.Foreground = (Brush)FindResource("TextPrimaryBrush");
                }
            }
            else
            {
                if (dlg.ShowDialog() == WinFormsDialogResult.OK)
                {
                    _selectedClipVideoPath = dlg.FileName;
                    inputText.Text = $"Selected: {_selectedClipVideoPath}";
                    inputText.Foreground = (Brush)FindResource("TextPrimaryBrush");
                }
            }
        };
        Grid.SetRow(browseBtn, 0);
        Grid.SetColumn(browseBtn, 1);
        fileGrid.Children.Add(browseBtn);

        // Declared outside the initializer so the Change Folder handler and the panel can update
        // the same TextBlock.
        System.Windows.Controls.TextBlock outText;
        // The output folder is interpolated as it stands. A null folder therefore shows only the
        // icon and "Output:".
        var outBorder = new Border
        {
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 8, 0),
            Child = outText = new System.Windows.Controls.TextBlock
            {
                Text = $"📁 Output: {_selectedClipOutputFolder}",
                Foreground = (Brush)FindResource("TextSecondaryBrush"),
                FontSize = 11.5,
                TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            }
        };
        Grid.SetRow(outBorder, 1);
        Grid.SetColumn(outBorder, 0);
        fileGrid.Children.Add(outBorder);

        var chooseFolderBtn = new System.Windows.Controls.Button
        {
            Content = "📁 Change Folder",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 8, 14, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        chooseFolderBtn.Click += (s, e) =>
        {
            // A null, empty or whitespace result from PickFolder leaves the stored folder and the
            // label as they were.
            string folder = ClipCompressorService.PickFolder();
            if (!string.IsNullOrWhiteSpace(folder))
            {
                _selectedClipOutputFolder = folder;
                outText.Text = $"📁 Output: {_selectedClipOutputFolder}";
            }
        };
        Grid.SetRow(chooseFolderBtn, 1);
        Grid.SetColumn(chooseFolderBtn, 1);
        fileGrid.Children.Add(chooseFolderBtn);

        sp.Children.Add(fileGrid);

        // Starts collapsed, so it takes no layout space. The only reference to it that leaves this
        // method is the one handed to the panel.
        var progressBar = new System.Windows.Controls.ProgressBar
        {
            Height = 4,
            IsIndeterminate = false,
            Background = (Brush)FindResource("SidebarBrush"),
            Foreground = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 8),
            Visibility = Visibility.Collapsed
        };
        sp.Children.Add(progressBar);

        // Shows the target format summary until other code changes it; the panel gets a reference
        // to this TextBlock.
        var statusBlock = new System.Windows.Controls.TextBlock
        {
            Text = "Target format: 1280x720 · libx264 faster · CRF 28 · AAC 96k (10MB Discord Cap)",
            FontSize = 11.2,
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            Margin = new Thickness(0, 0, 0, 10)
        };
        sp.Children.Add(statusBlock);

        var controls = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        controls.Margin = new Thickness(0, 0, 0, 12);
        controls.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = "Target Preset: ",
            Foreground = (Brush)FindResource("TextSecondaryBrush"),
            FontSize = 11.5,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        });

        // The pills have no background or border set here. UpdateResolutionPills, called through
        // SelectPreset, is what styles them.
        var pill720 = new System.Windows.Controls.Button
        {
            Content = "⚡ 720p (Discord 10MB Mode)",
            FontSize = 11,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(14, 6, 14, 6),
            Margin = new Thickness(0, 0, 8, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        var pill1080 = new System.Windows.Controls.Button
        {
            Content = "🎬 1080p (Full HD Crisp Mode)",
            FontSize = 11,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(14, 6, 14, 6),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        // Created before the panel so the panel can hold a reference to it. Its Click handler is
        // attached further down, once the panel exists.
        var compressBtn = new System.Windows.Controls.Button
        {
            Content = "⚡ Compress to 10MB",
            Background = (Brush)FindResource("AccentBrush"),
            BorderBrush = (Brush)FindResource("AccentBrush"),
            BorderThickness = new Thickness(1),
            Foreground = Brushes.Black,
            FontWeight = FontWeights.Bold,
            FontSize = 12.5,
            Padding = new Thickness(20, 8, 20, 8),
            Margin = new Thickness(0, 0, 10, 0),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        // The card's controls are handed to one panel object, whose handlers colour the preset
        // pills and run the compression.
        var panel = new ClipCompressorPanel
        {
            owner = this,
            inputText = inputText,
            outText = outText,
            pill720 = pill720,
            pill1080 = pill1080,
            statusBlock = statusBlock,
            compressBtn = compressBtn,
            progressBar = progressBar
        };

        // Any value other than "1080" maps to "720p". For example, "720" stores "720p" and "1080"
        // stores "1080p". The field is written before UpdateResolutionPills runs, so the pills are
        // coloured from the new value.
        void SelectPreset(string preset)
        {
            _selectedClipResolution = preset == "1080" ? "1080p" : "720p";
            panel.UpdateResolutionPills();
        }

        // Calls the panel's handler directly, passing compressBtn as the sender and a new empty
        // RoutedEventArgs. The Compress button therefore routes into the same handler.
        void RunOneClickCompress() => panel.Compress_Click(compressBtn, new RoutedEventArgs());

        pill720.Click += (s, e) => SelectPreset("720");
        pill1080.Click += (s, e) => SelectPreset("1080");

        // Runs on every build after the panel exists, so the pills are coloured at once. It also
        // resets _selectedClipResolution to 720p even if 1080p was chosen before the rebuild.
        SelectPreset("720");

        controls.Children.Add(pill720);
        controls.Children.Add(pill1080);
        sp.Children.Add(controls);

        // A WrapPanel lets the action buttons move to a new line when the card is too narrow to
        // fit both.
        var actionPanel = new WrapPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

        var openFolderBtn = new System.Windows.Controls.Button
        {
            Content = "📂 Open Output Folder",
            Background = (Brush)FindResource("SidebarBrush"),
            BorderBrush = (Brush)FindResource("CardBorderBrush"),
            BorderThickness = new Thickness(1),
            Foreground = (Brush)FindResource("TextPrimaryBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 11.5,
            Padding = new Thickness(14, 8, 14, 8),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Opens the folder through the shell only if it exists right now. A missing folder does
        // nothing, and any exception from starting the process is swallowed.
        openFolderBtn.Click += (s, e) =>
        {
            try
            {
                if (System.IO.Directory.Exists(_selectedClipOutputFolder))
                {
                    // UseShellExecute is required to open a directory path. Without it,
                    // Process.Start would try to run the path as an executable.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = _selectedClipOutputFolder,
                        UseShellExecute = true
                    });
                }
            }
            catch { }
        };

        // Wired here, after RunOneClickCompress is defined, so each click goes through the panel's
        // Compress_Click.
        compressBtn.Click += (s, e) => RunOneClickCompress();

        actionPanel.Children.Add(compressBtn);
        actionPanel.Children.Add(openFolderBtn);
        sp.Children.Add(actionPanel);

        // The stack panel becomes the card's only child. The caller places the returned Border,
        // for example into index 0 of the tools panel.
        card.Child = sp;
        return card;
    }
}
