/*
 * Contract for registering subscriber objects and publishing event objects to them.
 */
namespace Daldarix.Common.Base.Events
{
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        void Publish(object eventData);
    }
}
