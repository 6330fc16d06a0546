// Stand-in for MahApps.Metro: the XAML namespace, MetroWindow, MetroTabItem, ToggleSwitch and the flyout enums.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroTabItem : TabItem
    {
    }

    /// <summary>
    /// An on/off switch: a check box (x:Name binds IsChecked to the view model's property).
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
    }

    public enum Position
    {
        Bottom
    }

    public enum FlyoutTheme
    {
        Dark,
        Light
    }
}
