/*
 * Describes a model node in the part tree. It covers display options such as wireframe,
 * environment-only display, shadow casting and receiving, and reflections, plus ground shadow
 * scale, intensity and enablement and a read-only polygon count. Physics and mesh refinement each
 * live on a separate view model reached through get-only properties. Tree behaviour, visibility
 * and undo history come from IPartParentViewModel, and IDisposable lets owners release the node.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System;
    using System.Reflection;

    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IModelViewModel : IPartParentViewModel, IDisposable {
        bool CurrentCameraIsFree { get; }

        bool ShowInEnvironmentOnly { get; set; }

        int PolygonCount { get; }
        bool ShowWireframe { get; set; }

        bool CastsShadows { get; set; }
        bool ReceivesShadows { get; set; }

        // Whether the model should have any lighting or reflections from its surroundings at all.
        bool LocalLightingAndReflection { get; set; }
        bool ReflectInOtherModels { get; set; }
        bool ShowInEnvironmentPassesOnly { get; set; }

        Float2 GroundShadowScale { get; set; }
        float GroundShadowIntensity { get; set; }
        bool EnableGroundShadow { get; set; }

        bool PartiallyVisible { get; set; }

        IModelPhysicsViewModel PhysicsViewModel { get; }
        IModelMeshRefinementViewModel MeshRefinementViewModel { get; }
        /// <summary>
        /// Takes a part instance data model and returns its node as the general tree node
        /// interface, so callers cast if they need part-specific members.
        /// </summary>
        IPartParentViewModel SearchViewModelForPartViewModel(IPartInstanceDataModel partInstanceDataModel);
    }
}
