namespace planet_tweaks.Services;

public sealed class UltraProItem
{
}
