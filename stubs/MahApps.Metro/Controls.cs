// Stand-in for MahApps.Metro: the XAML namespace, MetroWindow, MetroTabItem and the flyout enums.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroTabItem : TabItem
    {
    }

    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public enum FlyoutTheme
    {
        Adapt,
        Inverse,
        Dark,
        Light,
        Accent
    }
}
