// Stand-in for Caliburn.Micro (Execute): runs actions on the WPF dispatcher of the application.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static Dispatcher Dispatcher => Application.Current?.Dispatcher;

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void OnUIThread(System.Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread; the task completes when it has run.
        /// </summary>
        public static Task OnUIThreadAsync(System.Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.InvokeAsync(action).Task;
            }

            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}
