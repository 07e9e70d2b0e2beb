/*
 * Builds the crosshair editor page inside the window's content panel and switches the crosshair
 * overlay on while doing so. Each render creates a new CrosshairStudioContext that holds the
 * shared crosshair service, its current config and references to the controls that later need
 * updating; the context's methods are the event handlers. StyleOption, PaletteSwatch and
 * OutlineSwatch carry per-button state (the context plus a style key or hex code), so one handler
 * method can serve many buttons. Controls take their starting values from the config before any
 * handler is attached, so those values raise no change events. All work is synchronous, and the
 * method returns an already completed task.
 */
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
  /// Replaces whatever the content panel held with a header card, a fixed-width left column
  /// (preview and loadouts) and a stretching right column (style, colour, outline, geometry and dot
  /// controls). Every call builds a new context and new controls, so references from an earlier
  /// render are no longer on screen.
  /// </summary>
  private Task RenderCrosshairAsync()
  {
    // The context is the single shared state for this render; each handler and helper object
    // created below reaches the controls and config through it.
    CrosshairStudioContext studio = new CrosshairStudioContext();
    studio.owner = this;
    // Clearing first means repeated renders replace the page instead of stacking copies of it
    // under one another.
    this.ContentPanel.Children.Clear();
    this.SectionSummary.Text = "Custom Esports Crosshair Studio Pro · Zero-Delay Hardware Overlay · Interactive Spectrum Canvas · Custom Loadouts";
    studio.crosshairService = CrosshairService.Instance;
    // Opening the page turns the overlay service on, so the header state below reflects a running
    // service.
    studio.crosshairService.Enable();
    // The F10 hotkey arrives through the keyboard hook, so the hooks are re-balanced now that the
    // service is on.
    MacroExecutionService.Instance.EnsureHookStatePublic();
    // The settings flag is raised on each render of this page, whatever value it held before.
    this.appSettings.EnableCrosshairOverlay = true;
    // Every control below reads its starting value from this config object, so it must be set
    // before any of them is built.
    studio.config = studio.crosshairService.Config;
    // The header card spans the full width above the two-column body.
    Border headerCard = new Border()
    {
      Background = (Brush) this.FindResource("PanelBrush"),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(12.0),
      Padding = new Thickness(16.0, 10.0, 16.0, 10.0),
      Margin = new Thickness(0.0, 0.0, 0.0, 14.0)
    };
    // Column 0 stretches to hold the status text; column 1 sizes to the buttons so they stay
    // right-aligned.
    Grid headerGrid = new Grid();
    headerGrid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    headerGrid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    StackPanel headerTextStack = new StackPanel();
    headerTextStack.VerticalAlignment = VerticalAlignment.Center;
    StackPanel statusRow = new StackPanel() { Orientation = Orientation.Horizontal };
    Ellipse statusDotEllipse = new Ellipse();
    statusDotEllipse.Width = 9.0;
    statusDotEllipse.Height = 9.0;
    // The dot, status text and toggle button all branch on the same visibility flag, so the header
    // starts out consistent; the context keeps the dot and text so they can be restyled later.
    statusDotEllipse.Fill = studio.config.IsVisible ? (Brush) this.FindResource("AccentBrush") : (Brush) this.FindResource("MutedBrush");
    statusDotEllipse.Margin = new Thickness(0.0, 0.0, 8.0, 0.0);
    statusDotEllipse.VerticalAlignment = VerticalAlignment.Center;
    studio.statusDot = statusDotEllipse;
    statusRow.Children.Add(studio.statusDot);
    TextBlock statusText = new TextBlock()
    {
      Text = studio.config.IsVisible ? "LIVE HARDWARE OVERLAY ACTIVE (Click-Through)" : "OVERLAY STANDBY / HIDDEN",
      FontWeight = FontWeights.Bold,
      Foreground = studio.config.IsVisible ? (Brush) this.FindResource("AccentBrush") : (Brush) this.FindResource("TextSecondaryBrush"),
      FontSize = 11.5
    };
    statusText.VerticalAlignment = VerticalAlignment.Center;
    studio.statusIndicator = statusText;
    statusRow.Children.Add(studio.statusIndicator);
    headerTextStack.Children.Add(statusRow);
    TextBlock hotkeyHint = new TextBlock()
    {
      Text = "Press F10 anywhere in-game for instant zero-delay toggle · Direct GPU overlay with 0% CPU/GPU overhead",
      Foreground = (Brush) this.FindResource("MutedBrush"),
      FontSize = 10.5
    };
    // The 17px left margin is the 9px dot plus its 8px right margin, which lines the hint up under
    // the status text rather than under the dot.
    hotkeyHint.Margin = new Thickness(17.0, 2.0, 0.0, 0.0);
    headerTextStack.Children.Add(hotkeyHint);
    headerGrid.Children.Add(headerTextStack);
    StackPanel headerButtons = new StackPanel() { Orientation = Orientation.Horizontal };
    headerButtons.VerticalAlignment = VerticalAlignment.Center;
    Grid.SetColumn(headerButtons, 1);
    // The toggle's label and colours invert with visibility: a visible overlay gets a muted "Hide"
    // button, a hidden one gets an accent-coloured "Show" button with black text.
    Button toggleBtn = new Button()
    {
      Content = studio.config.IsVisible ? "Hide Overlay (F10)" : "⚡ Show Overlay (F10)",
      Background = studio.config.IsVisible ? (Brush) this.FindResource("SidebarBrush") : (Brush) this.FindResource("AccentBrush"),
      Foreground = studio.config.IsVisible ? (Brush) this.FindResource("TextPrimaryBrush") : Brushes.Black,
      FontWeight = FontWeights.Bold,
      FontSize = 11.5,
      Padding = new Thickness(14.0, 7.0, 14.0, 7.0),
      Margin = new Thickness(0.0, 0.0, 8.0, 0.0),
      Cursor = Cursors.Hand
    };
    studio.toggleBtn = toggleBtn;
    // The destroy button is styled with low-alpha fills of one red (alpha 30 for the background,
    // 120 for the border) so it reads as a warning next to the toggle.
    Button destroyBtn = new Button()
    {
      Content = "🛑 Destroy Overlay",
      Background = new SolidColorBrush(Color.FromArgb(30, 239, 68, 68)),
      BorderBrush = new SolidColorBrush(Color.FromArgb(120, 239, 68, 68)),
      Foreground = new SolidColorBrush(Color.FromRgb(252, 165, 165)),
      FontWeight = FontWeights.SemiBold,
      FontSize = 11.0,
      Padding = new Thickness(12.0, 7.0, 12.0, 7.0),
      Cursor = Cursors.Hand
    };
    headerButtons.Children.Add(studio.toggleBtn);
    headerButtons.Children.Add(destroyBtn);
    headerGrid.Children.Add(headerButtons);
    headerCard.Child = headerGrid;
    this.ContentPanel.Children.Add(headerCard);
    // Body layout: a fixed 350px left column for preview and loadouts, and a star column taking
    // the remaining width for the controls.
    Grid bodyGrid = new Grid();
    bodyGrid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(350.0)
    });
    bodyGrid.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    // The 16px right margin is the gutter between the two body columns.
    StackPanel leftColumn = new StackPanel()
    {
      Margin = new Thickness(0.0, 0.0, 16.0, 0.0)
    };
    Border previewCard = new Border()
    {
      Background = new SolidColorBrush(Color.FromRgb(13, 13, 18)),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.2),
      CornerRadius = new CornerRadius(16.0),
      Padding = new Thickness(16.0),
      Margin = new Thickness(0.0, 0.0, 0.0, 16.0)
    };
    StackPanel previewStack = new StackPanel();
    StackPanel previewTitleRow = new StackPanel() { Orientation = Orientation.Horizontal };
    previewTitleRow.Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
    previewTitleRow.Children.Add(new TextBlock()
    {
      Text = "🎯 LIVE RETICLE HUD PREVIEW",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource("AccentBrush")
    });
    previewStack.Children.Add(previewTitleRow);
    // The preview is a fixed 318x318 canvas; ClipToBounds keeps shapes drawn past its edges from
    // spilling over neighbouring controls.
    Canvas previewCanvas = new Canvas()
    {
      Width = 318.0,
      Height = 318.0,
      Background = new SolidColorBrush(Color.FromRgb(8, 8, 12)),
      ClipToBounds = true
    };
    studio.previewCanvas = previewCanvas;
    // The telemetry line is formatted from the config at build time, e.g. style "Cross", angle
    // 45.4 and colour "#00ff66" show as "STYLE: CROSS · ANGLE: 45° · COLOR: #00FF66".
    TextBlock telemetryText = new TextBlock()
    {
      Text = $"STYLE: {studio.config.Style.ToUpper()}  ·  ANGLE: {studio.config.RotationAngle:0}°  ·  COLOR: {studio.config.ColorHex.ToUpper()}",
      FontSize = 10.5,
      FontWeight = FontWeights.SemiBold,
      Foreground = (Brush) this.FindResource("TextSecondaryBrush"),
      HorizontalAlignment = HorizontalAlignment.Center,
      Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
    };
    studio.telemetryBlock = telemetryText;
    // The first draw happens here, after previewCanvas and telemetryBlock have both been assigned
    // on the context and before the canvas is wrapped in its rounded border.
    studio.RedrawPreview();
    // The canvas is wrapped in a Border with ClipToBounds so its content is clipped at the card's
    // outline.
    previewStack.Children.Add(new Border()
    {
      CornerRadius = new CornerRadius(12.0),
      ClipToBounds = true,
      Child = studio.previewCanvas
    });
    previewStack.Children.Add(studio.telemetryBlock);
    previewCard.Child = previewStack;
    leftColumn.Children.Add(previewCard);
    Border loadoutCard = new Border()
    {
      Background = (Brush) this.FindResource("PanelBrush"),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(16.0),
      Padding = new Thickness(16.0)
    };
    StackPanel loadoutStack = new StackPanel();
    loadoutStack.Children.Add(new TextBlock()
    {
      Text = "💾 CUSTOM LOADOUT MANAGER",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource("AccentBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    });
    loadoutStack.Children.Add(new TextBlock()
    {
      Text = "Give your crosshair a custom name and save it permanently.",
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource("TextSecondaryBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
    });
    // The name row stretches the text box in column 0 and gives the save button only the width it
    // needs in column 1.
    Grid nameRow = new Grid()
    {
      Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
    };
    nameRow.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    nameRow.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    // A blank or whitespace-only saved name is shown as "My Custom Reticle", so the box never
    // starts empty.
    TextBox nameTextBox = new TextBox()
    {
      Text = string.IsNullOrWhiteSpace(studio.config.Name) ? "My Custom Reticle" : studio.config.Name,
      Background = new SolidColorBrush(Color.FromRgb(16, 16, 22)),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      Foreground = (Brush) this.FindResource("TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      FontSize = 12.0,
      Padding = new Thickness(10.0, 7.0, 10.0, 7.0),
      Margin = new Thickness(0.0, 0.0, 8.0, 0.0)
    };
    studio.nameBox = nameTextBox;
    Grid.SetColumn(studio.nameBox, 0);
    nameRow.Children.Add(studio.nameBox);
    Button saveBtn = new Button()
    {
      Content = "💾 Save Preset",
      Background = (Brush) this.FindResource("AccentBrush"),
      Foreground = Brushes.Black,
      FontWeight = FontWeights.Bold,
      FontSize = 11.5,
      Padding = new Thickness(12.0, 7.0, 12.0, 7.0),
      Cursor = Cursors.Hand
    };
    Grid.SetColumn(saveBtn, 1);
    nameRow.Children.Add(saveBtn);
    loadoutStack.Children.Add(nameRow);
    // The count is captured once here; the header is kept on the context so it can be rewritten
    // when presets change.
    TextBlock presetsHeader = new TextBlock()
    {
      Text = $"SAVED LOADOUTS ({studio.crosshairService.Presets.Count})",
      FontWeight = FontWeights.Bold,
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource("MutedBrush"),
      Margin = new Thickness(0.0, 4.0, 0.0, 6.0)
    };
    studio.presetsListHeader = presetsHeader;
    loadoutStack.Children.Add(studio.presetsListHeader);
    // The preset list scrolls once it passes 220px, so a long list does not push the rest of the
    // left column down.
    ScrollViewer scrollViewer = new ScrollViewer()
    {
      MaxHeight = 220.0,
      VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    };
    StackPanel presetsStack = new StackPanel();
    // The container starts empty and is filled by RefreshPresets once the page is assembled.
    studio.presetsContainer = presetsStack;
    scrollViewer.Content = studio.presetsContainer;
    loadoutStack.Children.Add(scrollViewer);
    loadoutCard.Child = loadoutStack;
    leftColumn.Children.Add(loadoutCard);
    Grid.SetColumn(leftColumn, 0);
    bodyGrid.Children.Add(leftColumn);
    Border controlsCard = new Border()
    {
      Background = (Brush) this.FindResource("PanelBrush"),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(16.0),
      Padding = new Thickness(20.0, 18.0, 20.0, 18.0)
    };
    StackPanel controlsStack = new StackPanel();
    studio.controlsStack = controlsStack;
    controlsStack.Children.Add(new TextBlock()
    {
      Text = "1. RETICLE STYLE & GEOMETRY",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource("AccentBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
    });
    // Style choices pair the key stored in the config with the label shown on the button; the key
    // is what gets compared and saved.
    WrapPanel styleButtonsPanel = new WrapPanel();
    styleButtonsPanel.Margin = new Thickness(0.0, 0.0, 0.0, 18.0);
    (string Key, string Label)[] styleChoices = new (string, string)[]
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
    // Records each (key, button) pair in array order so the selection highlight can be moved
    // between buttons after a click.
    studio.styleButtons = new List<(string, Button)>();
    foreach ((string Key, string Label) style in styleChoices)
    {
      // One StyleOption per button holds that button's key, letting one click handler method know
      // which style was picked.
      StyleOption styleOption = new StyleOption();
      styleOption.parent = studio;
      // The match ignores case, so a stored "circledot" still highlights the "CircleDot" button;
      // if the stored style matches none of the twelve keys, no button starts highlighted.
      bool isSelected = styleOption.parent.config.Style.Equals(style.Key, StringComparison.OrdinalIgnoreCase);
      Button button = new Button();
      button.Content = style.Label;
      button.Padding = new Thickness(11.0, 6.0, 11.0, 6.0);
      button.Margin = new Thickness(0.0, 0.0, 6.0, 6.0);
      // Selected buttons get the accent badge fill, accent border and text, and bold weight; the
      // rest use the sidebar fill with normal weight.
      button.Background = isSelected ? (Brush) this.FindResource("AccentBadgeBrush") : (Brush) this.FindResource("SidebarBrush");
      button.BorderBrush = isSelected ? (Brush) this.FindResource("AccentBrush") : (Brush) this.FindResource("CardBorderBrush");
      button.Foreground = isSelected ? (Brush) this.FindResource("AccentBrush") : (Brush) this.FindResource("TextPrimaryBrush");
      button.FontWeight = isSelected ? FontWeights.Bold : FontWeights.Normal;
      button.FontSize = 11.5;
      button.Cursor = Cursors.Hand;
      styleOption.styleKey = style.Key;
      button.Click += styleOption.StyleButton_Click;
      styleOption.parent.styleButtons.Add((style.Key, button));
      styleButtonsPanel.Children.Add(button);
    }
    controlsStack.Children.Add(styleButtonsPanel);
    controlsStack.Children.Add(new TextBlock()
    {
      Text = "2. RETICLE COLOR STUDIO (MOUSE SPECTRUM & CUSTOM HEX)",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource("AccentBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
    });
    controlsStack.Children.Add(new TextBlock()
    {
      Text = "Click or drag your mouse across the spectrum bar, input custom HEX codes, or adjust RGB values.",
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource("TextSecondaryBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
    });
    // The spectrum bar is a Border whose gradient background is the colour strip and whose child
    // canvas carries the movable thumb.
    Border spectrumBar = new Border()
    {
      Height = 36.0,
      CornerRadius = new CornerRadius(8.0),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      ClipToBounds = true,
      Cursor = Cursors.Hand,
      Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
    };
    studio.spectrumContainer = spectrumBar;
    // Start and end points at y 0.5 make the gradient run left to right across the bar's width.
    LinearGradientBrush gradientBrush = new LinearGradientBrush()
    {
      StartPoint = new Point(0.0, 0.5),
      EndPoint = new Point(1.0, 0.5)
    };
    // Stops step through the hue circle at roughly sixths (red, yellow, green, cyan, blue,
    // magenta) and end on red again, so both ends of the bar are the same colour.
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, 0, 0), 0.0));
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, byte.MaxValue, 0), 0.17));
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(0, byte.MaxValue, 0), 0.33));
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(0, byte.MaxValue, byte.MaxValue), 0.5));
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(0, 0, byte.MaxValue), 0.67));
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, 0, byte.MaxValue), 0.83));
    gradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(byte.MaxValue, 0, 0), 1.0));
    studio.spectrumContainer.Background = gradientBrush;
    // The transparent background makes the whole canvas hit-testable, so presses anywhere on the
    // bar produce mouse events that reach the container's handlers.
    Canvas spectrumCanvas = new Canvas()
    {
      Height = 36.0,
      Background = Brushes.Transparent
    };
    // The thumb is as tall as the bar, with a white stroke and a semi-transparent dark fill so it
    // shows over any hue.
    Ellipse spectrumThumb = new Ellipse();
    spectrumThumb.Width = 14.0;
    spectrumThumb.Height = 36.0;
    spectrumThumb.Stroke = Brushes.White;
    spectrumThumb.StrokeThickness = 2.5;
    spectrumThumb.Fill = new SolidColorBrush(Color.FromArgb(90, 0, 0, 0));
    // With hit testing off, the thumb never takes the mouse, so dragging on top of it still counts
    // as input on the spectrum.
    spectrumThumb.IsHitTestVisible = false;
    studio.spectrumThumb = spectrumThumb;
    // The thumb starts at the left edge; its position is not derived from the current colour at
    // this point.
    Canvas.SetLeft(studio.spectrumThumb, 0.0);
    Canvas.SetTop(studio.spectrumThumb, 0.0);
    spectrumCanvas.Children.Add(studio.spectrumThumb);
    studio.spectrumContainer.Child = spectrumCanvas;
    controlsStack.Children.Add(studio.spectrumContainer);
    // Columns: auto for the colour tile, a fixed 140px for the hex box, auto for the set button,
    // and a star column that absorbs spare width.
    Grid colorCodeRow = new Grid()
    {
      Margin = new Thickness(0.0, 0.0, 0.0, 12.0)
    };
    colorCodeRow.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    colorCodeRow.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(140.0)
    });
    colorCodeRow.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = GridLength.Auto
    });
    colorCodeRow.ColumnDefinitions.Add(new ColumnDefinition()
    {
      Width = new GridLength(1.0, GridUnitType.Star)
    });
    Border colorTile = new Border()
    {
      Width = 42.0,
      Height = 32.0,
      CornerRadius = new CornerRadius(6.0),
      BorderBrush = Brushes.White,
      BorderThickness = new Thickness(1.5),
      Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
    };
    studio.colorTile = colorTile;
    // The stored hex may not parse, or may not give a solid brush; any exception falls back to a
    // lime tile so the page still builds.
    try
    {
      studio.colorTile.Background = (SolidColorBrush) new BrushConverter().ConvertFromString(studio.config.ColorHex)!;
    }
    catch
    {
      studio.colorTile.Background = Brushes.Lime;
    }
    Grid.SetColumn(studio.colorTile, 0);
    colorCodeRow.Children.Add(studio.colorTile);
    // The hex box shows the stored string exactly as saved, even when the tile fell back to lime
    // above.
    TextBox hexBox = new TextBox()
    {
      Text = studio.config.ColorHex,
      FontFamily = new FontFamily("Consolas, Courier New"),
      FontSize = 13.0,
      FontWeight = FontWeights.Bold,
      Background = new SolidColorBrush(Color.FromRgb(16, 16, 22)),
      Foreground = (Brush) this.FindResource("TextPrimaryBrush"),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      Padding = new Thickness(8.0, 5.0, 8.0, 5.0),
      VerticalContentAlignment = VerticalAlignment.Center,
      Margin = new Thickness(0.0, 0.0, 8.0, 0.0)
    };
    studio.hexBox = hexBox;
    Grid.SetColumn(studio.hexBox, 1);
    colorCodeRow.Children.Add(studio.hexBox);
    Button setCodeBtn = new Button()
    {
      Content = "✓ Set Code",
      Background = (Brush) this.FindResource("SidebarBrush"),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      Foreground = (Brush) this.FindResource("TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      FontSize = 11.0,
      Padding = new Thickness(10.0, 5.0, 10.0, 5.0),
      Cursor = Cursors.Hand
    };
    Grid.SetColumn(setCodeBtn, 2);
    colorCodeRow.Children.Add(setCodeBtn);
    controlsStack.Children.Add(colorCodeRow);
    // The drag flag is cleared before the mouse handlers are attached, so a move before any press
    // is not treated as a drag.
    studio.isDraggingSpectrum = false;
    // Press, move and release are all attached to the container, so the whole bar, not just the
    // thumb, responds to clicks and drags.
    studio.spectrumContainer.MouseLeftButtonDown += studio.Spectrum_MouseLeftButtonDown;
    studio.spectrumContainer.MouseMove += studio.Spectrum_MouseMove;
    studio.spectrumContainer.MouseLeftButtonUp += studio.Spectrum_MouseLeftButtonUp;
    // TextChanged is attached after the box's text was set in its initializer, so the starting
    // value does not fire the handler.
    studio.hexBox.TextChanged += studio.HexBox_TextChanged;
    setCodeBtn.Click += studio.SetCodeButton_Click;
    controlsStack.Children.Add(new TextBlock()
    {
      Text = "PRO ESPORTS FAVORITE PALETTE",
      FontWeight = FontWeights.Bold,
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource("MutedBrush"),
      Margin = new Thickness(0.0, 10.0, 0.0, 6.0)
    });
    WrapPanel paletteSwatchesPanel = new WrapPanel();
    paletteSwatchesPanel.Margin = new Thickness(0.0, 0.0, 0.0, 16.0);
    (string Hex, string Name)[] paletteColors = new (string, string)[]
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
    foreach ((string Hex, string Name) color in paletteColors)
    {
      // Each swatch button gets its own PaletteSwatch holding the context and the hex it applies
      // when clicked.
      PaletteSwatch paletteSwatch = new PaletteSwatch();
      paletteSwatch.parent = studio;
      Button button = new Button();
      button.Width = 28.0;
      button.Height = 28.0;
      button.Margin = new Thickness(0.0, 0.0, 8.0, 6.0);
      button.Padding = new Thickness(0.0);
      button.Cursor = Cursors.Hand;
      button.Background = (Brush) new BrushConverter().ConvertFromString(color.Hex)!;
      // The swatch matching the current colour gets a white border; the compare ignores case, so a
      // stored "#00ff66" marks the "#00FF66" swatch.
      button.BorderBrush = paletteSwatch.parent.config.ColorHex.Equals(color.Hex, StringComparison.OrdinalIgnoreCase) ? Brushes.White : (Brush) this.FindResource("CardBorderBrush");
      button.BorderThickness = new Thickness(1.5);
      button.ToolTip = color.Name;
      paletteSwatch.chosenHex = color.Hex;
      button.Click += paletteSwatch.Swatch_Click;
      paletteSwatchesPanel.Children.Add(button);
    }
    controlsStack.Children.Add(paletteSwatchesPanel);
    controlsStack.Children.Add(new TextBlock()
    {
      Text = "3. OUTLINE & VISIBILITY (CONDITIONAL LOCK)",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource("AccentBrush"),
      Margin = new Thickness(0.0, 4.0, 0.0, 4.0)
    });
    StackPanel outlineSection = new StackPanel()
    {
      Margin = new Thickness(0.0, 0.0, 0.0, 16.0)
    };
    // IsChecked is set here before Checked or Unchecked are attached further down, so building the
    // box does not run those handlers.
    CheckBox outlineCheck = new CheckBox()
    {
      Content = "High-Contrast Outline (Always Visible Over All Surfaces)",
      IsChecked = studio.config.ShowOutline,
      Foreground = (Brush) this.FindResource("TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      FontSize = 12.0,
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    };
    studio.outlineCheck = outlineCheck;
    outlineSection.Children.Add(studio.outlineCheck);
    // The hint text and colour switch on ShowOutline, matching the enabled state of the settings
    // box below.
    TextBlock outlineHint = new TextBlock()
    {
      Text = studio.config.ShowOutline ? "✓ Outline Active — Custom outline color & thickness applied" : "🔒 Outline Disabled — Check \"High-Contrast Outline\" above to customize outline color & thickness",
      FontSize = 11.0,
      Foreground = studio.config.ShowOutline ? (Brush) this.FindResource("AccentBrush") : (Brush) this.FindResource("MutedBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
    };
    studio.outlineStatusHint = outlineHint;
    outlineSection.Children.Add(studio.outlineStatusHint);
    // When the outline is off, the box is disabled, which in WPF also disables every control
    // inside it, and it is dimmed to 35% opacity to show the lock.
    Border outlineSettingsBox = new Border()
    {
      Background = (Brush) this.FindResource("SidebarBrush"),
      BorderBrush = (Brush) this.FindResource("CardBorderBrush"),
      BorderThickness = new Thickness(1.0),
      CornerRadius = new CornerRadius(10.0),
      Padding = new Thickness(12.0, 10.0, 12.0, 10.0),
      IsEnabled = studio.config.ShowOutline,
      Opacity = studio.config.ShowOutline ? 1.0 : 0.35
    };
    studio.outlineSettingsBox = outlineSettingsBox;
    StackPanel outlineSettingsStack = new StackPanel();
    outlineSettingsStack.Children.Add(new TextBlock()
    {
      Text = "OUTLINE COLOR",
      FontWeight = FontWeights.Bold,
      FontSize = 11.0,
      Foreground = (Brush) this.FindResource("TextSecondaryBrush"),
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    });
    WrapPanel outlineSwatchesPanel = new WrapPanel();
    outlineSwatchesPanel.Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
    (string Hex, string Name)[] outlineColors = new (string, string)[]
    {
      ("#000000", "Pure Black (Standard Esports)"),
      ("#0A0A0E", "Deep Obsidian"),
      ("#00FFFF", "Cyber Cyan"),
      ("#FF007F", "Neon Pink"),
      ("#FFFFFF", "Pure White"),
      ("#1E293B", "Dark Slate")
    };
    // All outline swatch buttons are collected so their borders can be restyled together when a
    // different outline colour is chosen.
    studio.outlineSwatchButtons = new List<Button>();
    foreach ((string Hex, string Name) color in outlineColors)
    {
      OutlineSwatch outlineSwatch = new OutlineSwatch();
      outlineSwatch.parent = studio;
      // Case-insensitive match against the stored outline colour; the matching swatch gets a 2px
      // accent border, the rest a 1px grey one.
      bool isLive = outlineSwatch.parent.config.OutlineColorHex.Equals(color.Hex, StringComparison.OrdinalIgnoreCase);
      Button button = new Button();
      button.Width = 26.0;
      button.Height = 26.0;
      button.Margin = new Thickness(0.0, 0.0, 8.0, 4.0);
      button.Padding = new Thickness(0.0);
      button.Cursor = Cursors.Hand;
      button.Background = (Brush) new BrushConverter().ConvertFromString(color.Hex)!;
      button.BorderBrush = isLive ? (Brush) this.FindResource("AccentBrush") : Brushes.Gray;
      button.BorderThickness = new Thickness(isLive ? 2.0 : 1.0);
      button.ToolTip = color.Name;
      // The swatch object keeps its own button as well as the hex, unlike the palette swatches, so
      // its handler can reach the specific button that was clicked.
      outlineSwatch.swatchButton = button;
      outlineSwatch.chosenHex = color.Hex;
      outlineSwatch.swatchButton.Click += outlineSwatch.OutlineSwatch_Click;
      outlineSwatch.parent.outlineSwatchButtons.Add(outlineSwatch.swatchButton);
      outlineSwatchesPanel.Children.Add(outlineSwatch.swatchButton);
    }
    outlineSettingsStack.Children.Add(outlineSwatchesPanel);
    StackPanel outlineThicknessRow = new StackPanel()
    {
      Orientation = Orientation.Horizontal,
      Margin = new Thickness(0.0, 4.0, 0.0, 2.0)
    };
    outlineThicknessRow.Children.Add(new TextBlock()
    {
      Text = "Outline Thickness",
      Foreground = (Brush) this.FindResource("TextSecondaryBrush"),
      FontSize = 12.0,
      Width = 130.0
    });
    // Formatted to one decimal because the outline slider is continuous, e.g. a value of 3 shows
    // as "3.0px" and 2.5 as "2.5px".
    TextBlock outlineThicknessValue = new TextBlock()
    {
      Text = $"{studio.config.OutlineThickness:0.0}px",
      Foreground = (Brush) this.FindResource("AccentBrush"),
      FontWeight = FontWeights.Bold,
      FontSize = 12.0
    };
    studio.outlineThickVal = outlineThicknessValue;
    outlineThicknessRow.Children.Add(studio.outlineThickVal);
    outlineSettingsStack.Children.Add(outlineThicknessRow);
    // Range 1 to 5 with snapping off, so values between the 0.5 small-change steps are possible;
    // IsMoveToPointEnabled jumps the thumb to where the track is clicked.
    Slider outlineThicknessSlider = new Slider()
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
    studio.outlineThickSlider = outlineThicknessSlider;
    // ValueChanged is attached after Value was set in the initializer, so the starting thickness
    // raises no event.
    studio.outlineThickSlider.ValueChanged += studio.OutlineThickSlider_ValueChanged;
    outlineSettingsStack.Children.Add(studio.outlineThickSlider);
    studio.outlineSettingsBox.Child = outlineSettingsStack;
    outlineSection.Children.Add(studio.outlineSettingsBox);
    controlsStack.Children.Add(outlineSection);
    // The outline checkbox handlers are attached only after the settings box and swatches exist,
    // since toggling it changes the box's state.
    studio.outlineCheck.Checked += studio.OutlineCheck_Checked;
    studio.outlineCheck.Unchecked += studio.OutlineCheck_Unchecked;
    controlsStack.Children.Add(new TextBlock()
    {
      Text = "4. RETICLE GEOMETRY & ROTATION",
      FontWeight = FontWeights.Bold,
      FontSize = 12.0,
      Foreground = (Brush) this.FindResource("AccentBrush"),
      Margin = new Thickness(0.0, 4.0, 0.0, 8.0)
    });
    // The dictionary must exist before the AddSliderRow calls below, which each take a key such as
    // "size" or "rotation".
    studio.sliderControls = new Dictionary<string, (Slider, TextBlock)>();
    // Each row passes a key, label, minimum, maximum, starting value from the config, setter, unit
    // suffix and step of 1.
    studio.AddSliderRow("size", "Reticle Size / Length", 2.0, 40.0, studio.config.Size, studio.SetSize, "px", 1.0);
    studio.AddSliderRow("thickness", "Line Thickness", 1.0, 10.0, studio.config.Thickness, studio.SetThickness, "px", 1.0);
    studio.AddSliderRow("gap", "Center Gap", 0.0, 30.0, studio.config.Gap, studio.SetGap, "px", 1.0);
    // Opacity is scaled by 100 for display, so a stored 0.85 starts the 20–100 slider at 85.
    studio.AddSliderRow("opacity", "Reticle Opacity", 20.0, 100.0, studio.config.Opacity * 100.0, studio.SetOpacity, "%", 1.0);
    // Rotation covers a full turn, 0 to 360 degrees.
    studio.AddSliderRow("rotation", "Reticle Rotation Angle", 0.0, 360.0, studio.config.RotationAngle, studio.SetRotation, "°", 1.0);
    StackPanel dotSection = new StackPanel()
    {
      Margin = new Thickness(0.0, 4.0, 0.0, 10.0)
    };
    // The dot checkbox gets its starting state from the config before its handlers are attached on
    // the next lines.
    CheckBox dotCheck = new CheckBox()
    {
      Content = "Enable Center Aim Reference Dot",
      IsChecked = studio.config.ShowDot,
      Foreground = (Brush) this.FindResource("TextPrimaryBrush"),
      FontWeight = FontWeights.SemiBold,
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    };
    studio.dotCheck = dotCheck;
    studio.dotCheck.Checked += studio.DotCheck_Checked;
    studio.dotCheck.Unchecked += studio.DotCheck_Unchecked;
    dotSection.Children.Add(studio.dotCheck);
    StackPanel dotSizeRow = new StackPanel() { Orientation = Orientation.Horizontal };
    dotSizeRow.Margin = new Thickness(0.0, 4.0, 0.0, 2.0);
    dotSizeRow.Children.Add(new TextBlock()
    {
      Text = "Center Dot Size",
      Foreground = (Brush) this.FindResource("TextSecondaryBrush"),
      FontSize = 12.0,
      Width = 140.0
    });
    // Whole-pixel format: a dot size of 3.6 shows as "4px".
    TextBlock dotSizeValue = new TextBlock()
    {
      Text = $"{studio.config.DotSize:0}px",
      Foreground = (Brush) this.FindResource("AccentBrush"),
      FontWeight = FontWeights.Bold,
      FontSize = 12.0
    };
    studio.dotSizeVal = dotSizeValue;
    dotSizeRow.Children.Add(studio.dotSizeVal);
    dotSection.Children.Add(dotSizeRow);
    // Dot size ranges from 1 to 10; Value comes from the config before ValueChanged is attached,
    // so building the slider fires no handler.
    Slider dotSizeSlider = new Slider()
    {
      Minimum = 1.0,
      Maximum = 10.0,
      Value = studio.config.DotSize,
      IsMoveToPointEnabled = true,
      Cursor = Cursors.Hand,
      Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
    };
    studio.dotSizeSlider = dotSizeSlider;
    studio.dotSizeSlider.ValueChanged += studio.DotSizeSlider_ValueChanged;
    dotSection.Children.Add(studio.dotSizeSlider);
    controlsStack.Children.Add(dotSection);
    controlsCard.Child = controlsStack;
    Grid.SetColumn(controlsCard, 1);
    bodyGrid.Children.Add(controlsCard);
    // The body is added after the header, so the header card sits above both columns.
    this.ContentPanel.Children.Add(bodyGrid);
    // Presets are filled only after the page is in the content panel and the list header and
    // container have been assigned.
    studio.RefreshPresets();
    // Save, toggle and destroy are wired last, once every control and field on the context they
    // rely on has been set.
    saveBtn.Click += studio.SaveButton_Click;
    toggleBtn.Click += studio.ToggleButton_Click;
    destroyBtn.Click += studio.DestroyButton_Click;
    // Nothing is awaited; the whole page is built on the calling thread before this returns.
    return Task.CompletedTask;
  }

  private sealed partial class CrosshairStudioContext
  {
    /// <summary>
    /// Lets handlers reach window resources and members.
    /// </summary>
    public MainWindow owner = null!;
    public CrosshairService crosshairService = null!;
    /// <summary>
    /// The config the page edits and reads its starting values from.
    /// </summary>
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
    /// <summary>
    /// Style key paired with its button, in the order of the style buttons on the page.
    /// </summary>
    public List<(string, Button)> styleButtons = null!;
    public Border spectrumContainer = null!;
    public Ellipse spectrumThumb = null!;
    public Border colorTile = null!;
    public TextBox hexBox = null!;
    /// <summary>
    /// True while a press on the spectrum bar is active, so mouse moves update the colour only
    /// during a drag.
    /// </summary>
    public bool isDraggingSpectrum;
    public CheckBox outlineCheck = null!;
    public TextBlock outlineStatusHint = null!;
    public Border outlineSettingsBox = null!;
    /// <summary>
    /// Outline swatch buttons, kept so every border can be updated when the chosen outline colour
    /// changes.
    /// </summary>
    public List<Button> outlineSwatchButtons = null!;
    public TextBlock outlineThickVal = null!;
    public Slider outlineThickSlider = null!;
    /// <summary>
    /// Slider rows keyed by name ("size", "thickness", "gap", "opacity", "rotation"), each with the
    /// slider and its value label.
    /// </summary>
    public Dictionary<string, (Slider, TextBlock)> sliderControls = null!;
    public CheckBox dotCheck = null!;
    public TextBlock dotSizeVal = null!;
    public Slider dotSizeSlider = null!;
  }

  private sealed partial class StyleOption
  {
    /// <summary>
    /// Shared context that this button's click handler works on.
    /// </summary>
    public CrosshairStudioContext parent = null!;
    /// <summary>
    /// Style key the button applies, compared case-insensitively with the stored style.
    /// </summary>
    public string styleKey = "";
  }

  private sealed partial class PaletteSwatch
  {
    public CrosshairStudioContext parent = null!;
    /// <summary>
    /// Hex colour this palette swatch applies when clicked.
    /// </summary>
    public string chosenHex = "";
  }

  private sealed partial class OutlineSwatch
  {
    public CrosshairStudioContext parent = null!;
    /// <summary>
    /// The swatch's own button, kept so its border can be restyled directly.
    /// </summary>
    public Button swatchButton = null!;
    /// <summary>
    /// Outline hex this swatch applies; it is checked against the stored outline colour to mark the
    /// active swatch.
    /// </summary>
    public string chosenHex = "";
  }
}
