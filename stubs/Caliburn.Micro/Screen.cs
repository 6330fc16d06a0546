// Stand-in for Caliburn.Micro (IScreen / IChild / IViewAware / Screen): a view model with a life cycle
// (initialize, activate, deactivate), the view it is shown in, and a way to close itself.
using System.Windows;

namespace Caliburn.Micro
{
    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IViewAware
    {
        void AttachView(object view);

        object GetView();
    }

    public interface IScreen : IChild, IViewAware
    {
        string DisplayName { get; set; }

        bool IsActive { get; }

        void Activate();

        void Deactivate(bool close);

        void TryClose(bool? dialogResult = null);
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;
        private object _view;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyOfPropertyChange();
            }
        }

        public bool IsActive
        {
            get => _isActive;
            private set
            {
                _isActive = value;
                NotifyOfPropertyChange();
            }
        }

        public object Parent { get; set; }

        public void Activate()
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

        public void Deactivate(bool close)
        {
            if (IsActive || (_isInitialized && close))
            {
                IsActive = false;
                OnDeactivate(close);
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

        public void AttachView(object view)
        {
            _view = view;
            if (view is FrameworkElement element)
            {
                if (element.IsLoaded)
                {
                    OnViewLoaded(view);
                    return;
                }

                RoutedEventHandler loaded = null;
                loaded = (sender, e) =>
                {
                    element.Loaded -= loaded;
                    OnViewLoaded(view);
                };
                element.Loaded += loaded;
            }
        }

        public object GetView()
        {
            return _view;
        }

        /// <summary>
        /// Asks the conductor to close this screen, or closes the window (dialog) that shows it.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
            {
                conductor.DeactivateItem(this, true);
                return;
            }

            var window = _view as Window ?? (_view is DependencyObject view ? Window.GetWindow(view) : null);
            if (window == null)
            {
                return;
            }

            if (dialogResult != null && WindowManager.Dialogs.Contains(window))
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
