namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using System;
    using System.Collections.Generic;
    using Base;
    using Common.Asset.Direct3DWrapper;
    using Common.Base.GeometryMath;
    using Common.Base.Types;
    using Common.DataModel.DataModels;
    using Common.Graphics.Material;
    using Low;
    using Pass;
    using SharpDX.Direct3D11;
    using System.Reflection;

    /// <summary>
    /// This interface defines the particulars about a full drawing state, which works to apply state to a given pass.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawingState : IDisposable
    {
        /// <summary>
        /// This property defines the current world matrix on the drawing state
        /// </summary>
        Matrix34 WorldMatrix
        { get; set; }

        /// <summary>
        /// This property returns access to the list of clip planes that should be used for each rendering frame.
        /// </summary>
        Plane[] ClippingPlanes
        { get; }

        /// <summary>
        /// This property returns the number of clipping planes used in the shader
        /// </summary>
        int NumClippingPlanes
        { get; }

        /// <summary>
        /// This property returns the number of forced clipping planes given in the shader globals
        /// </summary>
        int NumForcedClippingPlanes
        { get; }

        /// <summary>
        /// This property defines or gets whether or not the infinite ground plane should be included in the clipping planes
        /// </summary>
        bool IncludeInfiniteGroundPlaneInClippingPlanes
        { get; set; }

        /// <summary>
        /// This property defines or gets the environment maps overriden for all drawables.
        /// </summary>
        IEnvironmentMapSet EnvironmentMapsOverride
        { get; set; }

        /// <summary>
        /// This property returns if there is an override of environment maps.
        /// </summary>
        bool UseEnvironmentMapsOverride
        { get; }

        /// <summary>
        /// This property defines or gets the depth bias for the viewport.
        /// </summary>
        float DepthBias
        { get; set; }

        /// <summary>
        /// This property defines or gets the slope scale depth bias for the viwport.
        /// </summary>
        float SlopeScaleDepthBias
        { get; set; }

        /// <summary>
        /// This property defines or gets the color to be used for show of which part is selected.
        /// </summary>
        Color4F ObjectSelectionColor
        { get; set; }

        /// <summary>
        /// This property defines or gets if the pass is a shadow map depth pass.
        /// </summary>
        bool ShadowDepthPass
        { get; set; }

        /// <summary>
        /// This property defines or gets whether the pass is a shadow map color pass.
        /// </summary>
        bool ShadowColorPass
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not this is a shadow pass where absolute distance is written.
        /// </summary>
        bool ShadowPassDistance
        { get; set; }

        /// <summary>
        /// This property gets or sets the hook to use to modify drawable information.
        /// </summary>
        DrawableModificationHookDelegate ModifyDrawablesHook
        { get; set; }

        /// <summary>
        /// This property defines or gets the materials override to use
        /// </summary>
        UserMaterial MaterialOverride
        { get; set; }

        /// <summary>
        /// Stores an override set of textures.
        /// </summary>
        TextureSet MaterialOverrideTextureSet
        { get; set; }

        /// <summary>
        /// This property defines or gets the ignore list of nodes.
        /// </summary>
        List<IPickable> Ignores
        { get; }

        /// <summary>
        /// This property defines or gets what is being picked on the current run.
        /// </summary>
        PickTarget PickTarget
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not this is a picking pass.
        /// </summary>
        bool PickingPass
        { get; set; }

        /// <summary>
        /// This property defines or gets the zbuffer function
        /// </summary>
        Comparison ZBufferFunction
        { get; set; }

        /// <summary>
        /// This property defines or sets whether this state is supposed to draw Scene Objects only.
        /// </summary>
        bool SceneObjectsOnly
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the currently running pass is to show all hidden objects (via explode and ghost).
        /// </summary>
        bool ShowAllHiddenObjects
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not we should pay attention to transparent status effects
        /// </summary>
        bool AllowTransparency
        { get; set; }

        /// <summary>
        /// This property defines wether wireframe is allowed or not
        /// </summary>
        bool AllowWireframe
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not culling is allowed.
        /// </summary>
        bool BlockCulling
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not shader sorting is allowed.
        /// </summary>
        bool BlockShaderSorting
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not image based lighting is disabled in shaders generated from this state.
        /// </summary>
        bool DisableIBLLighting
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not the blending overrides are applied.
        /// </summary>
        bool EnableBlendingOverrides
        { get; set; }

        /// <summary>
        /// This property defines or gets the blend operation used when blending overrides are enabled.
        /// </summary>
        BlendOperation OverrideBlendOperation
        { get; set; }

        /// <summary>
        /// This property defines or gets the source blend used when blending overrides are enabled.
        /// </summary>
        BlendOption OverrideSourceBlend
        { get; set; }
        
        /// <summary>
        /// This property defines or gets the destination blend used when blending overrides are enabled.
        /// </summary>
        BlendOption OverrideDestinationBlend
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not transparency modulation is forced.
        /// </summary>
        bool ForceTransparencyModulation
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not alpha testing is forced.
        /// </summary>
        bool ForceAlphaTest
        { get; set; }

        /// <summary>
        /// This property defines or gets the guid of the camera that instigated the render using this state object.
        /// </summary>
        Guid InstigatingCameraGuid
        { get; set; }

        /// <summary>
        /// This method adds a clipping plane directly to the clipping planes in the state
        /// </summary>
        /// <param name="plane">The plane</param>
        /// <param name="forcedEnabled">Whether or not the plane should not be able to be disabled.</param>
        void AddClippingPlane(Plane plane, bool forcedEnabled);

        /// <summary>
        /// This method returns true if the drawing state stack says that data model is supposed to be 
        /// ignored.
        /// </summary>
        /// <param name="dataModel">The datamodel to check.</param>
        /// <returns>Boolean</returns>
        bool IsIgnored(IPickable dataModel);

        /// <summary>
        /// This method adds the indicated data model to the ignore list in the drawing state
        /// </summary>
        /// <param name="dataModel">The datamodel to add to the ignore list.</param>
        void AddIgnore(IPickable dataModel);

        /// <summary>
        /// This method copies the drawing state from another drawing state.
        /// </summary>
        /// <param name="drawingState">The other drawing state to copy from.</param>
        void CopyFrom(IDrawingState drawingState);
    }
}
