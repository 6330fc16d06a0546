// Stand-in for Caliburn.Micro (IObservableCollection / BindableCollection): an ObservableCollection changed on the UI thread.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Caliburn.Micro
{
    public interface IObservableCollection<T> : IList<T>
    {
    }

    public class BindableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Unlike Caliburn.Micro, replacing an item by index here skips the UI thread.
        /// </summary>
        protected override void InsertItem(int index, T item) => Execute.OnUIThread(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => Execute.OnUIThread(() => base.RemoveItem(index));

        protected override void ClearItems() => Execute.OnUIThread(() => base.ClearItems());
    }
}
