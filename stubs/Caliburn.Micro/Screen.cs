// Stand-in for Caliburn.Micro (Screen): a view model with a life cycle (initialize, activate, deactivate), the view
// it is shown in, and a way to close itself.
using System.Windows;

namespace Caliburn.Micro
{
    public class Screen : PropertyChangedBase
    {
        private string _displayName;
        private bool _isInitialized;
        private FrameworkElement _view;

        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(nameof(DisplayName));
            }
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// The conductor whose item this screen is.
        /// </summary>
        internal object Parent { get; set; }

        internal void Activate()
        {
            if (IsActive)
            {
                return;
            }

            if (!_isInitialized)
            {
                _isInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
        }

        /// <summary>
        /// Closing also lets go of the view, so that the screen gets a new one when shown again.
        /// </summary>
        internal void Deactivate(bool close)
        {
            if (IsActive)
            {
                IsActive = false;
                OnDeactivate(close);
            }

            if (close)
            {
                _view = null;
            }
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        /// <summary>
        /// Called when the view bound to this screen has loaded.
        /// </summary>
        protected virtual void OnViewLoaded(object view)
        {
        }

        internal FrameworkElement GetView()
        {
            return _view;
        }

        internal void AttachView(FrameworkElement view)
        {
            _view = view;
            if (view.IsLoaded)
            {
                OnViewLoaded(view);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                view.Loaded -= loaded;
                OnViewLoaded(view);
            };
            view.Loaded += loaded;
        }

        /// <summary>
        /// Asks the conductor to close this screen, or closes the dialog window that shows it with the result.
        /// </summary>
        public void TryClose(bool? dialogResult = null)
        {
            if (Parent is Conductor<object> conductor)
            {
                conductor.CloseItem(this);
                return;
            }

            var window = _view == null ? null : Window.GetWindow(_view);
            if (window == null)
            {
                return;
            }

            if (dialogResult != null)
            {
                window.DialogResult = dialogResult;
            }
            else
            {
                window.Close();
            }
        }
    }
}
