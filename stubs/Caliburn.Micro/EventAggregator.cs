// Stand-in for Caliburn.Micro (IHandle / IEventAggregator / EventAggregator): publishes a message to every
// weakly held subscriber that implements IHandle<T> for the message's type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);

        /// <summary>
        /// Delivers the message to the subscribers' handlers inside the action given to <paramref name="marshal"/>.
        /// </summary>
        void Publish(object message, Action<System.Action> marshal);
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

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(x => x.Target == subscriber);
            }
        }

        public void Publish(object message, Action<System.Action> marshal)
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
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        public static Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            Task task = null;
            eventAggregator.Publish(message, action => task = Execute.OnUIThreadAsync(action));
            return task;
        }
    }
}
