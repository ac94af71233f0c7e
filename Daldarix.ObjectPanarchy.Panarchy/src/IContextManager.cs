using System;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// The ContextManager is the class that is placed in the Panarchy.Implementation class.  It manages the creation of new contexts, and
    /// the storage and retrieval of a default root context for the thread that the object is being realized on.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IContextManager
    {
        /// <summary>
        /// Panarchy.Default is really a passthru method to this.Default.
        /// This is the default context available on this thread.
        /// </summary>
        IHierarchicalContext Default { get; }

        /// <summary>
        /// Promotes the Panarchy.Default object to the context specified by the generic parameter.  The context's
        /// constructors will be invoked, so you will want to invoke this method once (and only once) on a thread.
        /// Future invocations are ignored.
        /// </summary>
        /// <typeparam name="T">The context interface type to which to promote</typeparam>
        /// <returns>An instance of the specified context interface.</returns>
        /// <remarks>
        /// OFV2 Only.  To retrieve the current context on a thread.
        /// </remarks>
        T PromoteDefault<T>() where T : class, IContext;

        /// <summary>
        /// Promotes the Panarchy.Default object to the specified type.
        /// </summary>
        /// <param name="t">The context interface type to which to promote, must be an Aspect</param>
        /// <returns>An instance of the specified context interface</returns>
        IContext PromoteDefault(Type t);

        /// <summary>
        /// Gets a type of service T, from the context specified by contextType.
        /// No searching or other stuff happens - contextype must be in the tree,
        /// and T must service available on that context.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="contextType"></param>
        /// <returns></returns>
        T GetServiceFromContext<T>(Type contextType);
    }
}
