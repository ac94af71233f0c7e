using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// This interface represents the Panarchy context interface in a Panarchy object tree.  It should never be
    /// used directly in application code.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IHierarchicalContext : IContext
    {
        /// <summary>
        /// This event is broadcast whenever the configuration of the container changes.  
        /// </summary>
        event EventHandler<EventArgs> ContextsChanged;

        /// <summary>
        /// Creates a new context that is a child of this one, attached by an interface defined a property or
        /// returnvalue type of a method contained within this context.
        /// </summary>
        /// <typeparam name="TContextName">The type of new context to create as a child of this one.</typeparam>
        /// <returns>The newly created TContextName</returns>
        TContextName CreateChildContext<TContextName>() where TContextName : class, IContext;


        /// <summary>
        /// This will return an ICollection that contains all the contexts in the context tree that
        /// are descendents of the current one that implement the specified interface.  The resulting
        /// collection implements ICollection.CopyTo(), and GetEnumerator() so it can be enumerated and
        /// copied to another collection.
        /// </summary>
        /// <typeparam name="TContextName">An interface type</typeparam>
        /// <returns>An ICollection of all contexts implementing the interface TContextName that are
        /// descendents of the current thread</returns>
        /// <remarks>
        /// OFV2 Only - Used for cross-thread signaling
        /// </remarks>
        ICollection<TContextName> FindAllDescendentsInclusive<TContextName>() where TContextName : class, IContext;

        /// <summary>
        /// This will return an ICollection that contains all the contexts in the context tree that
        /// are ancestors of the current one that implement the specified interface.  The resulting
        /// collection implements ICollection.CopyTo(), and GetEnumerator() so it can be enumerated and
        /// copied to another collection.
        /// </summary>
        /// <typeparam name="TContextName">An interface type.</typeparam>
        /// <returns>An ICollection of all contexts implementing the interface TContextName that are ancestors
        /// of the current context.</returns>
        /// <remarks>
        /// OFV2 Only - Used for cross-thread signaling
        /// </remarks>
        ICollection<TContextName> FindAllAncestorsInclusive<TContextName>() where TContextName : class, IContext;

        /// <summary>
        /// Redeclared so the context tree can give a readable description.
        /// </summary>
        string ToString();
    }
}
