using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.ObjectPanarchy.Panarchy.Misc;
namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// The IRootContext interface defines the requirements of an application root context.  This interface
    /// must be implemented when the Panarchy library is to be used to manage context.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IRootContext : IHierarchicalContext
    {
        /// <summary>
        /// The implementation of this property is the default implemenation, but can be overridden by using the [Override]
        /// attribute on the Panarchy.Implementation class.
        /// </summary>
        [Implementation(typeof(ContextManagerImplementation))]
        IContextManager IContextManager { get; }

        /// <summary>
        /// The implementation of this property is the default implemenation, but can be overridden by using the [Override]
        /// attribute on the Panarchy.Implementation class.  The StaticContextLocatorHelper is used to communicate context
        /// changes to objects that are otherwise unassociated with the context tree.
        /// </summary>
        [Implementation(typeof(StaticContextLocatorHelper))]
        IStaticContextLocatorHelper IStaticContextLocatorHelper { get; }
    }
}
