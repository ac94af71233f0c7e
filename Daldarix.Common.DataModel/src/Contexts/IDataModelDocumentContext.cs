/*
 * Declares the members of a document context, a hierarchical context whose properties are the
 * services a data model document runs on. These cover undo/redo management, animation changers,
 * data providers, asset accessors, load/save for project, material and camera packages, and
 * helpers. Attributes state how each member is set up: Provides lists the extra interface types a
 * member stands for, Implementation names the class behind an interface-typed member, and Build
 * tags members with the AfterSiteCreation creation rule.
 */
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using CreationRules=Daldarix.ObjectPanarchy.Panarchy.Attributes.CreationRules;

namespace Daldarix.Common.DataModel.Contexts
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IDataModelDocumentContext : IHierarchicalContext
    {

        #region default providers


        /// <summary>
        /// One UndoRedoManager object stands behind three interfaces, so all three resolve to the
        /// same instance.
        /// </summary>
        [Provides(typeof(IUndoRedoManager))]
        [Provides(typeof(IUndoRedoChanger))]
        [Provides(typeof(Manage.IChanger))]
        [Build(CreationRules.AfterSiteCreation)]
        UndoRedoManager UndoRedoManager { get; }

        [Build(CreationRules.AfterSiteCreation)]
        VideoTextureRefManager VideoTextureRefManager { get; }

        [Provides(typeof(IChanges))]
        [Provides(typeof(IUndoRedoChanges))]
        UndoRedoChanges UndoRedoChanges { get; }

        [Provides(typeof(IAnimationChanger))]
        AnimationChanger AnimationChanger { get; }

        [Provides(typeof(IAutoKeyframingChanger))]
        AutoKeyframingChanger AutoKeyframingChanger { get; }

        [Provides(typeof(IAnimationChanges))]
        AnimationChanges AnimationChanges { get; }

        [Provides(typeof(IAnimationDataProvider))]
        AnimationDataProvider AnimationDataProvider { get; }

        /// <summary>
        /// This single provider covers IUndoRedoDataProvider and IProjectPackageDataStoreProvider,
        /// the two provider types that ProjectAssetAccessor's constructor takes alongside the
        /// project document.
        /// </summary>
        [Provides(typeof(IDataProvider))]
        [Provides(typeof(IUndoRedoDataProvider))]
        [Provides(typeof(IProjectPackageDataStoreProvider))]
        [Build(CreationRules.AfterSiteCreation)]
        UndoRedoDataProvider UndoRedoDataProvider { get; }

        /// <summary>
        /// IAssetAccessor is listed only here. AnimationAssetAccessor also implements it but is
        /// offered only as IAnimationAssetAccessor.
        /// </summary>
        [Provides(typeof(IAssetAccessor))]
        ProjectAssetAccessor ProjectAssetAccessor { get; }

        /// <summary>
        /// Its constructor needs IAnimationDataProvider, IProjectPackageDataStoreProvider and
        /// IProjectDocument, and all three types are declared as provided or implemented in this
        /// context.
        /// </summary>
        [Provides(typeof(IAnimationAssetAccessor))]
        AnimationAssetAccessor AnimationAssetAccessor { get; }

        [Build(CreationRules.AfterSiteCreation)]
        MeshAssetUpdater MeshAssetUpdater { get; }

        [Implementation(typeof(ProjectDocument))]
        IProjectDocument ProjectDocument { get; }

        [Implementation(typeof(ProjectHelpers))]
        IProjectHelpers ProjectHelpers { get; }

        [Implementation(typeof(ModelHelpers))]
        IModelHelpers ModelHelpers { get; }

        [Implementation(typeof(ModelInstantiator))]
        IModelInstantiator ModelInstantiator { get; }


        [Provides(typeof(IDocumentPositionChanger))]
        [Provides(typeof(IPositionChanger))]
        PositionChanger PositionChanger { get; }


        [Provides(typeof(IAnimationPositionChanger))]
        AnimationPositionChanger AnimationPositionChanger { get; }

        [Implementation(typeof(ProjectDocumentHelpers))]
        IProjectDocumentHelpers ProjectDocumentHelpers { get; }

        /// <summary>
        /// The three package load/save members share one generic interface and are told apart by
        /// the data store type argument: the project package store, material packages and camera
        /// packages.
        /// </summary>
        [Implementation(typeof(ProjectPackageLoadSave))]
        IPackageLoadSave<IProjectPackageDataStore> ProjectPackageLoadSave { get; }

        [Implementation(typeof(MaterialPackageLoadSave))]
        IPackageLoadSave<IPackageDataStore<IInventoryMaterialDataModel>> MaterialPackageLoadSave { get; }

        [Implementation(typeof(CameraPackageLoadSave))]
        IPackageLoadSave<IPackageDataStore<ICameraDataModel>> CameraPackageLoadSave { get; }

        [Implementation(typeof(AssetWrapperBuilder))]
        IAssetWrapperBuilder AssetWrapperBuilder { get; }

        [Implementation(typeof(ObjectNameManager))]
        IObjectNameManager ObjectNameManager { get; }

        [Build(CreationRules.AfterSiteCreation)]
        IdleDelayFromDocumentChanges IdleDelayFromDocumentChanges { get; }

        #endregion
    }

}
