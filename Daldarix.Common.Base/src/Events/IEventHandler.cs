/*
 * Typed handler contract: Process takes one message of type T.
 */
namespace Daldarix.Common.Base.Events
{
    public interface IEventHandler<T> : IEventHandler
    {
        void Process(T message);
    }
}
