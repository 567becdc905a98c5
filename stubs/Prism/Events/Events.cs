// Stand-in for Prism 4's Microsoft.Practices.Prism.Events: the event aggregator and CompositePresentationEvent<T>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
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

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        /// <summary>The dispatcher that ThreadOption.UIThread handlers run on; null runs them on the publisher's thread.</summary>
        public Dispatcher UIDispatcher { get; set; }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            this.RemoveWhere(s => s.Token == token);
        }

        internal abstract void RemoveWhere(Func<ISubscription, bool> match);

        internal interface ISubscription
        {
            SubscriptionToken Token { get; }
        }
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return this.Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return this.Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return this.Subscribe(action, threadOption, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return this.Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var subscription = new Subscription(action, keepSubscriberReferenceAlive, filter, threadOption);
            lock (this.subscriptions)
            {
                this.subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            this.RemoveWhere(s => ((Subscription)s).Matches(subscriber));
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (this.subscriptions)
            {
                return this.subscriptions.Any(s => s.Matches(subscriber));
            }
        }

        public virtual void Publish(TPayload payload)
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
                if (action == null || (subscription.Filter != null && !subscription.Filter(payload)))
                {
                    continue;
                }
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread:
                        if (this.UIDispatcher != null)
                        {
                            this.UIDispatcher.BeginInvoke(action, payload);
                        }
                        else
                        {
                            action(payload);
                        }
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(o => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        internal override void RemoveWhere(Func<ISubscription, bool> match)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => match(s));
            }
        }

        private sealed class Subscription : ISubscription
        {
            private readonly Action<TPayload> strongAction;
            private readonly WeakReference weakTarget;
            private readonly MethodInfo method;

            public Subscription(Action<TPayload> action, bool keepAlive, Predicate<TPayload> filter, ThreadOption threadOption)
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
                this.Filter = filter;
                this.ThreadOption = threadOption;
                this.Token = new SubscriptionToken();
            }

            public SubscriptionToken Token { get; private set; }

            public Predicate<TPayload> Filter { get; private set; }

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
