using System;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    /// <summary>
    /// Event args that give the user access to the BuilderConfigurationContext and, optionally, the object
    /// that generated the event.
    /// </summary>
    public class SingletonEventArgs : EventArgs
    {
        private readonly object singleton;

        /// <summary>
        /// The object the event is about; it may be null.
        /// </summary>
        public SingletonEventArgs(object singleton)
        {
            this.singleton = singleton;
        }

        public object Singleton
        {
            get { return this.singleton; }
        }
    }
}
