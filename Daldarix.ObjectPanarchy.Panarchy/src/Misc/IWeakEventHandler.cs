/*
 * A wrapper that exposes an event handler and reports whether it wraps a given handler, together
 * with callback delegates for unregistering handlers.
 */
using System;
namespace Daldarix.ObjectPanarchy.Panarchy.Misc
{
    public interface IWeakEventHandler<E> where E : EventArgs
    {
        EventHandler<E> Handler { get; }

        bool Wraps(EventHandler<E> eventHandler);
    }

    public delegate void UnregisterCallback<E>(EventHandler<E> eventHandler) where E : EventArgs;

    public delegate void UnregisterCallback(EventHandler eventHandler);
}
