/*
 * Delivers events to subscribers that are held through weak references. Subscribe uses reflection
 * to find each generic interface assignable to IEventHandler and records, per event type, that
 * interface's Process method. Publish copies the subscriber list under a lock, then works outside
 * the lock. It calls every matching Process on each live subscriber and drops entries whose target
 * has been collected. Subscribe, Unsubscribe and that pruning change the list under the same lock,
 * so a subscriber that nothing else references stops receiving events after garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Base.Events
{
    /// <summary>
    /// Provides source-weak event distribution by aggregating events and passing them off to the appropriate handler.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Collection of event handlers.
        /// </summary>
        private readonly List<Handler> handlers = new List<Handler>();

        /// <summary>
        /// Subscribe an object to events handled by the <see cref="IEventAggregator"/> system.
        /// </summary>
        /// <param name="subscriber">The object in charge of handling one or more events. Should implement <see cref="IEventHandler&gt;TEvent&lt;"/>.</param>
        public void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }

            // Initialize returns null for an object with no usable handler interface, so that
            // object is not added. Subscribing the same object twice adds two entries, and it then
            // receives each event twice.
            var handlerInfo = Handler.Initialize(subscriber);
            if (handlerInfo != null)
            {
                lock (handlers)
                {
                    handlers.Add(handlerInfo);
                }
            }
        }

        /// <summary>
        /// Unsubscribes a previously subscribed object from the <see cref="IEventAggregator"/> system.
        /// </summary>
        /// <param name="subscriber">The object to unsubscribe.</param>
        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException("subscriber");
            }

            lock (handlers)
            {
                // Removes every entry whose weak target is this object, so one call undoes any
                // number of Subscribe calls for it.
                handlers.RemoveAll(h => h.HasSubscriber(subscriber));
            }
        }

        /// <summary>
        /// Publish an event to all subscribed objects that implement <see cref="IEventHandler&gt;TEvent&lt;"/>.
        /// </summary>
        /// <param name="eventData">The event data to publish.</param>
        public void Publish(object eventData)
        {
            if (eventData == null)
            {
                throw new ArgumentNullException("eventData");
            }

            IEnumerable<Handler> methodsToInvoke = null;
            lock (handlers)
            {
                // Handlers can subscribe or unsubscribe while Publish runs without changing the
                // collection being iterated. Changes made during this loop apply only from the
                // next Publish.
                methodsToInvoke = handlers.ToArray();
            }

            foreach (var handler in methodsToInvoke)
            {
                if (handler.IsAlive)
                {
                    // Any exception from a Process method leaves Publish through MethodInfo.Invoke
                    // and skips the handlers after it in this pass.
                    handler.TryHandle(eventData);
                }
                else
                {
                    // Collected subscribers are pruned lazily, only when an event is published.
                    lock (handlers)
                    {
                        handlers.Remove(handler);
                    }
                }
            }
        }

        /// <summary>
        /// Data structure for mapping subscribed objects and the event types on which they act.
        /// </summary>
        private class Handler
        {
            private readonly WeakReference subscriber;
            private readonly IDictionary<Type, MethodInfo> subscribedEvents;

            public static Handler Initialize(object subscriber)
            {
                // The weak reference keeps the aggregator from holding the subscriber alive.
                var reference       = new WeakReference(subscriber);
                var ihandleType     = typeof(IEventHandler);
                // Each generic interface assignable to IEventHandler is paired with its first
                // generic argument as the event type. The interface is kept only if it declares a
                // Process method taking exactly that type. ToDictionary throws if two kept
                // interfaces share the same first type argument.
                var handledMessages = subscriber.GetType().
                                                 GetInterfaces().
                                                 Where(i => i.IsGenericType &&
                                                            ihandleType.IsAssignableFrom(i)).
                                                 Select(i => new
                                                             {
                                                                 i,
                                                                 handlerType = i.GetGenericArguments().First()
                                                             }).
                                                 Select(a => new
                                                             {
                                                                 a,
                                                                 method = a.i.GetMethod("Process",
                                                                                        new[] { a.handlerType })
                                                             }).
                                                 Where(a => a.method != null).
                                                 Select(a => new
                                                             {
                                                                 handlerType = a.a.handlerType,
                                                                 method      = a.method
                                                             }).
                                                 ToDictionary(h => h.handlerType,
                                                              h => h.method);

                // Returning null instead of an empty Handler keeps objects that handle nothing out
                // of the list.
                if (handledMessages.Any())
                {
                    return new Handler(reference, handledMessages);
                }
                return null;
            }

            private Handler(WeakReference reference, IDictionary<Type, MethodInfo> subscribedEvents)
            {
                subscriber            = reference;
                this.subscribedEvents = subscribedEvents;
            }

            public bool IsAlive
            {
                get { return subscriber.IsAlive; }
            }

            public bool HasSubscriber(object subscriber)
            {
                // Both operands are typed object, so this is a reference comparison. A collected
                // target is null and matches no subscriber passed in.
                return this.subscriber.Target == subscriber;
            }

            public void TryHandle(object eventData)
            {
                var dataType = eventData.GetType();
                foreach (var action in subscribedEvents)
                {
                    // IsAssignableFrom lets a handler for a base type also receive derived events.
                    // For a ProcessCheckoutEventArgs, entries for both EventArgs and
                    // ProcessCheckoutEventArgs run, so one event can call several methods on the
                    // same subscriber.
                    if (action.Key.IsAssignableFrom(dataType))
                    {
                        // Target is read again here, after Publish checked IsAlive.
                        action.Value.Invoke(subscriber.Target, new[] { eventData });
                    }
                }
            }
        }
    }
}
