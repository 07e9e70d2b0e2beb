using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using planet_tweaks.Services;
namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
    }
}
