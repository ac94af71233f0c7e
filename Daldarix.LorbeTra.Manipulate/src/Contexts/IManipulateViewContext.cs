/*
 * Declares the services a view context exposes, with each getter pairing an interface type with
 * the concrete class named in its Implementation attribute.
 */
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Operations;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Rendering;

namespace Daldarix.LorbeTra.Manipulate.Contexts
{
    public interface IManipulateViewContext
    {
        [Implementation(typeof(ObjectCreationManager))]
        IObjectCreationManager ObjectCreationManager { get; }

        [Implementation(typeof(PrtManager))]
        IPrtManager PrtManager { get; }

        [Implementation(typeof(PartSplitter))]
        IPartSplitter PartSplitter { get; }

        [Implementation(typeof(PartMerger))]
        IPartMerger PartMerger { get; }

        [Implementation(typeof(DecalHelpers))]
        IDecalHelpers DecalHelpers { get; }

        /// <summary>
        /// The only member here marked CreationRules.Singleton; the other five carry just an
        /// Implementation attribute.
        /// </summary>
        [Build(CreationRules.Singleton)]
        [Implementation(typeof(BackgroundPlateCameraCurrentsSynchronizer))]
        IBackgroundPlateCameraCurrentsSynchronizer BackgroundPlateCameraCurrentsSynchronizer { get; }
    }
}
