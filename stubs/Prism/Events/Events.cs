// Stand-in for Prism 4's Microsoft.Practices.Prism.Events: the event aggregator and CompositePresentationEvent<T>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>
        /// Prism's ThreadOption also has PublisherThread and BackgroundThread; this stub has only
        /// UIThread.
        /// </summary>
        UIThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly Dispatcher uiDispatcher;

        public EventAggregator()
        {
            this.uiDispatcher = Application.Current?.Dispatcher;
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.events)
            {
                EventBase existing;
                if (!this.events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType { UIDispatcher = this.uiDispatcher };
                    this.events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        /// <summary>The dispatcher that ThreadOption.UIThread handlers run on; null runs them on the publisher's thread.</summary>
        public Dispatcher UIDispatcher { get; set; }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        /// <summary>
        /// Prism's Subscribe returns a SubscriptionToken and has overloads that take a filter; both
        /// overloads here return nothing.
        /// </summary>
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            this.Subscribe(action, threadOption, false);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            lock (this.subscriptions)
            {
                this.subscriptions.Add(new Subscription(action, keepSubscriberReferenceAlive, threadOption));
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (this.subscriptions)
            {
                // Every matching subscription is removed here, where Prism removes only the first
                // one that matches.
                this.subscriptions.RemoveAll(s => s.Matches(subscriber));
            }
        }

        public void Publish(TPayload payload)
        {
            List<Subscription> current;
            lock (this.subscriptions)
            {
                // Subscribers that were collected (weak references) are dropped here.
                this.subscriptions.RemoveAll(s => s.GetAction() == null);
                current = this.subscriptions.ToList();
            }
            foreach (var subscription in current)
            {
                var action = subscription.GetAction();
                if (action == null)
                {
                    continue;
                }
                if (subscription.ThreadOption == ThreadOption.UIThread && this.UIDispatcher != null)
                {
                    this.UIDispatcher.BeginInvoke(action, payload);
                }
                else
                {
                    action(payload);
                }
            }
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> strongAction;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;

            public Subscription(Action<TPayload> action, bool keepAlive, ThreadOption threadOption)
            {
                // Like Prism, a subscriber is held weakly unless asked otherwise; a static handler has no target to lose.
                if (keepAlive || action.Target == null)
                {
                    this.strongAction = action;
                }
                else
                {
                    this.weakTarget = new WeakReference(action.Target);
                    this.method = action.Method;
                }
                this.ThreadOption = threadOption;
            }

            public ThreadOption ThreadOption { get; private set; }

            public Action<TPayload> GetAction()
            {
                if (this.strongAction != null)
                {
                    return this.strongAction;
                }
                var target = this.weakTarget.Target;
                return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, this.method);
            }

            public bool Matches(Action<TPayload> subscriber)
            {
                if (this.strongAction != null)
                {
                    return this.strongAction == subscriber;
                }
                return this.method == subscriber.Method && this.weakTarget.Target == subscriber.Target;
            }
        }
    }
}
