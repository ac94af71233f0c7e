using System;
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Misc
{
    [Obfuscation(Exclude = true)]
    public interface IStaticContextLocatorHelper
    {
        IContext CurrentContext { get; }

        /// <summary>
        /// The returned marker is disposed to pop the context.
        /// </summary>
        IContextLocatorMarker PushContext(IContext context);
        IContextLocatorMarker PushContext(IHierarchicalContextProvider provider);

        /// <summary>
        /// This method allows users to register for context pop events.  These events are required 
        /// by the Panarchy.UsingAttribute
        /// </summary>
        /// <param name="handler"></param>
        void RegisterForContextPopNotification(EventHandler<ContextEventArgs> handler);
    }
}
