// Stand-in for Caliburn.Micro (IHandle<T> / IEventAggregator / EventAggregator): publishes a message to every
// weakly held subscriber that implements IHandle<T> for the message's type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        /// <summary>
        /// Delivers the message to the subscribers' handlers inside the action given to <paramref name="marshal"/>.
        /// </summary>
        void Publish(object message, Action<Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Any(x => x.Target == subscriber))
                {
                    _subscribers.Add(new WeakReference(subscriber));
                }
            }
        }

        public void Publish(object message, Action<Action> marshal)
        {
            object[] targets;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(x => !x.IsAlive);
                targets = _subscribers.Select(x => x.Target).Where(x => x != null).ToArray();
            }

            marshal(() =>
            {
                foreach (var target in targets)
                {
                    var handlers = target.GetType().GetInterfaces().Where(x => x.IsGenericType
                        && x.GetGenericTypeDefinition() == typeof(IHandle<>)
                        && x.GetGenericArguments()[0].IsInstanceOfType(message));
                    foreach (var handler in handlers)
                    {
                        handler.GetMethod(nameof(IHandle<object>.Handle)).Invoke(target, new[] { message });
                    }
                }
            });
        }
    }

    public static class EventAggregatorExtensions
    {
        /// <summary>
        /// Handles the message on the UI thread before returning.
        /// </summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>
        /// Queues the message's handling on the UI thread; the task completes when it has been handled.
        /// </summary>
        public static Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            Task task = null;
            eventAggregator.Publish(message, action => task = Application.Current.Dispatcher.InvokeAsync(action).Task);
            return task;
        }
    }
}
