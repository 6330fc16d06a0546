// Stand-in for Caliburn.Micro (IWindowManager / WindowManager): shows a view model's located view in a window
// or dialog, applies the settings to the window's properties, and activates / closes the screen with the window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// The windows currently shown modally (Screen.TryClose sets their DialogResult).
        /// </summary>
        internal static readonly HashSet<Window> Dialogs = new HashSet<Window>();

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            Dialogs.Add(window);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                Dialogs.Remove(window);
            }
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context);
            ViewModelBinder.Bind(rootModel, view);
            var window = view as Window ?? new Window
            {
                Content = view,
                DataContext = rootModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            var owner = isDialog ? InferOwnerOf(window) : null;
            if (owner != null)
            {
                window.Owner = owner;
                if (view != window)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }

            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                var property = window.GetType().GetProperty(setting.Key);
                if (property != null && property.CanWrite)
                {
                    var value = setting.Value == null || property.PropertyType.IsInstanceOfType(setting.Value)
                        ? setting.Value
                        : Convert.ChangeType(setting.Value, property.PropertyType);
                    property.SetValue(window, value);
                }
            }

            if (rootModel is IScreen screen)
            {
                if (window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                {
                    window.SetBinding(Window.TitleProperty, nameof(IScreen.DisplayName));
                }
                screen.Activate();
                window.Closed += (sender, e) => screen.Deactivate(true);
            }
            return window;
        }

        private static Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            var active = application?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? application?.MainWindow;
            return active != null && active != window && active.IsVisible ? active : null;
        }
    }
}
