/*
 * Splash screen model that only stores the injected event aggregator in a read-only field. It adds
 * no behavior beyond the base Screen.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using GARVAREN.App.Helper;

namespace GARVAREN.App.ViewModels
{
    public class SplashViewModel : Screen
    {

        #region Private variables
        readonly IEventAggregator _events;
        #endregion

        public SplashViewModel(IEventAggregator eventAggregator)
        {
            _events = eventAggregator;
        }
    }
}
