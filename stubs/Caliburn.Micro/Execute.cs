// Stand-in for Caliburn.Micro (Execute): runs actions on the WPF dispatcher of the application.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    public static class Execute
    {
        /// <summary>
        /// Runs the action on the UI thread (at once when called there) and waits for it.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
