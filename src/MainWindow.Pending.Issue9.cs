using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace planet_tweaks;

// Compile-first stubs for issue 9 (crosshair studio and overlay); replaced by the real
// code.
public partial class MainWindow
{
    private sealed partial class CrosshairStudioContext
    {
        internal void RedrawPreview() => throw new NotImplementedException();

        internal void RefreshPresets() => throw new NotImplementedException();

        internal void AddSliderRow(string key, string label, double min, double max, double value, Action<double> setter, string unit, double step) => throw new NotImplementedException();

        internal void SetSize(double value) => throw new NotImplementedException();
        internal void SetThickness(double value) => throw new NotImplementedException();
        internal void SetGap(double value) => throw new NotImplementedException();
        internal void SetOpacity(double percent) => throw new NotImplementedException();
        internal void SetRotation(double value) => throw new NotImplementedException();

        internal void Spectrum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => throw new NotImplementedException();
        internal void Spectrum_MouseMove(object sender, MouseEventArgs e) => throw new NotImplementedException();
        internal void Spectrum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => throw new NotImplementedException();

        internal void HexBox_TextChanged(object sender, TextChangedEventArgs e) => throw new NotImplementedException();
        internal void SetCodeButton_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();

        internal void OutlineCheck_Checked(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        internal void OutlineCheck_Unchecked(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        internal void OutlineThickSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => throw new NotImplementedException();

        internal void DotSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => throw new NotImplementedException();
        internal void DotCheck_Checked(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        internal void DotCheck_Unchecked(object sender, RoutedEventArgs e) => throw new NotImplementedException();

        internal void SaveButton_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        internal void ToggleButton_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
        internal void DestroyButton_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
    }

    private sealed partial class StyleOption
    {
        internal void StyleButton_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
    }

    private sealed partial class PaletteSwatch
    {
        internal void Swatch_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
    }

    private sealed partial class OutlineSwatch
    {
        internal void OutlineSwatch_Click(object sender, RoutedEventArgs e) => throw new NotImplementedException();
    }
}
