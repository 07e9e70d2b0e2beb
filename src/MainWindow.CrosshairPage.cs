using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using planet_tweaks.Services;
using planet_tweaks.Domain;

#nullable enable
namespace planet_tweaks;

public partial class MainWindow : Window
{
  /// <summary>
  /// Builds the whole crosshair studio page in code and returns an already completed task, since no
  /// step here awaits. Each call clears ContentPanel and creates a fresh CrosshairStudioContext, so
  /// controls and handlers from an earlier build are not reused.
  /// </summary>
  private Task RenderCrosshairAsync()
  {
    // Shared state for every handler on this page. Event handlers are bound to this object's
    // methods, so each field must be set before the handler that reads it can fire.
    CrosshairStudioContext studio = new CrosshairStudioContext();
    studio.owner = this;
    ((Panel) this.ContentPanel).Children.Clear();
    this.SectionSummary.Text = "Custom Esports Crosshair Studio Pro · Zero-Delay Hardware Overlay · Interactive Spectrum Canvas · Custom Loadouts";
    // The service is a single shared instance, so the settings shown here are the same ones the
    // overlay draws with.
    studio.crosshairService = CrosshairService.Instance;
    // Opening the studio turns the overlay service on and records that in appSettings before
    // Config is read. The status row built below therefore reflects the service as it is after
    // enabling.
    studio.crosshairService.Enable();
    // The F10 hotkey arrives through the keyboard hook, so the hooks are re-balanced now that the
    // service is on.
    MacroExecutionService.Instance.EnsureHookStatePublic();
    this.appSettings.EnableCrosshairOverlay = true;
    // Holds a reference to the service's live Config. The setters and handlers change this object
    // directly instead of working on a copy.
    studio.config = studio.crosshairService.Config;
    Border border = new Border()
    {
      Background = (Brush) this.FindResource((object) "PanelBrush"),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(12.0),
      Padding = new Thickness(16.0, 10.0, 16.0, 10.0),
      Margin = new Thickness(0.0, 0.0, 0.0, 14.0)
    };
    Grid grid = new Grid();
    grid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    grid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    StackPanel stackPanel2 = new StackPanel();
    ((FrameworkElement) stackPanel2).VerticalAlignment = VerticalAlignment.Center;
    StackPanel stackPanel3 = new StackPanel() { Orientation = Orientation.Horizontal };
    Ellipse ellipse1 = new Ellipse();
    ((FrameworkElement) ellipse1).Width = 9.0;
    ((FrameworkElement) ellipse1).Height = 9.0;
    ((Shape) ellipse1).Fill = studio.config.IsVisible ? (Brush) this.FindResource((object) "AccentBrush") : (Brush) this.FindResource((object) "MutedBrush");
    ((FrameworkElement) ellipse1).Margin = new Thickness(0.0, 0.0, 8.0, 0.0);
    ((FrameworkElement) ellipse1).VerticalAlignment = VerticalAlignment.Center;
    // Kept on the context so the visibility toggle can recolour the dot later without rebuilding
    // the header.
    studio.statusDot = ellipse1;
    ((Panel) stackPanel3).Children.Add((UIElement) studio.statusDot);
    TextBlock textBlock1 = new TextBlock()
    {
      Text = studio.config.IsVisible ? "LIVE HARDWARE OVERLAY ACTIVE (Click-Through)" : "OVERLAY STANDBY / HIDDEN",
      FontWeight = FontWeights.Bold,
      Foreground = studio.config.IsVisible ? (Brush) this.FindResource((object) "AccentBrush") : (Brush) this.FindResource((object) "TextSecondaryBrush"),
      FontSize = 11.5
    };
    ((FrameworkElement) textBlock1).VerticalAlignment = VerticalAlignment.Center;
    // Text and colour are chosen from config.IsVisible only at build time. After that, the toggle
    // handler has to keep them in step.
    studio.statusIndicator = textBlock1;
    ((Panel) stackPanel3).Children.Add((UIElement) studio.statusIndicator);
    ((Panel) stackPanel2).Children.Add((UIElement) stackPanel3);
    TextBlock textBlock2 = new TextBlock()
    {
      Text = "Press F10 anywhere in-game for instant zero-delay toggle · Direct GPU overlay with 0% CPU/GPU overhead",
      Foreground = (Brush) this.FindResource((object) "MutedBrush"),
      FontSize = 10.5
    };
    ((FrameworkElement) textBlock2).Margin = new Thickness(17.0, 2.0, 0.0, 0.0);
    ((Panel) stackPanel2).Children.Add((UIElement) textBlock2);
    ((Panel) grid).Children.Add((UIElement) stackPanel2);
    StackPanel stackPanel4 = new StackPanel() { Orientation = Orientation.Horizontal };
    ((FrameworkElement) stackPanel4).VerticalAlignment = VerticalAlignment.Center;
    Grid.SetColumn((UIElement) stackPanel4, 1);
    Button toggleBtn = new Button()
    {
      Content = (object) (studio.config.IsVisible ? "Hide Overlay (F10)" : "⚡ Show Overlay (F10)"),
      Background = studio.config.IsVisible ? (Brush) this.FindResource((object) "SidebarBrush") : (Brush) this.FindResource((object) "AccentBrush"),
      Foreground = studio.config.IsVisible ? (Brush) this.FindResource((object) "TextPrimaryBrush") : Brushes.Black,
      FontWeight = FontWeights.Bold,
      FontSize = 11.5,
      Padding = new Thickness(14.0, 7.0, 14.0, 7.0),
      Margin = new Thickness(0.0, 0.0, 8.0, 0.0),
      Cursor = Cursors.Hand
    };
    // The toggle button is stored now, but its Click handler is attached only at the end of the
    // build, once every context field it might touch has been assigned.
    studio.toggleBtn = toggleBtn;
    Button destroyBtn = new Button()
    {
      Content = (object) "🛑 Destroy Overlay",
      Background = (Brush) new SolidColorBrush(Color.FromArgb((byte) 30, (byte) 239, (byte) 68, (byte) 68)),
      BorderBrush = (Brush) new SolidColorBrush(Color.FromArgb((byte) 120, (byte) 239, (byte) 68, (byte) 68)),
      Foreground = (Brush) new SolidColorBrush(Color.FromRgb((byte) 252, (byte) 165, (byte) 165)),
      FontWeight = FontWeights.SemiBold,
      FontSize = 11.0,
      Padding = new Thickness(12.0, 7.0, 12.0, 7.0),
      Cursor = Cursors.Hand
    };
    ((Panel) stackPanel4).Children.Add((UIElement) studio.toggleBtn);
    ((Panel) stackPanel4).Children.Add((UIElement) destroyBtn);
    ((Panel) grid).Children.Add((UIElement) stackPanel4);
    ((Decorator) border).Child = (UIElement) grid;
    ((Panel) this.ContentPanel).Children.Add((UIElement) border);
    // Two-column body: a fixed 350-wide left column holds the preview and presets, and the right
    // column takes the remaining width for the controls.
    Grid grid1 = new Grid();
    grid1.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(350.0)
    });
    grid1.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    StackPanel stackPanel6 = new StackPanel()
    {
      Margin = new Thickness(0.0, 0.0, 16.0, 0.0)
    };
    Border border1 = new Border()
    {
      Background = (Brush) new SolidColorBrush(Color.FromRgb((byte) 13, (byte) 13, (byte) 18)),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.2),
      CornerRadius = new CornerRadius(16.0),
      Padding = new Thickness(16.0),
      Margin = new Thickness(0.0, 0.0, 0.0, 16.0)
    };
    StackPanel stackPanel7 = new StackPanel();
    StackPanel stackPanel9 = new StackPanel() { Orientation = Orientation.Horizontal };
    ((FrameworkElement) stackPanel9).Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
    ((Panel) stackPanel9).Children.Add((UIElement) new TextBlock()
    {
      Text = "🎯 LIVE RETICLE HUD PREVIEW",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource((object) "AccentBrush")
    });
    ((Panel) stackPanel7).Children.Add((UIElement) stackPanel9);
    // The 318×318 preview fits inside the 350 column after the card's 16 padding on each side (350
    // − 32 = 318). ClipToBounds keeps large or rotated reticles from drawing outside the square.
    Canvas canvas = new Canvas()
    {
      Width = 318.0,
      Height = 318.0,
      Background = (Brush) new SolidColorBrush(Color.FromRgb((byte) 8, (byte) 8, (byte) 12)),
      ClipToBounds = true
    };
    // RedrawPreview draws into this canvas, so it must be assigned before the first redraw below.
    studio.previewCanvas = canvas;
    TextBlock textBlock3 = new TextBlock()
    {
      Text = $"STYLE: {studio.config.Style.ToUpper()}  ·  ANGLE: {studio.config.RotationAngle:0}°  ·  COLOR: {studio.config.ColorHex.ToUpper()}",
      FontSize = 10.5,
      FontWeight = FontWeights.SemiBold,
      Foreground = (Brush) this.FindResource((object) "TextSecondaryBrush"),
      HorizontalAlignment = HorizontalAlignment.Center,
      Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
    };
    // Set before RedrawPreview runs, because the redraw may also update the telemetry line.
    studio.telemetryBlock = textBlock3;
    // The first draw happens before the canvas is added to the visual tree. The drawing depends
    // only on the canvas's fixed Width and Height, not on a layout pass.
    studio.RedrawPreview();
    ((Panel) stackPanel7).Children.Add((UIElement) new Border()
    {
      CornerRadius = new CornerRadius(12.0),
      ClipToBounds = true,
      Child = ((UIElement) studio.previewCanvas)
    });
    ((Panel) stackPanel7).Children.Add((UIElement) studio.telemetryBlock);
    ((Decorator) border1).Child = (UIElement) stackPanel7;
    ((Panel) stackPanel6).Children.Add((UIElement) border1);
    Border border2 = new Border()
    {
      Background = (Brush) this.FindResource((object) "PanelBrush"),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(16.0),
      Padding = new Thickness(16.0)
    };
    StackPanel stackPanel11 = new StackPanel();
    ((Panel) stackPanel11).Children.Add((UIElement) new TextBlock()
    {
      Text = "💾 CUSTOM LOADOUT MANAGER",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    });
    ((Panel) stackPanel11).Children.Add((UIElement) new TextBlock()
    {
      Text = "Give your crosshair a custom name and save it permanently.",
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource((object) "TextSecondaryBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
    });
    Grid grid2 = new Grid()
    {
      Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
    };
    grid2.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    grid2.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    // An empty or whitespace-only config.Name is shown as a default label, so the box never starts
    // blank.
    TextBox textBox = new TextBox()
    {
      Text = string.IsNullOrWhiteSpace(studio.config.Name) ? "My Custom Reticle" : studio.config.Name,
      Background = (Brush) new SolidColorBrush(Color.FromRgb((byte) 16, (byte) 16, (byte) 22)),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      Foreground = (Brush) this.FindResource((object) "TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      FontSize = 12.0,
      Padding = new Thickness(10.0, 7.0, 10.0, 7.0),
      Margin = new Thickness(0.0, 0.0, 8.0, 0.0)
    };
    // The save handler reads the preset name from this box when it runs, not at build time.
    studio.nameBox = textBox;
    Grid.SetColumn((UIElement) studio.nameBox, 0);
    ((Panel) grid2).Children.Add((UIElement) studio.nameBox);
    Button saveBtn = new Button()
    {
      Content = (object) "💾 Save Preset",
      Background = (Brush) this.FindResource((object) "AccentBrush"),
      Foreground = (Brush) Brushes.Black,
      FontWeight = FontWeights.Bold,
      FontSize = 11.5,
      Padding = new Thickness(12.0, 7.0, 12.0, 7.0),
      Cursor = Cursors.Hand
    };
    Grid.SetColumn((UIElement) saveBtn, 1);
    ((Panel) grid2).Children.Add((UIElement) saveBtn);
    ((Panel) stackPanel11).Children.Add((UIElement) grid2);
    TextBlock textBlock4 = new TextBlock()
    {
      Text = $"SAVED LOADOUTS ({studio.crosshairService.Presets.Count})",
      FontWeight = FontWeights.Bold,
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource((object) "MutedBrush"),
      Margin = new Thickness(0.0, 4.0, 0.0, 6.0)
    };
    // The count is written once here. RefreshPresets and the save handler are where it gets
    // updated later.
    studio.presetsListHeader = textBlock4;
    ((Panel) stackPanel11).Children.Add((UIElement) studio.presetsListHeader);
    ScrollViewer scrollViewer = new ScrollViewer()
    {
      MaxHeight = 220.0,
      VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    };
    StackPanel stackPanel12 = new StackPanel();
    // Preset rows are added by RefreshPresets, which runs after the whole layout exists. The
    // ScrollViewer caps the list at 220 high and scrolls beyond that.
    studio.presetsContainer = stackPanel12;
    scrollViewer.Content = (object) studio.presetsContainer;
    ((Panel) stackPanel11).Children.Add((UIElement) scrollViewer);
    ((Decorator) border2).Child = (UIElement) stackPanel11;
    ((Panel) stackPanel6).Children.Add((UIElement) border2);
    Grid.SetColumn((UIElement) stackPanel6, 0);
    ((Panel) grid1).Children.Add((UIElement) stackPanel6);
    Border border3 = new Border()
    {
      Background = (Brush) this.FindResource((object) "PanelBrush"),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(16.0),
      Padding = new Thickness(20.0, 18.0, 20.0, 18.0)
    };
    StackPanel stackPanel13 = new StackPanel();
    studio.controlsStack = stackPanel13;
    ((Panel) stackPanel13).Children.Add((UIElement) new TextBlock()
    {
      Text = "1. RETICLE STYLE & GEOMETRY",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
    });
    WrapPanel styleButtonsPanel = new WrapPanel();
    ((FrameworkElement) styleButtonsPanel).Margin = new Thickness(0.0, 0.0, 0.0, 18.0);
    (string Key, string Label)[] styleChoices = new (string, string)[12]
    {
      ("Cross", "+ Cross"),
      ("Dot", "● Micro Dot"),
      ("TShape", "┬ T-Shape"),
      ("Circle", "○ Circle"),
      ("CircleDot", "◎ Circle Dot"),
      ("Diamond", "◇ Diamond"),
      ("Box", "□ Box"),
      ("Chevron", "▲ Chevron"),
      ("XCross", "✕ X-Cross"),
      ("Sniper", "✛ Sniper"),
      ("Triangle", "△ Triangle"),
      ("Star", "✳ 8-Point Star")
    };
    // Each entry pairs a style key with its button, so a later style change can restyle the
    // selected button and reset the others by key.
    studio.styleButtons = new List<(string, Button)>();
    // Each iteration creates its own StyleOption, so every button's Click is bound to an object
    // holding that button's own key. The key is assigned before the handler is attached.
    foreach ((string Key, string Label) style in styleChoices)
    {
      StyleOption styleOption = new StyleOption();
      styleOption.parent = studio;
      // The match ignores case, so a stored style such as "cross" still highlights the "Cross"
      // button.
      bool isSelected = styleOption.parent.config.Style.Equals(style.Key, StringComparison.OrdinalIgnoreCase);
      Button button = new Button();
      button.Content = (object) style.Label;
      ((Control) button).Padding = new Thickness(11.0, 6.0, 11.0, 6.0);
      ((FrameworkElement) button).Margin = new Thickness(0.0, 0.0, 6.0, 6.0);
      ((Control) button).Background = isSelected ? (Brush) this.FindResource((object) "AccentBadgeBrush") : (Brush) this.FindResource((object) "SidebarBrush");
      ((Control) button).BorderBrush = isSelected ? (Brush) this.FindResource((object) "AccentBrush") : (Brush) this.FindResource((object) "CardBorderBrush");
      ((Control) button).Foreground = isSelected ? (Brush) this.FindResource((object) "AccentBrush") : (Brush) this.FindResource((object) "TextPrimaryBrush");
      ((Control) button).FontWeight = isSelected ? FontWeights.Bold : FontWeights.Normal;
      ((Control) button).FontSize = 11.5;
      ((FrameworkElement) button).Cursor = Cursors.Hand;
      styleOption.styleKey = style.Key;
      ((ButtonBase) button).Click += new RoutedEventHandler(styleOption.StyleButton_Click);
      styleOption.parent.styleButtons.Add((style.Key, button));
      ((Panel) styleButtonsPanel).Children.Add((UIElement) button);
    }
    ((Panel) stackPanel13).Children.Add((UIElement) styleButtonsPanel);
    ((Panel) stackPanel13).Children.Add((UIElement) new TextBlock()
    {
      Text = "2. RETICLE COLOR STUDIO (MOUSE SPECTRUM & CUSTOM HEX)",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    });
    ((Panel) stackPanel13).Children.Add((UIElement) new TextBlock()
    {
      Text = "Click or drag your mouse across the spectrum bar, input custom HEX codes, or adjust RGB values.",
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource((object) "TextSecondaryBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
    });
    // The spectrum bar is a Border whose background is the hue gradient. It receives the mouse
    // events wired further down.
    Border border4 = new Border()
    {
      Height = 36.0,
      CornerRadius = new CornerRadius(8.0),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      ClipToBounds = true,
      Cursor = Cursors.Hand,
      Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
    };
    studio.spectrumContainer = border4;
    // Horizontal hue sweep in steps of about one sixth: red 0, yellow 0.17, green 0.33, cyan 0.5,
    // blue 0.67, magenta 0.83, and red again at 1.0. The two ends match, so the far left and far
    // right give the same colour.
    LinearGradientBrush gradientBrush = new LinearGradientBrush()
    {
      StartPoint = new Point(0.0, 0.5),
      EndPoint = new Point(1.0, 0.5)
    };
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, (byte) 0, (byte) 0), 0.0));
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, byte.MaxValue, (byte) 0), 0.17));
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb((byte) 0, byte.MaxValue, (byte) 0), 0.33));
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb((byte) 0, byte.MaxValue, byte.MaxValue), 0.5));
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb((byte) 0, (byte) 0, byte.MaxValue), 0.67));
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, (byte) 0, byte.MaxValue), 0.83));
    ((GradientBrush) gradientBrush).GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, (byte) 0, (byte) 0), 1.0));
    studio.spectrumContainer.Background = (Brush) gradientBrush;
    // The Transparent background makes the canvas hit-testable across its full area, so clicks and
    // drags anywhere on the bar reach the container's handlers.
    Canvas canvas1 = new Canvas()
    {
      Height = 36.0,
      Background = (Brush) Brushes.Transparent
    };
    // The thumb is as tall as the bar (36) and 14 wide. It starts at the left edge, and the
    // spectrum handlers move it by changing Canvas.Left.
    Ellipse ellipse2 = new Ellipse();
    ((FrameworkElement) ellipse2).Width = 14.0;
    ((FrameworkElement) ellipse2).Height = 36.0;
    ((Shape) ellipse2).Stroke = (Brush) Brushes.White;
    ((Shape) ellipse2).StrokeThickness = 2.5;
    ((Shape) ellipse2).Fill = (Brush) new SolidColorBrush(Color.FromArgb((byte) 90, (byte) 0, (byte) 0, (byte) 0));
    ((UIElement) ellipse2).IsHitTestVisible = false;
    // Hit testing is off on the thumb, so pressing on the thumb itself still starts a drag on the
    // container underneath.
    studio.spectrumThumb = ellipse2;
    Canvas.SetLeft((UIElement) studio.spectrumThumb, 0.0);
    Canvas.SetTop((UIElement) studio.spectrumThumb, 0.0);
    ((Panel) canvas1).Children.Add((UIElement) studio.spectrumThumb);
    ((Decorator) studio.spectrumContainer).Child = ((UIElement) canvas1);
    ((Panel) stackPanel13).Children.Add((UIElement) studio.spectrumContainer);
    Grid grid3 = new Grid()
    {
      Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
    };
    grid3.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    grid3.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(140.0)
    });
    grid3.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    grid3.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    Border border5 = new Border()
    {
      Width = 42.0,
      Height = 32.0,
      CornerRadius = new CornerRadius(6.0),
      BorderBrush = (Brush) Brushes.White,
      BorderThickness = new Thickness(1.5),
      Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
    };
    studio.colorTile = border5;
    // ConvertFromString throws on a string it cannot parse as a colour. In that case the preview
    // tile falls back to Lime instead of aborting the page build.
    try
    {
      studio.colorTile.Background = (Brush) (SolidColorBrush) new BrushConverter().ConvertFromString(studio.config.ColorHex)!;
    }
    catch
    {
      studio.colorTile.Background = (Brush) Brushes.Lime;
    }
    Grid.SetColumn((UIElement) studio.colorTile, 0);
    ((Panel) grid3).Children.Add((UIElement) studio.colorTile);
    TextBox textBox1 = new TextBox()
    {
      Text = studio.config.ColorHex,
      FontFamily = new FontFamily("Consolas, Courier New"),
      FontSize = 13.0,
      FontWeight = FontWeights.Bold,
      Background = (Brush) new SolidColorBrush(Color.FromRgb((byte) 16, (byte) 16, (byte) 22)),
      Foreground = (Brush) this.FindResource((object) "TextPrimaryBrush"),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      Padding = new Thickness(8.0, 5.0, 8.0, 5.0),
      VerticalContentAlignment = VerticalAlignment.Center,
      Margin = new Thickness(0.0, 0.0, 8.0, 0.0)
    };
    // The hex box starts with the raw stored ColorHex text, even when that text failed to parse
    // for the tile above.
    studio.hexBox = textBox1;
    Grid.SetColumn((UIElement) studio.hexBox, 1);
    ((Panel) grid3).Children.Add((UIElement) studio.hexBox);
    Button button4 = new Button()
    {
      Content = (object) "✓ Set Code",
      Background = (Brush) this.FindResource((object) "SidebarBrush"),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      Foreground = (Brush) this.FindResource((object) "TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      FontSize = 11.0,
      Padding = new Thickness(10.0, 5.0, 10.0, 5.0),
      Cursor = Cursors.Hand
    };
    Grid.SetColumn((UIElement) button4, 2);
    ((Panel) grid3).Children.Add((UIElement) button4);
    ((Panel) stackPanel13).Children.Add((UIElement) grid3);
    // The drag flag begins false. The spectrum handlers use it to tell a drag from a plain mouse
    // move over the bar.
    studio.isDraggingSpectrum = false;
    ((UIElement) studio.spectrumContainer).MouseLeftButtonDown += new MouseButtonEventHandler(studio.Spectrum_MouseLeftButtonDown);
    ((UIElement) studio.spectrumContainer).MouseMove += new MouseEventHandler(studio.Spectrum_MouseMove);
    ((UIElement) studio.spectrumContainer).MouseLeftButtonUp += new MouseButtonEventHandler(studio.Spectrum_MouseLeftButtonUp);
    ((TextBoxBase) studio.hexBox).TextChanged += new TextChangedEventHandler(studio.HexBox_TextChanged);
    ((ButtonBase) button4).Click += new RoutedEventHandler(studio.SetCodeButton_Click);
    ((Panel) stackPanel13).Children.Add((UIElement) new TextBlock()
    {
      Text = "PRO ESPORTS FAVORITE PALETTE",
      FontWeight = FontWeights.Bold,
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource((object) "MutedBrush"),
      Margin = new Thickness(0.0, 10.0, 0.0, 6.0)
    });
    WrapPanel paletteSwatchesPanel = new WrapPanel();
    ((FrameworkElement) paletteSwatchesPanel).Margin = new Thickness(0.0, 0.0, 0.0, 16.0);
    (string Hex, string Name)[] paletteColors = new (string, string)[10]
    {
      ("#00FF66", "Mongraal Neon Green"),
      ("#00FFFF", "TenZ Cyber Cyan"),
      ("#FF007F", "Void Hot Magenta"),
      ("#FFE600", "ScreaM Electric Yellow"),
      ("#FF1E27", "Clix Crimson Red"),
      ("#FFFFFF", "Pure Ghost White"),
      ("#A855F7", "Void Purple"),
      ("#FF8800", "Solar Amber"),
      ("#38BDF8", "Sky Blue"),
      ("#4ADE80", "Mint Green")
    };
    // One PaletteSwatch per colour holds that swatch's hex, so each Click applies its own value.
    // These hex strings are fixed literals, which is why the conversion below is not guarded the
    // way the stored colour is.
    foreach ((string Hex, string Name) color in paletteColors)
    {
      PaletteSwatch paletteSwatch = new PaletteSwatch();
      paletteSwatch.parent = studio;
      Button button = new Button();
      ((FrameworkElement) button).Width = 28.0;
      ((FrameworkElement) button).Height = 28.0;
      ((FrameworkElement) button).Margin = new Thickness(0.0, 0.0, 8.0, 6.0);
      ((Control) button).Padding = new Thickness(0.0);
      ((FrameworkElement) button).Cursor = Cursors.Hand;
      ((Control) button).Background = (Brush) new BrushConverter().ConvertFromString(color.Hex)!;
      ((Control) button).BorderBrush = paletteSwatch.parent.config.ColorHex.Equals(color.Hex, StringComparison.OrdinalIgnoreCase) ? Brushes.White : (Brush) this.FindResource((object) "CardBorderBrush");
      ((Control) button).BorderThickness = new Thickness(1.5);
      ((FrameworkElement) button).ToolTip = (object) color.Name;
      paletteSwatch.chosenHex = color.Hex;
      ((ButtonBase) button).Click += new RoutedEventHandler(paletteSwatch.Swatch_Click);
      ((Panel) paletteSwatchesPanel).Children.Add((UIElement) button);
    }
    ((Panel) stackPanel13).Children.Add((UIElement) paletteSwatchesPanel);
    ((Panel) stackPanel13).Children.Add((UIElement) new TextBlock()
    {
      Text = "3. OUTLINE & VISIBILITY (CONDITIONAL LOCK)",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      Margin = new Thickness(0.0, 4.0, 0.0, 4.0)
    });
    StackPanel stackPanel14 = new StackPanel()
    {
      Margin = new Thickness(0.0, 0.0, 0.0, 16.0)
    };
    CheckBox checkBox = new CheckBox()
    {
      Content = (object) "High-Contrast Outline (Always Visible Over All Surfaces)",
      IsChecked = new bool?(studio.config.ShowOutline),
      Foreground = (Brush) this.FindResource((object) "TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      FontSize = 12.0,
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    };
    studio.outlineCheck = checkBox;
    ((Panel) stackPanel14).Children.Add((UIElement) studio.outlineCheck);
    TextBlock textBlock5 = new TextBlock()
    {
      Text = studio.config.ShowOutline ? "✓ Outline Active — Custom outline color & thickness applied" : "🔒 Outline Disabled — Check \"High-Contrast Outline\" above to customize outline color & thickness",
      FontSize = 11.0,
      Foreground = studio.config.ShowOutline ? (Brush) this.FindResource((object) "AccentBrush") : (Brush) this.FindResource((object) "MutedBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
    };
    studio.outlineStatusHint = textBlock5;
    ((Panel) stackPanel14).Children.Add((UIElement) studio.outlineStatusHint);
    // When the outline is off, the outline colour and thickness controls stay visible but are
    // disabled and dimmed to 0.35 opacity. The outline check handlers switch both of these back.
    Border border6 = new Border()
    {
      Background = (Brush) this.FindResource((object) "SidebarBrush"),
      BorderBrush = (Brush) this.FindResource((object) "CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(10.0),
      Padding = new Thickness(12.0, 10.0, 12.0, 10.0),
      IsEnabled = studio.config.ShowOutline,
      Opacity = studio.config.ShowOutline ? 1.0 : 0.35
    };
    studio.outlineSettingsBox = border6;
    StackPanel stackPanel15 = new StackPanel();
    ((Panel) stackPanel15).Children.Add((UIElement) new TextBlock()
    {
      Text = "OUTLINE COLOR",
      FontWeight = FontWeights.Bold,
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource((object) "TextSecondaryBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    });
    WrapPanel outlineSwatchesPanel = new WrapPanel();
    ((FrameworkElement) outlineSwatchesPanel).Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
    (string Hex, string Name)[] outlineColors = new (string, string)[6]
    {
      ("#000000", "Pure Black (Standard Esports)"),
      ("#0A0A0E", "Deep Obsidian"),
      ("#00FFFF", "Cyber Cyan"),
      ("#FF007F", "Neon Pink"),
      ("#FFFFFF", "Pure White"),
      ("#1E293B", "Dark Slate")
    };
    // Outline swatch buttons are listed on the context so a new selection can reset the borders of
    // the others.
    studio.outlineSwatchButtons = new List<Button>();
    foreach ((string Hex, string Name) color in outlineColors)
    {
      OutlineSwatch outlineSwatch = new OutlineSwatch();
      outlineSwatch.parent = studio;
      // Match against the current outline colour, ignoring case. The live swatch gets an accent
      // border 2 thick, and the rest get a gray border 1 thick.
      bool isLive = outlineSwatch.parent.config.OutlineColorHex.Equals(color.Hex, StringComparison.OrdinalIgnoreCase);
      Button button = new Button();
      ((FrameworkElement) button).Width = 26.0;
      ((FrameworkElement) button).Height = 26.0;
      ((FrameworkElement) button).Margin = new Thickness(0.0, 0.0, 8.0, 4.0);
      ((Control) button).Padding = new Thickness(0.0);
      ((FrameworkElement) button).Cursor = Cursors.Hand;
      ((Control) button).Background = (Brush) new BrushConverter().ConvertFromString(color.Hex)!;
      ((Control) button).BorderBrush = isLive ? (Brush) this.FindResource((object) "AccentBrush") : Brushes.Gray;
      ((Control) button).BorderThickness = new Thickness(isLive ? 2.0 : 1.0);
      ((FrameworkElement) button).ToolTip = (object) color.Name;
      // The swatch keeps a reference to its own button as well as its hex, so its handler can
      // restyle the button that was clicked.
      outlineSwatch.swatchButton = button;
      outlineSwatch.chosenHex = color.Hex;
      ((ButtonBase) outlineSwatch.swatchButton).Click += new RoutedEventHandler(outlineSwatch.OutlineSwatch_Click);
      outlineSwatch.parent.outlineSwatchButtons.Add(outlineSwatch.swatchButton);
      ((Panel) outlineSwatchesPanel).Children.Add((UIElement) outlineSwatch.swatchButton);
    }
    ((Panel) stackPanel15).Children.Add((UIElement) outlineSwatchesPanel);
    StackPanel stackPanel17 = new StackPanel()
    {
      Orientation = Orientation.Horizontal,
      Margin = new Thickness(0.0, 4.0, 0.0, 2.0)
    };
    ((Panel) stackPanel17).Children.Add((UIElement) new TextBlock()
    {
      Text = "Outline Thickness",
      Foreground = (Brush) this.FindResource((object) "TextSecondaryBrush"),
      FontSize = 12.0,
      Width = 130.0
    });
    TextBlock textBlock6 = new TextBlock()
    {
      Text = $"{studio.config.OutlineThickness:0.0}px",
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      FontWeight = FontWeights.Bold,
      FontSize = 12.0
    };
    studio.outlineThickVal = textBlock6;
    ((Panel) stackPanel17).Children.Add((UIElement) studio.outlineThickVal);
    ((Panel) stackPanel15).Children.Add((UIElement) stackPanel17);
    // Outline thickness is limited to 1–5. Snapping is off, so fractional values such as 2.3 are
    // possible. The label formats with one decimal, for example "2.3px".
    Slider slider = new Slider()
    {
      Minimum = 1.0,
      Maximum = 5.0,
      Value = studio.config.OutlineThickness,
      IsSnapToTickEnabled = false,
      IsMoveToPointEnabled = true,
      Cursor = Cursors.Hand,
      SmallChange = 0.5,
      LargeChange = 1.0,
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    };
    studio.outlineThickSlider = slider;
    ((RangeBase) studio.outlineThickSlider).ValueChanged += new RoutedPropertyChangedEventHandler<double>(studio.OutlineThickSlider_ValueChanged);
    ((Panel) stackPanel15).Children.Add((UIElement) studio.outlineThickSlider);
    studio.outlineSettingsBox.Child = ((UIElement) stackPanel15);
    ((Panel) stackPanel14).Children.Add((UIElement) studio.outlineSettingsBox);
    ((Panel) stackPanel13).Children.Add((UIElement) stackPanel14);
    // The Checked and Unchecked handlers are attached after IsChecked was set from config, so
    // building the page does not toggle the outline setting.
    studio.outlineCheck.Checked += new RoutedEventHandler(studio.OutlineCheck_Checked);
    studio.outlineCheck.Unchecked += new RoutedEventHandler(studio.OutlineCheck_Unchecked);
    ((Panel) stackPanel13).Children.Add((UIElement) new TextBlock()
    {
      Text = "4. RETICLE GEOMETRY & ROTATION",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      Margin = new Thickness(0.0, 4.0, 0.0, 8.0)
    });
    // Filled by AddSliderRow under the keys passed below ("size", "thickness", "gap", "opacity",
    // "rotation"). Code that looks up a slider row must use these same strings.
    studio.sliderControls = new Dictionary<string, (Slider, TextBlock)>();
    // Arguments are key, label, minimum, maximum, starting value, setter, unit suffix and a final
    // step-like value. Each row's range is given here: size 2–40, thickness 1–10, gap 0–30.
    studio.AddSliderRow("size", "Reticle Size / Length", 2.0, 40.0, studio.config.Size, new Action<double>(studio.SetSize), "px", 1.0);
    studio.AddSliderRow("thickness", "Line Thickness", 1.0, 10.0, studio.config.Thickness, new Action<double>(studio.SetThickness), "px", 1.0);
    studio.AddSliderRow("gap", "Center Gap", 0.0, 30.0, studio.config.Gap, new Action<double>(studio.SetGap), "px", 1.0);
    // Opacity is stored in config as a fraction but shown in percent. A stored 0.85 starts the
    // slider at 85. The 20–100 range keeps the reticle from being set below 20%.
    studio.AddSliderRow("opacity", "Reticle Opacity", 20.0, 100.0, (double) studio.config.Opacity * 100.0, new Action<double>(studio.SetOpacity), "%", 1.0);
    // The full 0–360 turn. Both ends give the same orientation.
    studio.AddSliderRow("rotation", "Reticle Rotation Angle", 0.0, 360.0, studio.config.RotationAngle, new Action<double>(studio.SetRotation), "°", 1.0);
    StackPanel stackPanel18 = new StackPanel()
    {
      Margin = new Thickness(0.0, 4.0, 0.0, 10.0)
    };
    CheckBox checkBox1 = new CheckBox()
    {
      Content = (object) "Enable Center Aim Reference Dot",
      IsChecked = new bool?(studio.config.ShowDot),
      Foreground = (Brush) this.FindResource((object) "TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    };
    studio.dotCheck = checkBox1;
    // Attached after IsChecked came from config in the initializer, so the initial state does not
    // trigger them.
    studio.dotCheck.Checked += new RoutedEventHandler(studio.DotCheck_Checked);
    studio.dotCheck.Unchecked += new RoutedEventHandler(studio.DotCheck_Unchecked);
    ((Panel) stackPanel18).Children.Add((UIElement) studio.dotCheck);
    StackPanel stackPanel19 = new StackPanel() { Orientation = Orientation.Horizontal };
    ((FrameworkElement) stackPanel19).Margin = new Thickness(0.0, 4.0, 0.0, 2.0);
    ((Panel) stackPanel19).Children.Add((UIElement) new TextBlock()
    {
      Text = "Center Dot Size",
      Foreground = (Brush) this.FindResource((object) "TextSecondaryBrush"),
      FontSize = 12.0,
      Width = 140.0
    });
    TextBlock textBlock7 = new TextBlock()
    {
      Text = $"{studio.config.DotSize:0}px",
      Foreground = (Brush) this.FindResource((object) "AccentBrush"),
      FontWeight = FontWeights.Bold,
      FontSize = 12.0
    };
    studio.dotSizeVal = textBlock7;
    ((Panel) stackPanel19).Children.Add((UIElement) studio.dotSizeVal);
    ((Panel) stackPanel18).Children.Add((UIElement) stackPanel19);
    // Dot size is limited to 1–10. Snapping is not turned on, and the label rounds to whole pixels
    // with "0".
    Slider slider1 = new Slider()
    {
      Minimum = 1.0,
      Maximum = 10.0,
      Value = studio.config.DotSize,
      IsMoveToPointEnabled = true,
      Cursor = Cursors.Hand,
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    };
    studio.dotSizeSlider = slider1;
    // Attached after Value was set from config, for the same reason as the other sliders.
    studio.dotSizeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(studio.DotSizeSlider_ValueChanged);
    ((Panel) stackPanel18).Children.Add((UIElement) studio.dotSizeSlider);
    ((Panel) stackPanel13).Children.Add((UIElement) stackPanel18);
    border3.Child = ((UIElement) stackPanel13);
    Grid.SetColumn((UIElement) border3, 1);
    ((Panel) grid1).Children.Add((UIElement) border3);
    ((Panel) this.ContentPanel).Children.Add((UIElement) grid1);
    // Runs only once presetsContainer and presetsListHeader exist, because it fills the one and
    // may update the other.
    studio.RefreshPresets();
    // The save, toggle and destroy buttons are wired last. By this point every context field their
    // handlers might use has been assigned and the page is in ContentPanel.
    ((ButtonBase) saveBtn).Click += new RoutedEventHandler(studio.SaveButton_Click);
    ((ButtonBase) toggleBtn).Click += new RoutedEventHandler(studio.ToggleButton_Click);
    ((ButtonBase) destroyBtn).Click += new RoutedEventHandler(studio.DestroyButton_Click);
    return Task.CompletedTask;
  }

  private sealed partial class CrosshairStudioContext
  {
    /// <summary>
    /// Every reference field starts as null! and is assigned during RenderCrosshairAsync. Handlers
    /// assume the build has finished before any user input arrives.
    /// </summary>
    public MainWindow owner = null!;
    public CrosshairService crosshairService = null!;
    public CrosshairConfig config = null!;
    public Ellipse statusDot = null!;
    public TextBlock statusIndicator = null!;
    public Button toggleBtn = null!;
    public Canvas previewCanvas = null!;
    public TextBlock telemetryBlock = null!;
    public TextBox nameBox = null!;
    public TextBlock presetsListHeader = null!;
    public StackPanel presetsContainer = null!;
    public StackPanel controlsStack = null!;
    public List<(string, Button)> styleButtons = null!;
    public Border spectrumContainer = null!;
    public Ellipse spectrumThumb = null!;
    public Border colorTile = null!;
    public TextBox hexBox = null!;
    public bool isDraggingSpectrum;
    public CheckBox outlineCheck = null!;
    public TextBlock outlineStatusHint = null!;
    public Border outlineSettingsBox = null!;
    public List<Button> outlineSwatchButtons = null!;
    public TextBlock outlineThickVal = null!;
    public Slider outlineThickSlider = null!;
    public Dictionary<string, (Slider, TextBlock)> sliderControls = null!;
    public CheckBox dotCheck = null!;
    public TextBlock dotSizeVal = null!;
    public Slider dotSizeSlider = null!;
  }

  private sealed partial class StyleOption
  {
    public CrosshairStudioContext parent = null!;
    public string styleKey = "";
  }

  private sealed partial class PaletteSwatch
  {
    public CrosshairStudioContext parent = null!;
    public string chosenHex = "";
  }

  private sealed partial class OutlineSwatch
  {
    public CrosshairStudioContext parent = null!;
    public Button swatchButton = null!;
    public string chosenHex = "";
  }
}
