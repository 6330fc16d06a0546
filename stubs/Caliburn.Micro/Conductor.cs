// Stand-in for Caliburn.Micro (Conductor<T> / Conductor<T>.Collection.OneActive): a screen that activates one child
// item at a time.
namespace Caliburn.Micro
{
    /// <summary>
    /// Conducts one item; activating another item closes the previous one.
    /// </summary>
    public class Conductor<T> : Screen where T : class
    {
        public T ActiveItem { get; private set; }

        protected virtual bool ClosePreviousOnActivate => true;

        public void ActivateItem(T item)
        {
            if (item == ActiveItem)
            {
                if (IsActive)
                {
                    (item as Screen)?.Activate();
                }
                return;
            }

            ChangeActiveItem(item, ClosePreviousOnActivate);
        }

        protected void ChangeActiveItem(T newItem, bool closePrevious)
        {
            (ActiveItem as Screen)?.Deactivate(closePrevious);
            if (newItem is Screen screen)
            {
                screen.Parent = this;
                if (IsActive)
                {
                    screen.Activate();
                }
            }

            ActiveItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
        }

        /// <summary>
        /// Closes the item when it is the active one (Screen.TryClose).
        /// </summary>
        internal void CloseItem(T item)
        {
            if (item == ActiveItem)
            {
                ChangeActiveItem(null, true);
            }
        }

        protected override void OnActivate()
        {
            (ActiveItem as Screen)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (ActiveItem as Screen)?.Deactivate(close);
        }

        public class Collection
        {
            /// <summary>
            /// Keeps its items open: activating another item only deactivates the previous one.
            /// </summary>
            public class OneActive : Conductor<T>
            {
                protected override bool ClosePreviousOnActivate => false;
            }
        }
    }
}
