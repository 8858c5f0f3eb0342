// Stand-in for Prism.Forms (Prism.Events): an EventAggregator handing out one PubSubEvent per event
// type; Publish calls the subscribers on the publishing thread. Subscribers are held weakly, so a
// subscription does not keep its view model alive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Events
{
    /// <summary>
    /// Hands out one event per event type; each subscription keeps a weak target and a method, and
    /// a publish runs the subscribers on the caller's thread, dropping any whose target was
    /// collected.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var e))
                    events[typeof(TEventType)] = e = new TEventType();
                return (TEventType)e;
            }
        }
    }

    /// <summary>
    /// This stub's token is empty, unlike Prism's, which is IDisposable and unsubscribes when
    /// disposed.
    /// </summary>
    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        // Target held by a weak reference, method kept as is; a static method has no target.
        sealed class Subscription
        {
            public SubscriptionToken Token;
            public WeakReference Target;
            public MethodInfo Method;

            public bool Matches(Delegate d) => d.Method == Method && ReferenceEquals(d.Target, Target?.Target);

            public bool TryInvoke(object[] args)
            {
                object target = null;
                if (Target != null && (target = Target.Target) == null) return false;
                Method.Invoke(target, args);
                return true;
            }
        }

        readonly List<Subscription> subscriptions = new List<Subscription>();

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var s = new Subscription
            {
                Token = new SubscriptionToken(),
                Target = action.Target == null ? null : new WeakReference(action.Target),
                Method = action.Method,
            };
            lock (subscriptions) subscriptions.Add(s);
            return s.Token;
        }

        protected void InternalUnsubscribe(Delegate action)
        {
            lock (subscriptions)
            {
                var s = subscriptions.FirstOrDefault(x => x.Matches(action));
                if (s != null) subscriptions.Remove(s);
            }
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions) subscriptions.RemoveAll(x => x.Token == token);
        }

        protected void InternalPublish(params object[] args)
        {
            List<Subscription> current;
            lock (subscriptions) current = subscriptions.ToList();
            foreach (var s in current)
            {
                bool alive;
                try { alive = s.TryInvoke(args); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                if (!alive) lock (subscriptions) subscriptions.Remove(s);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// This stub has only the plain Subscribe; Prism also offers overloads taking a
        /// ThreadOption, a keepSubscriberReferenceAlive flag and a filter.
        /// </summary>
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);
        public void Unsubscribe(Action action) => InternalUnsubscribe(action);
        public void Publish() => InternalPublish();
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);
        public void Unsubscribe(Action<TPayload> action) => InternalUnsubscribe(action);
        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
