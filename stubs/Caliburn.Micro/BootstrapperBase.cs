// Stand-in for Caliburn.Micro (BootstrapperBase / IoC): configures the container, hooks the application's start and
// exit, and opens the root view model's window.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    public static class IoC
    {
        internal static Func<Type, string, object> GetInstance;

        public static T Get<T>()
        {
            return (T)GetInstance(typeof(T), null);
        }
    }

    public abstract class BootstrapperBase
    {
        protected void Initialize()
        {
            Application.Current.Startup += OnStartup;
            Application.Current.Exit += OnExit;
            Configure();
            IoC.GetInstance = GetInstance;
        }

        protected abstract void Configure();

        protected abstract object GetInstance(Type service, string key);

        protected abstract void OnStartup(object sender, StartupEventArgs e);

        protected abstract void OnExit(object sender, EventArgs e);

        /// <summary>
        /// Shows the view model, resolved through IoC, in a window.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>()
        {
            WindowManager.CreateWindow(IoC.Get<TViewModel>(), null).Show();
        }
    }
}
