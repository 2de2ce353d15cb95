// Stand-in for Caliburn.Micro 3 (not served by a package registry): the members IxleDex calls,
// written from its callers. This file holds no WPF type, so view models and the model run under Mono.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised straight away on the calling thread. Caliburn.Micro's
        /// PropertyChangedBase raises it through Execute.OnUIThread, and only while IsNotifying is
        /// true.
        /// </summary>
        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(((MemberExpression)property.Body).Member.Name);
        }
    }

    public class Screen : PropertyChangedBase
    {
        private object view;

        public void AttachView(object view)
        {
            this.view = view;
        }

        /// <summary>
        /// The context argument is ignored. One view is kept, whatever context it came with, while
        /// Caliburn.Micro's Screen keeps one view for each context.
        /// </summary>
        public object GetView(object context = null)
        {
            return view;
        }
    }

    /// <summary>
    /// Changes are raised on whichever thread makes them. Caliburn.Micro's BindableCollection makes
    /// its changes and raises its events through Execute.OnUIThread.
    /// </summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection() { }

        public BindableCollection(IEnumerable<T> collection) : base(collection) { }
    }

    public static class Execute
    {
        // Set by the bootstrapper to the WPF dispatcher; with none, actions run on the calling thread.
        public static Action<Action> UIThreadMarshaller;

        public static void OnUIThread(Action action)
        {
            if (UIThreadMarshaller != null)
                UIThreadMarshaller(action);
            else
                action();
        }
    }

    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }

    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object message, Action<Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> subscribers = new List<WeakReference>();

        /// <summary>
        /// A null subscriber is stored here without complaint. Caliburn.Micro's EventAggregator
        /// throws ArgumentNullException for it.
        /// </summary>
        public void Subscribe(object subscriber)
        {
            lock (subscribers)
            {
                if (!subscribers.Any(x => x.Target == subscriber))
                    subscribers.Add(new WeakReference(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (subscribers)
                subscribers.RemoveAll(x => x.Target == subscriber);
        }

        public void Publish(object message, Action<Action> marshal)
        {
            List<object> targets;
            lock (subscribers)
            {
                subscribers.RemoveAll(x => !x.IsAlive);
                targets = subscribers.Select(x => x.Target).Where(x => x != null).ToList();
            }
            marshal(() =>
            {
                foreach (object target in targets)
                {
                    foreach (Type handler in target.GetType().GetInterfaces())
                    {
                        if (handler.IsGenericType && handler.GetGenericTypeDefinition() == typeof(IHandle<>)
                            && handler.GetGenericArguments()[0].IsInstanceOfType(message))
                        {
                            handler.GetMethod("Handle").Invoke(target, new[] { message });
                        }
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
    }
}
