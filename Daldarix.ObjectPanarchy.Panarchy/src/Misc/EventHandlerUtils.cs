/*
 * Extension methods for weak event handlers. One wraps an instance event handler in a
 * WeakEventHandler built by reflection. The other finds that wrapper again among an event's
 * subscribers.
 */
using System;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.ObjectPanarchy.Panarchy.Misc
{
    public static class EventHandlerUtils
    {
        public static System.EventHandler<E> MakeWeak<E>(this System.EventHandler<E> eventHandler, UnregisterCallback<E> unregister) where E : System.EventArgs
        {
            if (eventHandler == null)
                throw new System.ArgumentNullException("eventHandler");
            // The wrapper type is closed over the handler's declaring class and needs a target
            // instance. So static methods and delegates without a target are rejected.
            if (eventHandler.Method.IsStatic || eventHandler.Target == null)
                throw new System.ArgumentException("Only instance methods are supported.", "eventHandler");

            // WeakEventHandler is closed over the declaring type only at run time, so its
            // constructor is looked up and invoked by reflection. The caller gets back the
            // wrapper's Handler delegate, not the wrapper itself.
            var wehType = typeof(WeakEventHandler<,>).MakeGenericType(eventHandler.Method.DeclaringType, typeof(E));
            var wehConstructor = wehType.GetConstructor(new Type[] { typeof(EventHandler<E>), typeof(UnregisterCallback<E>) });
            IWeakEventHandler<E> wideh = (IWeakEventHandler<E>)wehConstructor.Invoke(new object[] { eventHandler, unregister });
            return wideh.Handler;
        }

        /// <summary>
        /// The wrapper MakeWeak made for the handler among the event's handlers, or null.
        /// </summary>
        public static System.EventHandler<E> FindWeak<E>(this System.EventHandler<E> subscribed, System.EventHandler<E> eventHandler) where E : System.EventArgs
        {
            // A null event has no invocation list, so it is treated as empty and the method
            // returns null. Only entries whose target is an IWeakEventHandler<E> are asked whether
            // they wrap the handler.
            foreach (System.EventHandler<E> weak in subscribed == null ? new Delegate[0] : subscribed.GetInvocationList())
            {
                var wideh = weak.Target as IWeakEventHandler<E>;
                if (wideh != null && wideh.Wraps(eventHandler))
                    return weak;
            }
            return null;
        }
    }
}
