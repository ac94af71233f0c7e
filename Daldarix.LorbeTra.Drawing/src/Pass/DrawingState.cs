using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using SharpDX.Direct3D11;

namespace Daldarix.LorbeTra.Drawing.Pass {
    //<summary>
    //Concrete implementation of IDrawingState
    //</summary>
    [Obfuscation(Exclude = true)]
    public class DrawingState : IDrawingState, IDisposable {
        //The matrix used to lay down any object whose data model does not expose a transform
        private Matrix34 worldMatrix          = Matrix34.Identity;     

        //Is this a shadow depth pass
        private bool shadowDepthPass          = false;                

        //We want to render distance to a texture
        private bool shadowColorPass          = false;

        //Is this a distance pass
        private bool shadowPassDistance       = false;                 

        //Are we in picking mode
        private bool pickingPass              = false;                

        //Turn off Culling for this object if TRUE
        private bool blockCulling             = false;                

        //Should Shader Sorting be blocked
        private bool blockShaderSorting       = false;                

        //Transparency (TRUE) or Opaque/Solid (FALSE) objects
        private bool allowTransparency = true;

        //Wireframe (TRUE) or solid (FALSE) filling
        private bool allowWireframe    = true;

        //Z buffering
        private Comparison zBufferFunction = Comparison.Less;

        //The color to use when drawing an object as selected
        private Color4F objectSelectionColor = Color4F.White;

        //Override the next set of material attributes against this material (if set)
        private UserMaterial materialOverride = null;

        //Override the next set of material textures against this texture set (if set)
        private TextureSet texturesOverride = null;

        private Plane[] clippingPlanes = new Plane[8];            //The array of clipping planes we use for clipping
        private int numClippingPlanes = 0;                        //The number of clipping planes has been set for the next pass
        private int numForcedClippingPlanes = 0;                  //The number of clipping planes forcibly enabled (prepended, in order)

        //The list of IPicable that objects we wish to exclude from the current pass
        private readonly List<IPickable> ignores = new List<IPickable>();

        //The target object we are trying to pick
        private PickTarget pickTarget = PickTarget.None;          
        
        //Disable IBL lighting from being applied to drawables.
        bool disableIBLLighting;

        //Should only scene objects be drawn
        private bool sceneObjectsOnly = false;

        //Should all hidden objects be shown (debugging)
        private bool showAllHiddenObjects = false;
        
        //Environment maps to use when drawing drawables.
        private IEnvironmentMapSet environmentMapsOverride;
        
        //Use blending states over the top of objects?
        private bool enableBlendingOverrides = false;

        //source blend state to use as the override
        private BlendOption overrideSourceBlend = BlendOption.One;
        
        //desctination blend state to use as the override
        private BlendOption overrideDestinationBlend = BlendOption.Zero;
        
        //blend operation to use as the override
        private BlendOperation overrideBlendOperation = BlendOperation.Add;
        
        //Force enable alpha testing
        private bool forceAlphaTest = false;

        //Force modulation of transparency at 50%
        private bool forceTransparencyModulation = false;
        
        //Gpu depth bias for shadow map rendering
        private float shadowDepthBias     = 0.0f;
        
        //Gpu slope scale depth bias for shadow map rendering
        private float slopeScaleDepthBias = 0.0f;

        //The camera that instigated the current pass
        private Guid instigatingCameraGuid = Guid.Empty;

        //include infinite ground plane in the clipping planes passed to the shaders
        private bool includeInfiniteGroundPlaneInClippingPlanes = false;

        #region IDrawingState Implementation
        /// <summary>
        /// This is an auto-property with no backing field in the list above, so CopyFrom does not
        /// touch it.
        /// </summary>
        public DrawableModificationHookDelegate ModifyDrawablesHook { get; set; }
        /// <summary>
        /// The matrix used for objects whose data model does not expose a transform.
        /// </summary>
        public Matrix34 WorldMatrix {
            // This value is returned and stored as is; Matrix34 is copied by value if it is a
            // struct.
            get {
                return worldMatrix;
            }
            set {
                worldMatrix = value;
            }
        }
        /// <summary>
        /// This is the live 8-slot array, not a snapshot. Only the first NumClippingPlanes entries
        /// are meaningful; slots past that may hold planes from earlier use.
        /// </summary>
        public Plane[] ClippingPlanes {
            get {
                return clippingPlanes;
            }
        }
        public int NumClippingPlanes {
            get {
                return numClippingPlanes;
            }
        }
        /// <summary>
        /// Forced planes are always the leading entries of ClippingPlanes, so this count is also
        /// the index of the first non-forced plane.
        /// </summary>
        public int NumForcedClippingPlanes {
            get {
                return numForcedClippingPlanes;
            }
        }
        public bool IncludeInfiniteGroundPlaneInClippingPlanes {
            get {
                return includeInfiniteGroundPlaneInClippingPlanes;
            }
            set {
                includeInfiniteGroundPlaneInClippingPlanes = value;            
            }
        }
        public IEnvironmentMapSet EnvironmentMapsOverride {
            get {
                return environmentMapsOverride;
            }
            set {
                environmentMapsOverride = value;
            }
        }
        public bool UseEnvironmentMapsOverride {
            get {
                // This has no backing flag of its own. Assigning null to EnvironmentMapsOverride
                // is the only way to turn it off.
                return environmentMapsOverride != null;
            }
        }
        /// <summary>
        /// The backing field is shadowDepthBias. CopyFrom reads this property by the name
        /// DepthBias.
        /// </summary>
        public float DepthBias {
            get {
                return shadowDepthBias;
            }
            set {
                shadowDepthBias = value;
            }
        }
        public float SlopeScaleDepthBias {
            get {
                return slopeScaleDepthBias;
            }
            set {
                slopeScaleDepthBias = value;
            }
        }
        public Color4F ObjectSelectionColor {
            get {
                return objectSelectionColor;
            }
            set {
                objectSelectionColor = value;
            }
        }
        /// <summary>
        /// Flag for drawables to branch on if they have shadow special effects they need to apply (dust for example)
        /// </summary>
        public bool ShadowDepthPass {
            get {
                return shadowDepthPass;
            }
            set {
                shadowDepthPass = value;
            }
        }
        public bool ShadowColorPass {
            get {
                return shadowColorPass;
            }
            set {
                shadowColorPass = value;
            }
        }
        public bool ShadowPassDistance {
            get {
                return shadowPassDistance;
            }
            set {
                shadowPassDistance = value;
            }
        }
        public UserMaterial MaterialOverride {
            get {
                return materialOverride;
            }
            set {
                materialOverride = value;
            }
        }
        /// <summary>
        /// Simple array of Textures to override all textures against
        /// </summary>
        public TextureSet MaterialOverrideTextureSet {
            get {
                return texturesOverride;
            }
            set {
                texturesOverride = value;
            }
        }
        /// <summary>
        /// List of IPickable objects to exclude from the current draw call (read-only).
        /// There are mutator methods to allow you to see if an object is ignored, as well as to add new objects to the ignore list.
        /// </summary>
        public List<IPickable> Ignores {
            // This returns the live list. Callers that add to or clear it change this state
            // directly, and CopyFrom refills this same list object.
            get {
                return ignores;
            }
        }
        /// <summary>
        /// The currently selected PickTarget to pick.  Can be null.
        /// </summary>
        public PickTarget PickTarget {
            get {
                return pickTarget;
            }
            set {
                pickTarget = value;
            }
        }
        
        /// <summary>
        /// The current picking pass.  If you are checking PickingPass you still need
        /// to check if the PickTarget is null.
        /// </summary>
        public bool PickingPass {
            // A true value alone is not enough to pick anything; PickTarget must also be checked
            // for null.
            get {
                return pickingPass;
            }
            set {
                pickingPass = value;
            }
        }
        /// <summary>
        /// Default z buffer function.
        /// </summary>
        public Comparison ZBufferFunction {
            // The default is Comparison.Less.
            get {
                return zBufferFunction;
            }
            set {
                zBufferFunction = value;
            }
        }
        /// <summary>
        /// Set to TRUE to make sure only "scene" objects are drawn for this draw call
        /// </summary>
        public bool SceneObjectsOnly {
            get {
                return sceneObjectsOnly;
            }
            set {
                sceneObjectsOnly = value;
            }
        }
        /// <summary>
        /// Set to TRUE to show all hidden objects
        /// </summary>
        public bool ShowAllHiddenObjects {
            get {
                return showAllHiddenObjects;
            }
            set {
                showAllHiddenObjects = value;
            }
        }
        /// <summary>
        /// Whether or not to allow transparent objects to render
        /// </summary>
        public bool AllowTransparency {
            // This is true by default, so a fresh state lets transparent objects draw until told
            // otherwise.
            get {
                return allowTransparency;
            }
            set {
                allowTransparency = value;
            }
        }
        /// <summary>
        /// Whether or not to allow objects to render with wireframe 
        /// </summary>
        public bool AllowWireframe {
            // This is true by default, like AllowTransparency.
            get {
                return allowWireframe;
            }
            set {
                allowWireframe = value;
            }
        }
        /// <summary>
        /// Turn off Culling for the next object iff TRUE
        /// </summary>
        public bool BlockCulling {
            // Nothing in this class resets the flag after a draw. If it should apply only to the
            // next object, whoever sets it must also clear it.
            get {
                return blockCulling;
            }
            set {
                blockCulling = value;
            }
        }
        /// <summary>
        /// If any object's draw function sets this to TRUE, then the render list will NOT sort by shader the NEXT time it draws.
        /// This is useful when an object chooses to branch shaders based upon something else that might be needed in a shader only selection of objects.
        /// </summary>
        public bool BlockShaderSorting {
            // This class only stores the flag. The render list reads it and decides when it goes
            // back to false.
            get {
                return blockShaderSorting;
            }
            set {
                blockShaderSorting = value;
            }
        }
        /// <summary>
        /// Turn off IBL lighting for the next object iff TRUE
        /// </summary>
        public bool DisableIBLLighting {
            // As with BlockCulling, the value stays set until someone assigns false.
            get {
                return disableIBLLighting;
            }
            set {
                disableIBLLighting = value;
            }
        }
        /// <summary>
        /// Causes the drawing routines to use the blend overrides in the state instead of the ones defined on the object. 
        /// Alpha test still overrides.
        /// </summary>
        public bool EnableBlendingOverrides {
            // While this is false, the three override blend values are stored but not meant to be
            // applied.
            get {
                return enableBlendingOverrides;
            }
            set {
                enableBlendingOverrides = value;
            }
        }
        /// <summary>
        /// The current blend operation to use when rendering.
        /// </summary>
        public BlendOperation OverrideBlendOperation {
            get {
                return overrideBlendOperation;
            }
            set {
                overrideBlendOperation = value;
            }
        }
        /// <summary>
        /// The current source blend to use when rendering.
        /// </summary>
        public BlendOption OverrideSourceBlend {
            // The defaults of One, Zero and Add together reproduce plain opaque output: the source
            // is written as is and the destination is dropped.
            get {
                return overrideSourceBlend;
            }
            set {
                overrideSourceBlend = value;
            }
        }
        /// <summary>
        /// The next destination blend to use when rendering.
        /// </summary>
        public BlendOption OverrideDestinationBlend {
            get {
                return overrideDestinationBlend;
            }
            set {
                overrideDestinationBlend = value;
            }
        }
        /// <summary>
        /// This is Guid.Empty until a camera is assigned.
        /// </summary>
        public Guid InstigatingCameraGuid {
            get {
                return instigatingCameraGuid;
            }
            set {
                instigatingCameraGuid = value;
            }
        }
        public bool ForceTransparencyModulation {
            get {
                return forceTransparencyModulation;
            }
            set {
                forceTransparencyModulation = value;
            }
        }
        public bool ForceAlphaTest {
            get {
                return forceAlphaTest;
            }
            set {
                forceAlphaTest = value;
            }
        }
        /// <summary>
        /// Adds a clipping plane to the current drawing state.  This allows for per draw call clipping planes in the render block.
        /// NOTE: only up to 8 clipping planes can be set.
        /// </summary>
        /// <param name="plane">The plane to set</param>
        /// <param name="forcedEnabled">Prepend the plane as a forcibly enabled plane</param>
        public void AddClippingPlane(Plane plane, bool forcedEnabled) {
            // Non-forced planes go in at index numClippingPlanes, after every plane already
            // present. Forced planes are shifted to the front instead, so forced planes always
            // occupy indices 0 to numForcedClippingPlanes - 1. The array has 8 slots, so callers
            // must keep the total to 8 or fewer. A ninth add on either path indexes past the end
            // and throws IndexOutOfRangeException.
            if(!forcedEnabled)
                //append to end of clipping planes array
                clippingPlanes[numClippingPlanes] = plane;
            else
            {
                //enqueue one forced-enabled plane
                //prepend into array
                for (int i = numClippingPlanes; i >= 1; --i)
                    clippingPlanes[i] = clippingPlanes[i - 1];
                // The loop runs from the top index down so each slot is copied before it is
                // overwritten. For example, with [A, B] and a count of 2, forcing F gives [F, A,
                // B] with a count of 3 and a forced count of 1. Forcing G next gives [G, F, A, B],
                // so forced planes end up in reverse order of addition.
                clippingPlanes[0] = plane;
                //count the number of forced planes
                ++numForcedClippingPlanes;
            }
            
            //increment drawing state count
            ++numClippingPlanes;
        }
        /// <summary>
        /// Returns TRUE if the dataModel passed is on the Ignores list.
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        public bool IsIgnored(IPickable dataModel) {
            // This is a linear search that uses IPickable equality. Its cost grows with the list,
            // including any duplicates that AddIgnore lets in. Duplicates do not change the
            // result.
            return ignores.Contains(dataModel);
        }
        /// <summary>
        /// Adds a data model to the list of objects to ignore IPickable objects to our Ignores list.
        /// </summary>
        /// <param name="dataModel"></param>
        public void AddIgnore(IPickable dataModel) {
            //@NOTE To save time we're just calling List Add here.  This will allow us to add items to the Ignores collection
            //      multiple times.  This does not break the functionality, but it does mean that the collection might grow 
            //      larger than anticipated.
            this.ignores.Add(dataModel);
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose() {
            this.Dispose(true);
            // This follows the standard dispose pattern. A derived class that adds a finalizer
            // will not have it run once Dispose has been called.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            // A repeated Dispose call returns here, so disposing more than once is harmless.
            if (_disposed)
            {
                return;
            }

            // No resources are held, so disposal only records the flag. Setters and other methods
            // do not check it, and they keep working after Dispose.
            _disposed = true;
        }

        private bool _disposed = false;
        #endregion

        #region Utility Methods
        /// <summary>
        /// Copies all drawingState settings from the drawingState provided to the current state.
        /// Note that it is a shallow copy: the clipping plane array reference is shared, while the
        /// ignores list is refilled with the other state's entries.
        /// </summary>
        /// <param name="drawingState"></param>
        public void CopyFrom(IDrawingState drawingState) {
            // Reference-typed settings are copied by reference, so both states then point at the
            // same objects. This applies to the material override, texture set, pick target and
            // environment maps.
            worldMatrix = drawingState.WorldMatrix;
            shadowDepthPass = drawingState.ShadowDepthPass;
            shadowColorPass = drawingState.ShadowColorPass;
            shadowPassDistance = drawingState.ShadowPassDistance;
            slopeScaleDepthBias = drawingState.SlopeScaleDepthBias;
            shadowDepthBias = drawingState.DepthBias;
            allowTransparency = drawingState.AllowTransparency;
            allowWireframe = drawingState.AllowWireframe;
            objectSelectionColor = drawingState.ObjectSelectionColor;
            blockCulling = drawingState.BlockCulling;
            blockShaderSorting = drawingState.BlockShaderSorting;
            zBufferFunction = drawingState.ZBufferFunction;
            sceneObjectsOnly = drawingState.SceneObjectsOnly;
            showAllHiddenObjects = drawingState.ShowAllHiddenObjects;
            // The array reference is shared, not copied. A later AddClippingPlane on either state
            // writes into the same 8 slots. The copied count then only tells each state how many
            // of those slots it believes are filled.
            clippingPlanes = drawingState.ClippingPlanes;
            numClippingPlanes = drawingState.NumClippingPlanes;
            numForcedClippingPlanes = drawingState.NumForcedClippingPlanes;
            disableIBLLighting = drawingState.DisableIBLLighting;
            materialOverride = drawingState.MaterialOverride;
            texturesOverride = drawingState.MaterialOverrideTextureSet;
            // Clearing first makes this a replacement rather than a merge. Duplicate entries in
            // the source list are carried over as they are.
            ignores.Clear();
            ignores.AddRange(drawingState.Ignores);
            // The pick target may be null even when PickingPass is true, so copying a picking
            // state does not guarantee a target.
            pickTarget = drawingState.PickTarget;
            pickingPass = drawingState.PickingPass;
            environmentMapsOverride = drawingState.EnvironmentMapsOverride;
            enableBlendingOverrides = drawingState.EnableBlendingOverrides;
            overrideSourceBlend = drawingState.OverrideSourceBlend;
            overrideDestinationBlend = drawingState.OverrideDestinationBlend;
            overrideBlendOperation = drawingState.OverrideBlendOperation;
            forceAlphaTest = drawingState.ForceAlphaTest;
            forceTransparencyModulation = drawingState.ForceTransparencyModulation;
            instigatingCameraGuid = drawingState.InstigatingCameraGuid;
            includeInfiniteGroundPlaneInClippingPlanes = drawingState.IncludeInfiniteGroundPlaneInClippingPlanes;
        }
        #endregion
    }
}
