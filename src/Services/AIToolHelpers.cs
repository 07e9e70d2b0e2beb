using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace planet_tweaks.Services;

/// <summary>
/// Small UI helpers shared by the tool cards, such as the hover bounce.
/// </summary>
public static class AIToolHelpers
{
    /// <summary>
    /// Grows the element slightly about its centre while the mouse is over it and eases it back
    /// when the mouse leaves. Layout is not affected, because only the render transform changes.
    /// </summary>
    public static void AttachBounceAnimation(FrameworkElement element)
    {
        var scale = new ScaleTransform(1, 1);
        element.RenderTransform = scale;
        element.RenderTransformOrigin = new Point(0.5, 0.5);

        void AnimateTo(double target)
        {
            var anim = new DoubleAnimation(target, TimeSpan.FromMilliseconds(180))
            {
                EasingFunction = new BackEase { Amplitude = 0.4, EasingMode = EasingMode.EaseOut }
            };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, anim);
        }

        element.MouseEnter += (_, _) => AnimateTo(1.04);
        element.MouseLeave += (_, _) => AnimateTo(1.0);
    }
}
