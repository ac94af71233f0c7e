/*
 * Describes one part inside a model instance. It is a physics collider with mesh refinement that
 * links back to its owning model and inventory part and holds a settable material. It passes
 * through the material's baked-lighting maps and settings, and also exposes joint type, corner
 * rounding, shadow-catcher values and collider data. Visibility and opacity each appear twice,
 * once plain and once as a Resolved property.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    #region using

    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.Project.Base;
    using Daldarix.Exchange.Scene;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface IPartInstanceDataModel : IPhysicsColliderDataModel, IMeshRefinable
    {
        IModelInstanceDataModel Model { get; }

        IInventoryPartDataModel InventoryPart { get; }

        bool Visible { get; }

        bool VisibleResolved { get; }

        bool DecalPresent { get; }

        bool UiState_Expanded_Hack { get; set; }

        /// <summary>
        /// A List of SceneNodeId, so one part can map to several scene nodes.
        /// </summary>
        List<SceneNodeId> SceneNodeIds { get; }

        bool HasBakedLighting { get; set; }

        bool CastsGroundShadows { get; }

        bool ShowInEnvironmentPassesOnly { get; }

        IInventoryMaterialDataModel Material { get; set; }

        #region pass through material props

        IInventoryTextureDataModel BakedMapAO { get; }

        IInventoryTextureDataModel BakedMapSH1 { get; }

        IInventoryTextureDataModel BakedMapSH2 { get; }

        IInventoryTextureDataModel BakedMapSH3 { get; }

        IInventoryTextureDataModel BakedMapSH4 { get; }

        bool EnableBakedMaps { get; }

        float BakedMapIntensity { get; }

        #endregion

        /// <summary>
        /// The same enum that IPhysicsVehicleSetupDataModel uses as the key for its user-selected
        /// and processed parts.
        /// </summary>
        JointTypes JointType { get; }   

        float CornerRounding { get; }

        #region pass through physics

        bool UserAppliedMaterial { get; }
        
        float Opacity { get; }

        float OpacityResolved { get; }

        MemoryStream ColliderData { get; set; }

        Matrix34 DefaultPhysSimStateCarPartPos { get; set; }

        bool IsShadowCatcher { get; }
        
        float ShadowCatcherIntensity { get; }

        float ShadowCatcherReflection { get; }

        float ShadowCatcherRoughness { get; }

        #endregion

        string ImportedMaterialName { get; set; }
    }
}
