/*
 * Base for flyout panels, holding the header, the docking edge and a light or dark theme as
 * properties that notify only when the value actually changes. Its navigation methods publish on
 * the UI thread through the EventAggregator property, which must be assigned before they run. The
 * first three each send an OnLoginAttemptMessage with one flag set. The last sends a navigation
 * request for the countries screen.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using GARVAREN.App.Models;

namespace GARVAREN.App.ViewModels
{
    public abstract class FlyoutBaseViewModel : ConnectionStatus
    {
        private Position position;
        // indicates whether the flyout is opened or not
        private bool isOpen;
        /// <summary>
        /// Dark is the default, and subclasses may replace it in their constructors.
        /// </summary>
        private FlyoutTheme theme = FlyoutTheme.Dark;
        private string header;
        public IEventAggregator EventAggregator { get; set; }

        public FlyoutBaseViewModel()
        {
        }

        public string Header
        {
            get
            {
                return this.header;
            }

            set
            {
                if (value == this.header)
                {
                    return;
                }

                this.header = value;
                this.NotifyOfPropertyChange(() => this.Header);
            }
        }

        public Position Position
        {
            get
            {
                return this.position;
            }

            set
            {
                if (value == this.position)
                {
                    return;
                }

                this.position = value;
                this.NotifyOfPropertyChange(() => this.Position);
            }
        }

        public FlyoutTheme Theme
        {
            get
            {
                return this.theme;
            }

            set
            {
                if (value == this.theme)
                {
                    return;
                }

                this.theme = value;
                this.NotifyOfPropertyChange(() => this.Theme);
            }
        }

        public async void RedirectToProtocol()
        {
            // Dereferences EventAggregator directly, so it throws if the property was never
            // assigned. RedirectToSplit and RedirectToSettings behave the same way.
            await EventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowProtocol = true });
        }

        public async void RedirectToSplit()
        {
            await EventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowSplitTunneling = true });
        }

        public async void RedirectToSettings()
        {
            await EventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowSettings = true });
        }

        /// <summary>
        /// Unlike the other three methods, it uses a null-conditional call, so it does nothing when
        /// no aggregator is set.
        /// </summary>
        public void RedirectToLocationsScreen()
        {
            EventAggregator?.PublishOnUIThread(new NavigateToRequest
            {
                ViewModelType = typeof(CountriesConnectViewModel)
            });
        }
    }
}
