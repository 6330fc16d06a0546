// Stand-in for Caliburn.Micro (IWindowManager / WindowManager): shows a view model's view in a dialog window, applies
// the settings to the window's properties, and activates / closes the screen with the window.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        /// <summary>
        /// The context is not used: each view model has one view.
        /// </summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, settings).ShowDialog();
        }

        /// <summary>
        /// The view itself when it is a window, else a window around it, owned by the active window.
        /// </summary>
        internal static Window CreateWindow(object rootModel, IDictionary<string, object> settings)
        {
            var view = ViewModelBinder.CreateView(rootModel);
            var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;
            owner = owner != null && owner.IsVisible ? owner : null;
            var window = view as Window ?? new Window
            {
                Content = view,
                DataContext = rootModel,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };

            var screen = (Screen)rootModel;
            window.SetBinding(Window.TitleProperty, nameof(Screen.DisplayName));
            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
            }

            screen.Activate();
            window.Closed += (sender, e) => screen.Deactivate(true);
            return window;
        }
    }
}
