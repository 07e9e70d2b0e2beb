using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace planet_tweaks;

public partial class MainWindow
{
    // Readouts of the second key-tester copy (src/MainWindow.InputAndTweakHandlers.cs, TestBox_* handlers),
    // which no page builds; rateReadout is declared with the FilterKeys fields.
    private TextBox testBox = null!;
    private TextBlock keyReadout = null!;
    private TextBlock timeReadout = null!;
    private TextBlock repeatDelayReadout = null!;

    private async Task RenderLatencyLabAsync()
    {
        // Timers of an earlier visit would keep writing into cards that are gone.
        latencyGreenTimer?.Stop();
        cpsTimer?.Stop();
        mouseHzResetTimer?.Stop();
        latencyState = LatencyTestState.Idle;
        cpsRunning = false;

        ContentPanel.Children.Clear();
        PageStatus.Text = "Latency Lab";
        PageCount.Text = string.Empty;
        SectionSummary.Text = "Reaction Time · Clicks Per Second · Mouse Report Rate · Key Response";

        ContentPanel.Children.Add(CreateReactionTestCard());
        if (appSettings.EnableCpsTester) ContentPanel.Children.Add(CreateCpsTestCard());
        if (appSettings.EnableMouseHzTester) ContentPanel.Children.Add(CreateMouseHzCard());
        ContentPanel.Children.Add(CreateKeyResponseTesterCard());
        await Task.CompletedTask;
    }

    private Border CreateLabPad(TextBlock text, double height) => new Border
    {
        Height = height,
        Background = (Brush)FindResource("SidebarBrush"),
        BorderBrush = (Brush)FindResource("CardBorderBrush"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(12),
        Cursor = Cursors.Hand,
        Child = text
    };

    private TextBlock CreateLabPadText(string text) => new TextBlock
    {
        Text = text,
        FontSize = 20,
        FontWeight = FontWeights.Bold,
        Foreground = (Brush)FindResource("TextPrimaryBrush"),
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
        TextAlignment = TextAlignment.Center
    };

    /// <summary>
    /// Click to arm, wait for green after a random 1.5–4 s, click again: the time from green to
    /// the click. A click before green is "Too soon".
    /// </summary>
    private Border CreateReactionTestCard()
    {
        var card = CreateMacroPageCard("⚡ Reaction Time", "Click the pad, wait for it to turn green, then click as fast as you can.", out var body);
        var text = CreateLabPadText("Click to start");
        var pad = CreateLabPad(text, 170);
        var idleBrush = pad.Background;
        var waitBrush = new SolidColorBrush(Color.FromRgb(185, 28, 28));
        var readyBrush = new SolidColorBrush(Color.FromRgb(22, 163, 74));

        latencyGreenTimer = new DispatcherTimer();
        var greenTimer = latencyGreenTimer;
        greenTimer.Tick += (_, _) =>
        {
            greenTimer.Stop();
            latencyState = LatencyTestState.Ready;
            pad.Background = readyBrush;
            text.Text = "CLICK!";
            latencyGreenTimestamp = Stopwatch.GetTimestamp();
        };

        pad.MouseLeftButtonDown += (_, _) =>
        {
            switch (latencyState)
            {
                case LatencyTestState.Idle:
                    latencyState = LatencyTestState.Waiting;
                    pad.Background = waitBrush;
                    text.Text = "Wait for green…";
                    greenTimer.Interval = TimeSpan.FromMilliseconds(Random.Shared.Next(1500, 4001));
                    greenTimer.Start();
                    break;
                case LatencyTestState.Ready:
                    double ms = (Stopwatch.GetTimestamp() - latencyGreenTimestamp) * 1000.0 / Stopwatch.Frequency;
                    latencyState = LatencyTestState.Idle;
                    pad.Background = idleBrush;
                    text.Text = $"{ms:0} ms\nClick to try again";
                    break;
                case LatencyTestState.Waiting:
                    greenTimer.Stop();
                    latencyState = LatencyTestState.Idle;
                    pad.Background = idleBrush;
                    text.Text = "Too soon\nClick to try again";
                    break;
            }
        };
        body.Children.Add(pad);
        return card;
    }

    /// <summary>
    /// Five seconds of clicking from the first click; the score is clicks per second so far.
    /// </summary>
    private Border CreateCpsTestCard()
    {
        var card = CreateMacroPageCard("🖱️ Clicks Per Second", "Click the pad as fast as you can: the test runs for 5 seconds from your first click.", out var body);
        var stats = new Grid { Margin = new Thickness(0, 0, 0, 10) };
        for (int i = 0; i < 4; i++) stats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        stats.Children.Add(CreateStatCard("CURRENT CPS", out var currentText, $"{cpsCurrentScore:0.0}", (Brush)FindResource("AccentBrush"), 0));
        stats.Children.Add(CreateStatCard("BEST CPS", out var bestText, $"{cpsBestScore:0.0}", (Brush)FindResource("TextPrimaryBrush"), 1));
        stats.Children.Add(CreateStatCard("CLICKS", out var clicksText, "0", (Brush)FindResource("TextPrimaryBrush"), 2));
        stats.Children.Add(CreateStatCard("TIME LEFT", out var timeText, "5.0 s", (Brush)FindResource("TextPrimaryBrush"), 3));
        body.Children.Add(stats);
        var text = CreateLabPadText("Click to start");
        var pad = CreateLabPad(text, 130);

        cpsTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        var timer = cpsTimer;
        timer.Tick += (_, _) =>
        {
            double elapsed = Math.Min((DateTime.Now - cpsStartTime).TotalSeconds, 5.0);
            cpsCurrentScore = elapsed > 0 ? cpsClicks / elapsed : 0;
            if (elapsed >= 5.0)
            {
                timer.Stop();
                cpsRunning = false;
                cpsBestScore = Math.Max(cpsBestScore, cpsCurrentScore);
                text.Text = $"{cpsCurrentScore:0.0} CPS\nClick to run again";
            }
            currentText.Text = $"{cpsCurrentScore:0.0}";
            bestText.Text = $"{cpsBestScore:0.0}";
            clicksText.Text = cpsClicks.ToString();
            timeText.Text = $"{5.0 - elapsed:0.0} s";
        };

        pad.MouseLeftButtonDown += (_, _) =>
        {
            if (!cpsRunning)
            {
                cpsRunning = true;
                cpsStartTime = DateTime.Now;
                cpsClicks = 0;
                text.Text = "Click! Click! Click!";
                timer.Start();
            }
            cpsClicks++;
            clicksText.Text = cpsClicks.ToString();
        };
        body.Children.Add(pad);
        return card;
    }

    /// <summary>
    /// Mouse moves over the pad counted in windows of about 250 ms give the live report rate; it
    /// falls to 0 half a second after the mouse stops.
    /// </summary>
    private Border CreateMouseHzCard()
    {
        var card = CreateMacroPageCard("📡 Mouse Report Rate", "Move the mouse quickly in circles over the pad to read its polling rate.", out var body);
        var stats = new Grid { Margin = new Thickness(0, 0, 0, 10) };
        for (int i = 0; i < 4; i++) stats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        stats.Children.Add(CreateStatCard("LIVE HZ", out var liveText, "0", (Brush)FindResource("AccentBrush"), 0));
        stats.Children.Add(CreateStatCard("PEAK HZ", out var peakText, $"{peakMouseHz:0}", (Brush)FindResource("TextPrimaryBrush"), 1));
        body.Children.Add(stats);
        var pad = CreateLabPad(CreateLabPadText("Move the mouse here"), 150);

        liveMouseHz = 0;
        int moves = 0;
        long windowStart = 0;
        mouseHzResetTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        var resetTimer = mouseHzResetTimer;
        resetTimer.Tick += (_, _) =>
        {
            resetTimer.Stop();
            liveMouseHz = 0;
            moves = 0;
            windowStart = 0;
            liveText.Text = "0";
        };

        pad.MouseMove += (_, _) =>
        {
            long now = Stopwatch.GetTimestamp();
            resetTimer.Stop();
            resetTimer.Start();
            if (windowStart == 0)
            {
                windowStart = now;
                moves = 0;
                return;
            }
            moves++;
            double seconds = (now - windowStart) / (double)Stopwatch.Frequency;
            if (seconds < 0.25) return;
            liveMouseHz = moves / seconds;
            peakMouseHz = Math.Max(peakMouseHz, liveMouseHz);
            liveText.Text = $"{liveMouseHz:0}";
            peakText.Text = $"{peakMouseHz:0}";
            moves = 0;
            windowStart = now;
        };
        body.Children.Add(pad);

        var resetPeakBtn = NewKeyboardButton("Reset Peak");
        resetPeakBtn.HorizontalAlignment = HorizontalAlignment.Left;
        resetPeakBtn.Margin = new Thickness(0, 8, 0, 0);
        resetPeakBtn.Click += (_, _) =>
        {
            peakMouseHz = 0;
            peakText.Text = "0";
        };
        body.Children.Add(resetPeakBtn);
        return card;
    }
}
