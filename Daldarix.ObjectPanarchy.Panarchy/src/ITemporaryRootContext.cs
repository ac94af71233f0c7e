using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// The ITemporaryRootContext interface defines the context qualities required for use in a single unit test,
    /// where multiple root contexts with different configurations are needed.  It is not suitable for use in a WinForms
    ///  application or other application that runs for more than a few seconds.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ITemporaryRootContext : IRootContext
    {
        /// <summary>
        /// THe implementation of this property is the default multiple-ContextManager implemenation, but can be
        /// overridden by using the [Override] attribute on the Panarchy.Implementation class.  It overrides the IContextManager
        /// that is defined in the IRootContext.
        /// </summary>
        [Implementation(typeof(TempContextManagerImplementation)),
        Override(typeof(IContextManager))]
        ITemporaryContextManager ITemporaryContextManager { get; }
    }
}
