using System.Windows;

namespace planet_tweaks;

public partial class App : Application
{
}
