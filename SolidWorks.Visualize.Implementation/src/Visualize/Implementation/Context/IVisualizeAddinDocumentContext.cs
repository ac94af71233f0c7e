/*
 * Describes the add-in's per-document context as an interface whose properties expose its
 * services, extending both the base document context and the data-model document context. Most
 * properties carry an Implementation or Provides attribute that names a concrete type, so the
 * interface also records which class stands behind each service. The providers region lists
 * concrete builder and render types with no attributes.
 */
using System.Reflection;
using Daldarix.Common.Animation.AnimationCore;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Import.Asset;
using Daldarix.Common.Interfaces.Animation;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Materials;
using Coordinate = Daldarix.ObjectPanarchy.Panarchy.Attributes.CreationRules;
using SolidWorks.Visualize.Implementation.Build;
using SolidWorks.Visualize.Implementation.Render;
using SolidWorks.Visualize.Interfaces;

namespace SolidWorks.Visualize.Implementation.Context
{
    [Obfuscation(Exclude = true)]
    public interface IVisualizeAddinDocumentContext : IDocumentBaseContext, IDataModelDocumentContext
    {
        #region Properties

        /// <summary>
        /// ProjectCurrents is typed as the concrete class and is offered under two interface types,
        /// IProjectCurrents and ISimpleCurrents, through the two Provides attributes.
        /// </summary>
        [Provides(typeof(IProjectCurrents))]
        [Provides(typeof(ISimpleCurrents))]
        ProjectCurrents ProjectCurrents { get; }
        [Implementation(typeof(AssetUriResolver))]
        IAssetUriResolver AssetUriResolver { get; }
        [Implementation(typeof(ProjectAssetAcquisitionManager))]
        IProjectAssetAcquisitionManager ProjectAssetAcquisitionManager { get; }
        [Implementation(typeof(MaterialFileOperator))]
        IMaterialFileOperator MaterialFileOperator { get; }
        [Implementation(typeof(UiChanger))]
        IUiChanger UiChanger { get; }
        [Implementation(typeof(KeyframeCreator))]
        IKeyframeCreator KeyframeCreator { get; }
        [Implementation(typeof(AnimationSettings))]
        IAnimationSettings AnimationSettings { get; }
        [Implementation(typeof(DrawControlManager))]
        IDrawControlManager DrawControlManager{ get; }
        /// <summary>
        /// Like ProjectCurrents, the playback manager is exposed as a concrete class and offered as
        /// IAnimationPlaybackManager, while Build takes the AllInScope creation rule through the
        /// Coordinate alias.
        /// </summary>
        [Provides(typeof(IAnimationPlaybackManager))]
        [Build(Coordinate.AllInScope)]
        AnimationPlaybackManager AnimationPlaybackManager { get; }
        [Implementation(typeof(AnimationPoserManager))]
        IAnimationPoserManager AnimationPoserManager { get; }
        /// <summary>
        /// The property type is IVisualizeAddinManager2, while the implementation it names is
        /// VisualizeAddinManager.
        /// </summary>
        [Implementation(typeof(VisualizeAddinManager))]
        IVisualizeAddinManager2 VisualizeAddinManager { get; }

        #endregion

        #region Providers

        /// <summary>
        /// These members are plain getters with no attributes, and each is typed as a concrete
        /// class.
        /// </summary>
        RenderManager RenderManager { get; }
        BuildManager BuildManager { get; }
        BuildModelInstance ModelInstanceBuilder { get; }
        BuildParts PartsBuilder { get; }
        BuildCameras CamerasBuilder { get; }
        BuildScene SceneBuilder { get; }
        BuildMesh MeshBuilder { get; }
        BuildMaterial MaterialBuilder { get; }
        BuildBackgroundPlate BackgroundPlateBuilder { get; }

        #endregion
    }
}
