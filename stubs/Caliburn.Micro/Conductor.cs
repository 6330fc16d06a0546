// Stand-in for Caliburn.Micro (IConductor / Conductor<T> / Conductor<T>.Collection.OneActive): a screen that
// activates one child item at a time.
using System.Linq;

namespace Caliburn.Micro
{
    public interface IConductor
    {
        void ActivateItem(object item);

        void DeactivateItem(object item, bool close);
    }

    /// <summary>
    /// Conducts one item; activating another item closes the previous one.
    /// </summary>
    public class Conductor<T> : Screen, IConductor where T : class
    {
        private T _activeItem;

        public T ActiveItem
        {
            get => _activeItem;
            set => ActivateItem(value);
        }

        protected virtual bool ClosePreviousOnActivate => true;

        public virtual void ActivateItem(T item)
        {
            if (item != null && item.Equals(ActiveItem))
            {
                if (IsActive)
                {
                    (item as IScreen)?.Activate();
                }
                return;
            }

            ChangeActiveItem(item, ClosePreviousOnActivate);
        }

        public virtual void DeactivateItem(T item, bool close)
        {
            if (item != null && item.Equals(ActiveItem))
            {
                ChangeActiveItem(null, close);
            }
        }

        protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
        {
            (_activeItem as IScreen)?.Deactivate(closePrevious);
            newItem = EnsureItem(newItem);
            if (IsActive)
            {
                (newItem as IScreen)?.Activate();
            }

            _activeItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
        }

        protected virtual T EnsureItem(T item)
        {
            if (item is IChild child && child.Parent != this)
            {
                child.Parent = this;
            }
            return item;
        }

        protected override void OnActivate()
        {
            (ActiveItem as IScreen)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (ActiveItem as IScreen)?.Deactivate(close);
        }

        void IConductor.ActivateItem(object item) => ActivateItem((T)item);

        void IConductor.DeactivateItem(object item, bool close) => DeactivateItem((T)item, close);

        public class Collection
        {
            /// <summary>
            /// Conducts a collection of items of which one is active; switching keeps the others open.
            /// </summary>
            public class OneActive : Conductor<T>
            {
                public IObservableCollection<T> Items { get; } = new BindableCollection<T>();

                protected override bool ClosePreviousOnActivate => false;

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null)
                    {
                        return;
                    }

                    if (!close || !item.Equals(ActiveItem))
                    {
                        (item as IScreen)?.Deactivate(close);
                    }
                    else
                    {
                        var index = Items.IndexOf(item);
                        ChangeActiveItem(Items.Count > 1 ? Items[index == 0 ? 1 : index - 1] : null, true);
                    }

                    if (close)
                    {
                        Items.Remove(item);
                    }
                }

                protected override T EnsureItem(T item)
                {
                    if (item != null && !Items.Contains(item))
                    {
                        Items.Add(item);
                    }
                    return base.EnsureItem(item);
                }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        base.OnDeactivate(false);
                        return;
                    }

                    foreach (var item in Items.ToList())
                    {
                        (item as IScreen)?.Deactivate(true);
                    }
                    Items.Clear();
                }
            }
        }
    }
}
