using System;
namespace Daldarix.ObjectPanarchy.Panarchy.Misc
{
    /// <summary>
    /// Calls an instance handler without keeping its target alive. Once the target has been
    /// collected, the next event unhooks the handler through the unregister callback.
    /// </summary>
    public class WeakEventHandler<T, E> : IWeakEventHandler<E> where T : class where E : EventArgs
    {
        private delegate void OpenEventHandler(T target, object sender, E e);

        private readonly WeakReference targetReference;
        private readonly OpenEventHandler openHandler;
        private readonly System.Reflection.MethodInfo method;
        private readonly EventHandler<E> handler;
        private UnregisterCallback<E> unregister;

        public WeakEventHandler(EventHandler<E> eventHandler, UnregisterCallback<E> unregister)
        {
            targetReference = new WeakReference(eventHandler.Target);
            openHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), eventHandler.Method);
            method = eventHandler.Method;
            handler = Invoke;
            this.unregister = unregister;
        }

        public EventHandler<E> Handler
        {
            get { return handler; }
        }

        public bool Wraps(EventHandler<E> eventHandler)
        {
            return eventHandler != null && eventHandler.Method == method && ReferenceEquals(eventHandler.Target, targetReference.Target);
        }

        public void Invoke(object sender, E e)
        {
            T target = (T)targetReference.Target;
            if (target != null)
            {
                openHandler(target, sender, e);
            }
            else if (unregister != null)
            {
                unregister(handler);
                unregister = null;
            }
        }
    }
}
