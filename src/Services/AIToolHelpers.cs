using System.Windows;

namespace planet_tweaks.Services;

/// <summary>
/// Small UI helpers shared by the tool cards, such as the hover bounce.
/// </summary>
public static class AIToolHelpers
{
    public static void AttachBounceAnimation(FrameworkElement element) => throw new NotImplementedException();
}
