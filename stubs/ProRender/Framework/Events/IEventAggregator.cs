// Stand-in for the ProRender framework's event bus (LANLETRA.ProRender.Framework.Events.IEventAggregator, IEventHandler).
namespace LANLETRA.ProRender.Framework.Events
{
    public interface IEventAggregator
    {
        /// <summary>
        /// Hands the message to every subscriber that handles its type.
        /// </summary>
        void Publish<T>(T message);

        void Subscribe(object subscriber);

        void Unsubscribe(object subscriber);
    }

    public interface IEventHandler<T>
    {
        void Handle(T message);
    }
}
