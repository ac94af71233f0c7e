// Stand-in for the ProRender framework's event bus (LANLETRA.ProRender.Framework.Events.EventAggregator): synchronous, in subscription order.
using System.Collections.Generic;
using System.Linq;

namespace LANLETRA.ProRender.Framework.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> _subscribers = new List<object>();

        public void Publish<T>(T message)
        {
            List<IEventHandler<T>> handlers;
            lock (_subscribers)
            {
                handlers = _subscribers.OfType<IEventHandler<T>>().ToList();
            }
            foreach (var handler in handlers)
            {
                handler.Handle(message);
            }
        }

        public void Subscribe(object subscriber)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Contains(subscriber)) _subscribers.Add(subscriber);
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(subscriber);
            }
        }
    }
}
