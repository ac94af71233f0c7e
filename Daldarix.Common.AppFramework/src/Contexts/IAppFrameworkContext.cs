/*
 * Declares an application-level context and a per-document context, each property pairing a
 * service interface with the class named in its Implementation attribute; the document context
 * holds the manipulate and selecting modes.
 */
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using CreationRules = Daldarix.ObjectPanarchy.Panarchy.Attributes.CreationRules;

namespace Daldarix.Common.AppFramework.Contexts
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IAppFrameworkContext
    {
        [Implementation(typeof(TempDirectoryManagerSelfCleaning))]
        ITempDirectoryManager TempDirectoryManager { get; }

        /// <summary>
        /// IdleManager is the only member in this file marked with the Eager creation rule; the
        /// others carry no Build attribute.
        /// </summary>
        [Build(CreationRules.Eager)]
        [Implementation(typeof(IdleManager))]
        IIdleManager IdleManager { get; }

        [Implementation(typeof(TextOverlayData))]
        ITextOverlayData TextOverlayData { get; }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IAppFrameworkDocumentContext
    {
        [Implementation(typeof(ManipulateMode))]
        IManipulateMode ManipulateMode { get; }

        [Implementation(typeof(SelectingMode))]
        ISelectingMode SelectingMode { get; }
    }
}
