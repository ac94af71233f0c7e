/*
 * Builds the drawables for the strategy's current model set and scene on a drawing pass, and adds
 * optional debug bounding boxes and ground shadows. GenerateModelObjects and GeneratePropObjects
 * enter GenerateRenderListRecursive, which walks scene to props and model set to models. Each
 * model instance goes through SetupModelComplete, SetupPart, DoAddDrawable and
 * DoAddDrawableForMaterial, which resolve visibility, draw state, pick target, world matrix,
 * material, textures and baked lighting before adding to pass.DrawList. The shared documentContext
 * and projectHelpers are set only by the document-context-changed handler. Ground shadows, model
 * boxes and inventory-material textures therefore need that event to have fired first.
 */
namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    #region Using
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.DataModel.Project;
    using Daldarix.Common.DataModel.Base;
    using Daldarix.LorbeTra.Drawing.Pass;
    using Daldarix.LorbeTra.Drawing.Low;
    using Daldarix.LorbeTra.Drawing.Base;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Graphics.Material;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.Common.Asset.Direct3DWrapper;
    using Daldarix.LorbeTra.ProjectDrawing.Manage;
    using Daldarix.LorbeTra.Drawing.PassConstruction;
    using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.LorbeTra.Drawing.Manage;
    using Daldarix.Common.Interfaces.Framework;
    #endregion

    /// <summary>
    /// Holds no per-frame state of its own: every pass, strategy and exclusion list comes in as an
    /// argument, and only the document context and its helpers are kept between calls.
    /// </summary>
    public class ModelVisualization
    {
        #region Fields
        private readonly IToolKit toolkit = null;
        private readonly ITextureAssetStorage textureAssetStorage = null;
        private readonly IDeviceAdapterContext deviceAdapterContext = null;
        private readonly ITextOverlayData textOverlayData = null;
        /// <summary>
        /// Looked up by model, scene and background so one model gets the same shadow Guid, and so
        /// the same shadow map, across calls. Scene and background are passed as null at quality 1.
        /// </summary>
        private readonly ModelGroundShadowIDMapping modelGroundShadowIDMapping = null;
        private readonly SceneIDMapping sceneIDMapping = null;
        private readonly EnvironmentShadowPassGenerator environmentShadowPassGenerator = null;
        /// <summary>
        /// Yields the Guid that ties a model with local lighting to its own lighting and
        /// environment data. SetupPart and SetupModelForEnvironmentShadows both key on it.
        /// </summary>
        private readonly ModelSceneIDMapping modelSceneIDMapping = null;
        private readonly DecalUser decalUser = null;
        private readonly IProjectDocumentContextProvider documentContextProvider = null;
        private readonly MultiLayerMaterialResolver multiLayerMaterialResolver = null;
        /// <summary>
        /// Left null until the document context changes. DoAddDrawable reads it whenever a part has
        /// an inventory material.
        /// </summary>
        private IProjectHelpers projectHelpers = null;
        /// <summary>
        /// Left null until the document context changes. The ground-shadow and bounding-box methods
        /// call GetService on it.
        /// </summary>
        private IDocumentBaseContext documentContext = null;
        #endregion

        #region Constructor
        public ModelVisualization(
            IToolKit toolkit,
            IDeviceAdapterContext deviceAdapterContext,
            DecalUser decalUser,
            IProjectDocumentContextProvider documentContextProvider,
            MultiLayerMaterialResolver multiLayerMaterialResolver,
            ModelSceneIDMapping modelSceneIDMapping,
            EnvironmentShadowPassGenerator environmentShadowPassGenerator,
            SceneIDMapping sceneIDMapping,
            ModelGroundShadowIDMapping modelGroundShadowIDMapping,
            ITextOverlayData textOverlayData,
            ITextureAssetStorage textureAssetStorage)
        {
            this.toolkit = toolkit;
            this.textureAssetStorage = textureAssetStorage;
            this.textOverlayData = textOverlayData;
            this.modelGroundShadowIDMapping = modelGroundShadowIDMapping;
            this.sceneIDMapping = sceneIDMapping;
            this.environmentShadowPassGenerator = environmentShadowPassGenerator;
            this.modelSceneIDMapping = modelSceneIDMapping;
            this.multiLayerMaterialResolver = multiLayerMaterialResolver;
            this.documentContextProvider = documentContextProvider;
            this.decalUser = decalUser;
            this.deviceAdapterContext = deviceAdapterContext;

            // With no provider the handler is never attached, so documentContext and
            // projectHelpers stay null for the object's whole life.
            if (documentContextProvider != null)
                documentContextProvider.DocumentContextChanged += new System.EventHandler(documentContextProvider_DocumentContextChanged);
        }
        #endregion

        #region Private Method - DocumentContextChanged
        private void documentContextProvider_DocumentContextChanged(object sender, EventArgs e)
        {
            // The context must be stored before its service is fetched. Every later change
            // replaces both, so helpers always come from the latest document.
            this.documentContext = this.documentContextProvider.DocumentContext;
            this.projectHelpers = this.documentContext.GetService<IProjectHelpers>();
        }
        #endregion

        #region Public Methods
        public void GenerateModelObjects(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, IList<IBaseDataModel> exclusions)
        {
            // The guard tests CurrentWorld but passes CurrentModelSet. A null model set is then
            // dropped by the null check at the top of the recursion.
            if (drawingStrategy.SimpleCurrents != null && drawingStrategy.SimpleCurrents.CurrentWorld != null)
            {
                // The model set will be composited and displayed through the scene...OR if the user's selected the model set, it'll come around as a current set...
                GenerateRenderListRecursive(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentModelSet, exclusions);
            }

            // Runs after the model walk so the blue part boxes also cover the drawables just
            // added. It is limited to standard rendering, so shadow, reflection and environment
            // passes get no boxes.
            if (pass.DeviceContext.GlobalDrawingSettings.ShowPartBoundingBoxes && pass.DrawingPassType == DrawingPassTypes.StandardRendering)
            {
                BuildPartBoundingBoxesForAllDrawables(pass);
            }
        }
        #endregion

        #region public void GeneratePropObjects(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, IList<IBaseDataModel> exclusions)
        /// <summary>
        /// It's vital that this be called when ALL models and their drawable parts have been cleared AND re-added to their appropriate lists.
        /// </summary>
        public void GeneratePropObjects(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass, IList<IBaseDataModel> exclusions)
        {
            // Nothing is added without a current scene, not even models marked
            // ReflectInOtherModels.
            if (drawingStrategy.SimpleCurrents != null && drawingStrategy.SimpleCurrents.CurrentScene != null)
            {
                GenerateRenderListRecursive(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentScene, exclusions);

                if (drawingStrategy.SimpleCurrents.CurrentModelSet != null)
                {
                    // Each flagged model is sent straight to the recursion as a model instance,
                    // skipping the model-set checks. It gets its parts, and in standard passes its
                    // bounding box and ground shadow, on this prop path as well.
                    foreach (var modelInstance in drawingStrategy.SimpleCurrents.CurrentModelSet.Models.Where(x => x.ReflectInOtherModels))
                    {
                        GenerateRenderListRecursive(drawingStrategy, pass, modelInstance, exclusions);
                    }
                }
            }
        }
        #endregion

        #region Rendering Model

        #region private void GenerateRenderListRecursive(IProjectDrawingStrategy strategy, IDrawingPass pass, IBaseDataModel currentDataModel, IList<IBaseDataModel> exclusions)
        /// <summary>
        /// GenerateRenderListRecursive -- This function recursively generates all of the rendering objects for all of the scenes, land final set of props selected in the drawing strategy.
        /// </summary>
        /// <param name="strategy">The drawing strategy -- that contains the current scene, current prop, current camera, etc. that need to be rendered</param>
        /// <param name="pass">The rendering pass that will generate the drawable list</param>
        /// <param name="currentDataModel">The current data model we'll be generating the drawables from.
        /// 
        /// </param>
        private void GenerateRenderListRecursive(IProjectDrawingStrategy strategy, IDrawingPass pass, IBaseDataModel currentDataModel, IList<IBaseDataModel> exclusions)
        {
            // If the current data model is null, don't draw it's children.
            if (currentDataModel == null)
                return;

            // This is required to double check selection, and preserve 'active' state within the tree hierarchy.
            if (currentDataModel is ISceneDataModel && strategy.SimpleCurrents.CurrentScene != currentDataModel)
                return;

            // Like the scene check above: a model set that is not the strategy's current one draws
            // nothing, even when passed in directly.
            if (currentDataModel is IModelSetDataModel && strategy.SimpleCurrents.CurrentModelSet != currentDataModel)
                return;

            // Check to see if we should even draw this particular data model.
            if (exclusions != null && exclusions.Contains(currentDataModel))
                return;

            // Decals are set up before the set's models are walked. Because the exclusion check
            // comes first, an excluded model set gets neither decals nor models.
            if (currentDataModel is IModelSetDataModel)
            {
                this.decalUser.SetupDecalsInModelSet(strategy, pass, ((IModelSetDataModel)currentDataModel), exclusions);
            }

            // Pass the model on to the generator with the current working offset
            if (currentDataModel is IModelInstanceDataModel)
            {
                // Ends the walk: a model instance's parts are handled by SetupModelComplete, not
                // by more recursion.
                IModelInstanceDataModel modelNode = ((IModelInstanceDataModel)currentDataModel);
                SetupModelComplete(strategy, pass, modelNode, exclusions);

                // The box and the ground shadow below are not gated by CheckShouldModelBeDrawn.
                // They are added even when the model's parts were skipped as inactive or disabled.
                if (pass.DeviceContext.GlobalDrawingSettings.ShowModelBoundingBoxes && pass.DrawingPassType == DrawingPassTypes.StandardRendering)
                {
                    DisplayModelBoundingBox(pass, modelNode);
                }

                if (pass.DrawingPassType == DrawingPassTypes.StandardRendering)
                {
                    // Setup ground shadow on the model itself.
                    SetupModelEnvironmentGroundShadow(strategy, pass, modelNode);
                }
                return;
            }
            else if (currentDataModel is IModelSetDataModel)
            {
                // Each entry is cast to IModelInstanceDataModel in the foreach, so the recursion
                // sees every model-set member as a model instance.
                foreach (IModelInstanceDataModel modelInstance in ((IModelSetDataModel)currentDataModel).Models)
                {
                    GenerateRenderListRecursive(strategy, pass, modelInstance, exclusions);
                }
                return;
            }
            else if (currentDataModel is ISceneDataModel)
            {
                // A prop only yields drawables here if it is also a model instance, model set or
                // scene. Any other type falls through every branch of the recursion and adds
                // nothing.
                foreach (IPropInstanceDataModel modelInstance in ((ISceneDataModel)currentDataModel).Props)
                {
                    GenerateRenderListRecursive(strategy, pass, modelInstance, exclusions);
                }
                return;
            }
        }
        #endregion

        /// <summary>
        /// Combines background and model intensity. Example: background ShadowIntensity 0.8 with
        /// EnableGroundShadow on and model GroundShadowIntensity 0.5 gives 0.4. With ground shadow
        /// off the product is 0 and nothing is drawn. With no background the multiplier stays 1.
        /// </summary>
        public void SetupModelEnvironmentGroundShadow(IProjectDrawingStrategy strategy, IDrawingPass pass, IModelInstanceDataModel model)
        {
            float envShadowMul = 1.0f;
            if (strategy.SimpleCurrents.CurrentBackground != null)
                envShadowMul = strategy.SimpleCurrents.CurrentBackground.ShadowIntensity * (strategy.SimpleCurrents.CurrentBackground.EnableGroundShadow ? 1.0f : 0.0f);
            float shadowIntensity = envShadowMul * model.GroundShadowIntensity;

            // GroundShadowQuality -1 or lower turns the shadow off. Quality 0 draws a textured
            // quad. Quality 1 requests a shadow map keyed by the model alone, and quality 2 or
            // more keys it by scene and background as well.
            if (pass.DeviceContext.GlobalDrawingSettings.DrawModelShadowsOnGround && shadowIntensity > 0.0f && model.GroundShadowQuality > -1)
            {
                //Force use a fake ground shadow
                if (model.GroundShadowQuality == 0)
                {
                    DrawFalseGroundShadowTexture(model, pass);
                }
                else
                {
                    //If quality > 1, we will use the scene and background as the information source
                    ISceneDataModel scene = null;
                    IBackgroundDataModel background = null;
                    // At quality 1 scene and background stay null. One shadow Guid then serves the
                    // model whatever scene or background is current.
                    if (model.GroundShadowQuality > 1)
                    {
                        scene = strategy.SimpleCurrents.CurrentScene;
                        background = strategy.SimpleCurrents.CurrentBackground;
                    }

                    //Get the World XZ plane
                    var modelHelpers = documentContext.GetService<IModelHelpers>();
                    // The world-space box sets the area the shadow map must cover and is also
                    // handed to the shadow pass.
                    OrientedBox worldbox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(model);

                    //Create a Render Guid too
                    Guid shadowGuid = modelGroundShadowIDMapping.FindModelGroundShadowMappingID(model, scene, background);
                    // Reuses an existing Guid for this model, scene and background and creates one
                    // only on first use. The shadow map request thus keeps hitting the same entry.
                    if (shadowGuid == Guid.Empty)
                        shadowGuid = modelGroundShadowIDMapping.CreateModelGroundShadowMappingID(model, scene, background);

                    //Now request the render target NEEDED for the ground shadow, don't worry about huge sizes, it will be handled properly
                    RenderTarget target = environmentShadowPassGenerator.RequestShadowMap(pass.FrameContext, shadowGuid, worldbox,
                        model.GroundShadowQuality, deviceAdapterContext.DeviceContext);

                    // When no render target can be provided, no shadow pass is shown and the model
                    // has no ground shadow this frame.
                    if (target != null)
                    {
                        //All is good, so setup the model into the shadow pass
                        environmentShadowPassGenerator.ShowEnvironmentShadowPass(pass, shadowGuid, worldbox, shadowIntensity);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a green wireframe box around the model instance and three text labels giving its
        /// world size along each of the box's own axes.
        /// </summary>
        private void DisplayModelBoundingBox(IDrawingPass pass, IModelInstanceDataModel modelNode)
        {
            var modelHelpers = documentContext.GetService<IModelHelpers>();
            OrientedBox obbox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelNode);

            // Scales the line-cube mesh by the local box extents and moves it to the local box
            // center. Multiplying by obbox.matrix then takes it into world space, so rotated or
            // scaled models get a fitted box.
            Matrix34 dimensionsMatrix = Matrix34.Identity;
            dimensionsMatrix.a.X = obbox.aabb.max.X - obbox.aabb.min.X;
            dimensionsMatrix.b.Y = obbox.aabb.max.Y - obbox.aabb.min.Y;
            dimensionsMatrix.c.Z = obbox.aabb.max.Z - obbox.aabb.min.Z;
            dimensionsMatrix.d = obbox.aabb.GetCenter();

            var matrix = dimensionsMatrix * obbox.matrix;
            pass.DrawList.AddDrawable(toolkit.GreenMaterial, toolkit.LineCubeMesh, matrix);

            var cameraEye = pass.DrawingCamera.EyePoint;
            var corners = obbox.GetCorners();
            // The label anchors start from the corner nearest the camera, compared by squared
            // distance, so the labels sit on the edges facing the viewer.
            var closestPoint = corners.OrderBy((f) => Float3.Distance2(f, cameraEye)).First();
            var modelCenter = obbox.GetCenter();
            var offset = closestPoint - modelCenter;

            Float3 basisX = obbox.matrix.a.Normalize();
            Float3 basisY = obbox.matrix.b.Normalize();
            Float3 basisZ = obbox.matrix.c.Normalize();

            // Removing the X part of the center-to-corner offset gives the midpoint of the box
            // edge that runs along X through the nearest corner. The Y and Z lines do the same for
            // their axes.
            var textPointX = closestPoint - basisX * Float3.Dot(basisX, offset);
            var textPointY = closestPoint - basisY * Float3.Dot(basisY, offset);
            var textPointZ = closestPoint - basisZ * Float3.Dot(basisZ, offset);

            // Each label is the local extent times the axis length of the box matrix, the world
            // length. Example: local X extent 2 and axis a of length 1.5 prints "3". G3 keeps
            // three significant digits.
            textOverlayData.SetText(modelNode.Name + "_bbx", textPointX, new Color4((byte)25, (byte)255, (byte)25, (byte)255), ((obbox.aabb.max.x - obbox.aabb.min.x) * obbox.matrix.a.Magnitude()).ToString("G3"), 1);
            textOverlayData.SetText(modelNode.Name + "_bby", textPointY, new Color4((byte)25, (byte)255, (byte)25, (byte)255), ((obbox.aabb.max.y - obbox.aabb.min.y) * obbox.matrix.b.Magnitude()).ToString("G3"), 1);
            textOverlayData.SetText(modelNode.Name + "_bbz", textPointZ, new Color4((byte)25, (byte)255, (byte)25, (byte)255), ((obbox.aabb.max.z - obbox.aabb.min.z) * obbox.matrix.c.Magnitude()).ToString("G3"), 1);
        }

        /// <summary>
        /// Fakes a ground shadow with a transparent textured quad sized to the model's footprint
        /// and turned by its yaw. It takes no render target and no scene information.
        /// </summary>
        private void DrawFalseGroundShadowTexture(IModelInstanceDataModel model, IDrawingPass pass)
        {
            var modelHelpers = documentContext.GetService<IModelHelpers>();
            OrientedBox worldBox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(model);
            var worldAabb = worldBox.GetBoundingBox();

            var matrix = worldBox.matrix;
            Float3 pos, scale;
            float rotY, rotX, rotZ;
            // Only rotY, the rotation about the vertical axis, is used below. Position, scale and
            // the other two angles shape the quad only through the box corners.
            Matrix34.Decompose(matrix, out pos, out scale, out rotZ, out rotX, out rotY);

            float shadowScale = 1.0f;
            float shadowFactor = 1.0f;
            float worldScaleY = worldAabb.max.Y - worldAabb.min.Y;

            // A model whose box floats above Y = 0 gets a smaller, fainter shadow. Example: height
            // 2 and min.Y 1 give worldYFactor 1.5, shadowFactor about 1.53 and shadowScale
            // (1/1.5)^4, about 0.2. A box touching or below zero keeps both factors at 1.
            if (worldAabb.min.Y > 0)
            {
                var worldYFactor = (worldAabb.min.Y / worldScaleY) + 1.0f;
                shadowFactor = (float)Math.Pow(worldYFactor, 1.05f);
                shadowScale = (float)Math.Pow(1.0f / worldYFactor, 4.0f);
            }

            // Rotation about Y by rotY. Corners are taken relative to pos and turned by its
            // inverse, so the X and Z extents below are measured in the model's own yaw frame, not
            // the world axes.
            var rotMat = new Matrix34((float)Math.Cos(rotY), 0.0f, (float)-Math.Sin(rotY),
                0.0f, 1.0f, 0.0f,
                (float)Math.Sin(rotY), 0.0f, (float)Math.Cos(rotY),
                0.0f, 0.0f, 0.0f);
            var corners = worldBox.GetCorners();
            for (var i = 0; i < corners.Length; i++)
                corners[i] = Float3.Subtract(corners[i], pos);
            for (var i = 0; i < corners.Length; i++)
                corners[i] = rotMat.Invert().Transform(corners[i]);

            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minZ = float.MaxValue;
            float maxZ = float.MinValue;
            foreach (var corner in corners)
            {
                minX = Math.Min(minX, corner.X);
                maxX = Math.Max(maxX, corner.X);
                minZ = Math.Min(minZ, corner.Z);
                maxZ = Math.Max(maxZ, corner.Z);
            }
            // Width and length are the footprint of the box in that frame. They are then scaled by
            // GroundShadowScale and shrunk by shadowFactor.
            var width = (maxX - minX);
            var length = (maxZ - minZ);

            Matrix34 size = Matrix34.Identity;
            size.a.X = width * model.GroundShadowScale.X / shadowFactor;
            size.c.Z = length * model.GroundShadowScale.Y / shadowFactor;
            // Size is applied before rotation so the quad is stretched along the model's axes and
            // then turned to its yaw.
            Matrix34 shadowMatrix = Matrix34.Multiply(size, rotMat);
            shadowMatrix.d = worldBox.GetCenter();
            // The quad is centered under the box center but always set at height 0.02, whatever
            // the model's height.
            shadowMatrix.d.Y = 0.02f;

            TextureSet texSet = new TextureSet
            {
                TransparencyMap = toolkit.GroundShadowTex,
                TransparencyInfo = new TextureConstructionInfo
                {
                    TextureOperations = new TextureOperations(),
                    TextureSettings = new TextureSettings()
                },
            };

            // Inverts the shadow texture's transparency and amplifies it by the model's intensity
            // times shadowScale. The background multiplier from SetupModelEnvironmentGroundShadow
            // is not used on this path.
            texSet.TransparencyOperations.EnableInversion = true;
            texSet.TransparencyOperations.Amplification = model.GroundShadowIntensity * shadowScale;
            var textArgs = new TextureUsageSet();
            textArgs.InitializeFrom(texSet, deviceAdapterContext);

            DrawState dsGround = new DrawState();
            // Without depth writes the quad does not hide anything drawn after it. It is placed in
            // the system-first transparency sub-list.
            dsGround.EnableDepthWrite = false;

            pass.DrawList.AddDrawable(toolkit.ColorMaterial, toolkit.FlatSquare, shadowMatrix, null, textArgs, false, Guid.Empty, Guid.Empty, dsGround,
                DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.SystemFirst));
        }

        /// <summary>
        /// Public entry for drawing a single model or part instance outside the scene walk. No
        /// exclusions apply. Null returns quietly and any other type throws
        /// NotImplementedException.
        /// </summary>
        public void SetupModelComponents(IProjectDrawingStrategy strategy, IDrawingPass pass, IBaseDataModel componentDataModel)
        {
            if (componentDataModel == null) return;

            if (componentDataModel is IModelInstanceDataModel)
            {
                SetupModelComplete(strategy, pass, (IModelInstanceDataModel)componentDataModel, null);
                return;
            }
            else if (componentDataModel is IPartInstanceDataModel)
            {
                SetupModelPartInstance(strategy, pass, (IPartInstanceDataModel)componentDataModel, null);
                return;
            }

            throw new NotImplementedException(string.Concat("SetupModelComponents doesn't support '", componentDataModel.GetType(), "'."));
        }

        private void SetupModelComplete(IProjectDrawingStrategy strategy, IDrawingPass pass, IModelInstanceDataModel modelInstance, IList<IBaseDataModel> exclusions)
        {
            // Gates the whole model once. Each part is then checked again on its own in SetupPart.
            if (!CheckShouldModelBeDrawn(pass, modelInstance))
                return;

            foreach (var part in modelInstance.Parts)
            {
                SetupPart(strategy, pass, part, exclusions);
            }
        }

        private void SetupModelPartInstance(IProjectDrawingStrategy strategy, IDrawingPass pass, IPartInstanceDataModel partInstance, IList<IBaseDataModel> exclusions)
        {
            // A single part is drawn only if its owning model passes the model-level check. A part
            // with no model fails it.
            if (!CheckShouldModelBeDrawn(pass, partInstance.Model))
                return;
            SetupPart(strategy, pass, partInstance, exclusions);
        }

        /// <summary>
        /// With ShowAllHiddenObjects set, every non-null model passes. Otherwise a model needs
        /// Active and Enabled, and one marked ShowInEnvironmentPassesOnly passes only in
        /// environment-cube and reflection-map passes.
        /// </summary>
        private static bool CheckShouldModelBeDrawn(IDrawingPass pass, IModelInstanceDataModel modelInstance)
        {
            if (modelInstance == null)
                return false;

            if (!pass.DrawingState.ShowAllHiddenObjects)
            {
                if (!modelInstance.Active || !modelInstance.Enabled)
                    return false;
            }

            if (!pass.DrawingState.ShowAllHiddenObjects && modelInstance.ShowInEnvironmentPassesOnly && pass.DrawingPassType != DrawingPassTypes.EnvironmentMapCubeRender && pass.DrawingPassType != DrawingPassTypes.ReflectionMap)
                return false;

            return true;
        }

        /// <summary>
        /// Applies the part-level gates in order, merges draw state, picks the pickable and world
        /// matrix, and hands the part's mesh and material to DoAddDrawable.
        /// </summary>
        private void SetupPart(IProjectDrawingStrategy strategy, IDrawingPass pass, IPartInstanceDataModel partInstance, IList<IBaseDataModel> exclusions)
        {
            if (partInstance == null || partInstance.InventoryPart == null)
                return;

            //Not even part of the next frame data, we wont draw it if not enabled/active
            if (!partInstance.Active || !partInstance.Enabled || partInstance.Opacity <= 0.0f)
                return;

            IModelInstanceDataModel modelInstance = partInstance.Model;
            if (modelInstance == null)
                return;

            // Unlike the model-level check, this environment-only rule for parts is not lifted by
            // ShowAllHiddenObjects.
            if (partInstance.ShowInEnvironmentPassesOnly && pass.DrawingPassType != DrawingPassTypes.EnvironmentMapCubeRender && pass.DrawingPassType != DrawingPassTypes.ReflectionMap)
                return;

            //If showing all, override model and part opacity and active settings.
            float overrideOpacity = partInstance.OpacityResolved * (partInstance.Model != null ? partInstance.Model.Opacity : 1.0f);
            // Example: OpacityResolved 0.5 and model Opacity 0.8 give 0.4. Showing all hidden
            // objects skips the inventory-part active and enabled test and forces full opacity,
            // 1.0.
            if (!pass.DrawingState.ShowAllHiddenObjects)
            {
                if (!partInstance.InventoryPart.Active || !partInstance.InventoryPart.Enabled)
                    return;
            }
            else
            {
                overrideOpacity = 1.0f;
            }

            //We simply don't want to add this to a drawable list if it's effectively invisible
            if (overrideOpacity <= 0.0f)
                return;

            // A part is excluded if either its inventory part or the part instance itself is in
            // the list.
            if (exclusions != null && exclusions.Contains(partInstance.InventoryPart))
                return;

            if (exclusions != null && exclusions.Contains(partInstance))
                return;

            if (!pass.DrawingState.ShowAllHiddenObjects)
            {
                if (!partInstance.VisibleResolved)
                    return;
            }

            //Get the Draw State merged, need to handle opacity and selection overrides
            //	Model -> PartInstance -> ModelPart -> InventoryPart -> InventoryMaterial: It's all supported now
            ModelDrawState drawstate = new ModelDrawState();
            // Merge order matters: the inventory part's state goes in first and the model's
            // second, so the model's values win where both set them.
            if (partInstance.InventoryPart.ModelDrawState != null)
                drawstate.Incorporate(partInstance.InventoryPart.ModelDrawState);

            //Incorporate this after the inventory part, so it overrides the opacity of the inventory part
            if (modelInstance.ModelDrawState != null)
                drawstate.Incorporate(modelInstance.ModelDrawState);

            //Early GBuffer skip for normal, velocity, static, etc rendering
            if (!drawstate.CastShadows && pass.DrawingState.ShadowDepthPass)
                return;

            if (!drawstate.CastShadows && pass.DrawingState.ShadowDepthPass)
                return;

            // Billboards are kept out of shadow depth passes, just as parts whose merged state
            // does not cast shadows are.
            if (drawstate.Billboard && pass.DrawingState.ShadowDepthPass)
                return;

            if (drawstate.Billboard && pass.DrawingState.ShadowDepthPass)
                return;

            //Compute world matrix, we need to compute it differently for motion blur sub-rendering,
            //because motion blur is created by 8 different sub animated renderings...
            Matrix34 world = Matrix34.Identity;
            // With motion blur each sub-render passes its sample time, so the part is drawn where
            // it is at that moment. Otherwise the plain mesh world matrix is used.
            if (!strategy.EnableMotionBlur)
                world = partInstance.GetMeshWorldMatrix();
            else
                world = partInstance.GetMeshWorldMatrixWithMotionOffset(strategy.MotionBlurSampleTime);

            //Setup all the drawables!
            IPickable pickable = null;

            //There are FOUR pick levels, five when "Show Individual Materials" flag is set, and one when show instances as slaves too
            //	Model --> Instance
            //	Model --> Instance -> Part
            //	Model --> Instance -> InventoryPart
            //	Model --> Instance -> InventoryPart -> Material
            switch (pass.DrawingState.PickTarget)
            {
                // Whole-model picking: every part of the model carries the same model instance as
                // its pick data.
                case PickTarget.Model:
                    pickable = new ModelPickable { Data = modelInstance };
                    break;

                case PickTarget.PartInstance:
                case PickTarget.Part:
                case PickTarget.Instance:
                    pickable = new PartPickable { Data = partInstance };
                    break;

                // Picks the parent part when there is one. InventoryPart was already checked
                // non-null above, so only a missing Parent falls back to the part itself. The
                // as-cast yields null Data if the parent is not a part instance.
                case PickTarget.ParentPart:
                    if (partInstance.Parent == null || partInstance.InventoryPart == null)
                        pickable = new PartPickable { Data = partInstance };
                    else
                        pickable = new PartPickable { Data = partInstance.Parent as IPartInstanceDataModel };
                    break;

                case PickTarget.InventoryMaterial:
                    pickable = new InventoryMaterialPickable { Data = partInstance.Material };
                    break;

                // InventoryPart, InventoryModel and any value not listed leave pickable null, and
                // null is what goes to the draw list.
                case PickTarget.InventoryPart:
                    break;

                case PickTarget.InventoryModel:
                    break;
            }

            //Make sure we have a proper mesh to work with
            IMeshWrapper partMeshAsset = strategy.AssetAccessor.GetAsset(partInstance.InventoryPart) as IMeshWrapper;
            // An asset that is missing or is not a mesh wrapper makes the part silently skipped,
            // after all the gates above.
            if (partMeshAsset == null)
                return;

            //Part specific lighting setup..
            bool locallighting = false;
            Guid partGuid = Guid.Empty;
            Guid modellightingGuid = Guid.Empty;

            //Lighting and reflection on the mesh should both be after the drawabled clearing, just before "Draw Meshes" step.
            locallighting = modelInstance.LocalLightingAndReflection;
            // In shadow map generation and application passes the lighting Guid stays empty, while
            // locallighting is still passed on as true.
            if (locallighting && pass.DrawingPassType != DrawingPassTypes.ShadowMapGeneration && pass.DrawingPassType != DrawingPassTypes.ShadowMapApplication)
            {
                modellightingGuid = this.modelSceneIDMapping.FindModelSceneMappingID(modelInstance, strategy.SimpleCurrents.CurrentScene, strategy.SimpleCurrents.CurrentBackground);
                // Found or created per model, scene and background, so a model with local lighting
                // keeps one lighting Guid across frames.
                if (modellightingGuid == Guid.Empty)
                    modellightingGuid = this.modelSceneIDMapping.CreateModelSceneMappingID(modelInstance, strategy.SimpleCurrents.CurrentScene, strategy.SimpleCurrents.CurrentBackground);
            }

            //So we know what clicked came from WHAT
            partGuid = partInstance.Guid;

            //We have determined the model indeed should be rendered, and has a valid mesh
            DrawState drawstateFinal = new DrawState();
            // The final state starts from the merged model draw state. The opacity multiplier is
            // then set to the value worked out above.
            drawstateFinal.Incorporate(drawstate);
            drawstateFinal.OpacityMultiplier = overrideOpacity;
            DrawableBakeData bakeData = BuildBakeTextureData(strategy, partInstance);
            DoAddDrawable(strategy, pass, partInstance.Material, partMeshAsset, world, locallighting, pickable, partGuid, modellightingGuid, drawstateFinal, bakeData);
        }

        /// <summary>
        /// This method holds application of material that is common to all passes, material override, etc.
        /// </summary>
        private void DoAddDrawable(IProjectDrawingStrategy strategy, IDrawingPass pass,
            IInventoryMaterialDataModel inventoryMaterial, IMeshWrapper partMesh, Matrix34 position, bool locallighting,
            IPickable pickable, Guid partGuid, Guid modelLightingGuid,
            DrawState drawstate, DrawableBakeData bakeData)
        {
            // If a pass contains a specific material, use it, otherwise use the material provided from the caller
            UserMaterial material = null;
            // Material precedence is the pass's MaterialOverride, then the inventory material's
            // own material, then the toolkit default. The result is never null.
            if (inventoryMaterial != null)
                material = inventoryMaterial.Material;

            if (pass.DrawingState.MaterialOverride != null)
                material = pass.DrawingState.MaterialOverride;

            if (material == null)
                material = toolkit.DefaultMaterial;

            TextureSet textures = null;

            // Textures follow the same order: the pass's override set wins over the material's
            // set. Either may leave textures null.
            if (inventoryMaterial != null)
                textures = this.projectHelpers.GetTexturesFromMaterial(inventoryMaterial);

            if (pass.DrawingState.MaterialOverrideTextureSet != null)
                textures = pass.DrawingState.MaterialOverrideTextureSet;

            // Performance mode swaps in a flat ColorMaterial of the material's primary coloring
            // and clears the listed texture maps. The clearing writes into the TextureSet object
            // itself, which is the pass's own override set when one is given.
            if (pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
            {
                material = new ColorMaterial { Color = material.GetPrimaryColoring() };
                if (textures != null)
                {
                    textures.BumpMap = null;
                    textures.BumpInfo = new TextureConstructionInfo();
                    textures.DisplacementMap = null;
                    textures.DisplacementInfo = new TextureConstructionInfo();
                    textures.SpecularSurfaceMap = null;
                    textures.SpecularInfo = new TextureConstructionInfo();
                    textures.MetallicMap = null;
                    textures.MetallicInfo = new TextureConstructionInfo();
                    textures.RoughnessMap = null;
                    textures.RoughnessInfo = new TextureConstructionInfo();
                    textures.AnisotropicMap = null;
                    textures.AnisotropicInfo = new TextureConstructionInfo();
                    textures.AnisotropicRotationMap = null;
                    textures.AnisotropicRotationInfo = new TextureConstructionInfo();
                    textures.FlakeColorMap = null;
                    textures.FlakeColorInfo = new TextureConstructionInfo();
                    textures.FlakeCoverageMap = null;
                    textures.FlakeCoverageInfo = new TextureConstructionInfo();
                    textures.FlakeRoughnessMap = null;
                    textures.FlakeRoughnessInfo = new TextureConstructionInfo();
                    textures.FlakeSizeMap = null;
                    textures.FlakeSizeInfo = new TextureConstructionInfo();
                    textures.FlipFlopAmountMap = null;
                    textures.FlipFlopAmountInfo = new TextureConstructionInfo();
                    textures.FlipFlopColorMap = null;
                    textures.FlipFlopColorInfo = new TextureConstructionInfo();
                    textures.TransparencyMap = null;
                    textures.TransparencyInfo = new TextureConstructionInfo();
                    textures.ClearCoatMap = null;
                    textures.ClearCoatInfo = new TextureConstructionInfo();
                    textures.ClearCoatRoughnessMap = null;
                    textures.ClearCoatRoughnessInfo = new TextureConstructionInfo();
                    textures.ClearCoatNormalMap = null;
                    textures.ClearCoatNormalInfo = new TextureConstructionInfo();
                    textures.EmissiveMap = null;
                    textures.EmissiveMapInfo = new TextureConstructionInfo();
                    textures.SheenMap = null;
                    textures.SheenMapInfo = new TextureConstructionInfo();
                    textures.SheenRoughnessMap = null;
                    textures.SheenRoughnessMapInfo = new TextureConstructionInfo();
                    textures.SpecularAmountMap = null;
                    textures.SpecularAmountMapInfo = new TextureConstructionInfo();
                }
            }

            // The mesh, matrix, pickable, Guids, draw state and bake data pass through unchanged.
            // Only the material and textures were changed here.
            DoAddDrawableForMaterial(strategy, pass, material, partMesh, textures, drawstate, position, locallighting, pickable, partGuid, modelLightingGuid, bakeData);
        }

        /// <summary>
        /// This method accepts the now resolved material and resolved textureset, and submits them to the drawlist.
        /// </summary>
        private void DoAddDrawableForMaterial(IProjectDrawingStrategy strategy, IDrawingPass pass,
            UserMaterial material, IMeshWrapper partMesh, TextureSet textures, DrawState drawstate, Matrix34 position, bool locallighting,
            IPickable pickable, Guid partGuid, Guid modelLightingGuid, DrawableBakeData bakeData)
        {
            // Create a texture usage set
            TextureUsageSet texUsage = new TextureUsageSet();
            // The usage set is built before material resolution because a multi-layer material is
            // resolved against these textures.
            texUsage.InitializeFrom(textures, this.deviceAdapterContext);

            UserMaterial materialToUse = material;

            // Only MultiLayerRuntimeMaterial instances go through the resolver. Other materials
            // are drawn as given.
            if (material is MultiLayerRuntimeMaterial)
                materialToUse = this.multiLayerMaterialResolver.ResolveMultiLayerMaterial(strategy, pass, material, texUsage);

            // Add to drawable list
            pass.DrawList.AddDrawable(materialToUse, partMesh, position, pickable, texUsage, locallighting, modelLightingGuid, partGuid, drawstate, bakeData);
        }

        /// <summary>
        /// Builds the baked-lighting data for a part: an intensity plus the AO map and up to four
        /// SH maps. Each map is attached only if its asset resolves.
        /// </summary>
        private DrawableBakeData BuildBakeTextureData(IProjectDrawingStrategy strategy, IPartInstanceDataModel partInstance)
        {
            var currBakeData = new DrawableBakeData();

            // With no AO map no baked textures are attached, only the intensity. Example:
            // EnableBakedMaps off and intensity 0.7 give 0. Turned on, it gives 0.7.
            if (partInstance.BakedMapAO == null)
            {
                currBakeData.BakeIntensity = (partInstance.EnableBakedMaps ? 1.0f : 0.0f) * partInstance.BakedMapIntensity;
                return currBakeData;
            }

            // Zero or negative intensity, or baked maps turned off, also returns intensity only.
            // The SH maps are then ignored even if set.
            if (partInstance.BakedMapIntensity <= 0.0f || !partInstance.EnableBakedMaps)
            {
                currBakeData.BakeIntensity = (partInstance.EnableBakedMaps ? 1.0f : 0.0f) * partInstance.BakedMapIntensity;
                return currBakeData;
            }

            var textOps = new TextureOperations();
            // One operations object and one wrap-addressed, anisotropic sampler setting are shared
            // by the AO map and all four SH maps.
            var textSett = new TextureSettings
            {
                AddressU = TextureAddress.Wrap,
                AddressV = TextureAddress.Wrap,
                AddressW = TextureAddress.Wrap,
                Filter = TextureFilter.Anisotropic
            };

            currBakeData.BakeIntensity = partInstance.BakedMapIntensity;
            // The direct casts here and below throw InvalidCastException if an asset is not an
            // ITextureWrapper. A null result only skips that map.
            var texAO = (ITextureWrapper)strategy.AssetAccessor.GetAsset(partInstance.BakedMapAO);
            if (texAO != null)
            {
                currBakeData.BakedLightingAOMap = new AssetTextureWrapperUsage(textureAssetStorage);
                ((IAssetTextureWrapperUsage)currBakeData.BakedLightingAOMap).Initialize(texAO, textOps, textSett);
            }
            if (partInstance.BakedMapSH1 != null)
            {
                var tex = (ITextureWrapper)strategy.AssetAccessor.GetAsset(partInstance.BakedMapSH1);
                if (tex != null) { currBakeData.BakedLightingSH1Map = new AssetTextureWrapperUsage(textureAssetStorage); ((IAssetTextureWrapperUsage)currBakeData.BakedLightingSH1Map).Initialize(tex, textOps, textSett); }
            }
            if (partInstance.BakedMapSH2 != null)
            {
                var tex = (ITextureWrapper)strategy.AssetAccessor.GetAsset(partInstance.BakedMapSH2);
                if (tex != null) { currBakeData.BakedLightingSH2Map = new AssetTextureWrapperUsage(textureAssetStorage); ((IAssetTextureWrapperUsage)currBakeData.BakedLightingSH2Map).Initialize(tex, textOps, textSett); }
            }
            if (partInstance.BakedMapSH3 != null)
            {
                var tex = (ITextureWrapper)strategy.AssetAccessor.GetAsset(partInstance.BakedMapSH3);
                if (tex != null) { currBakeData.BakedLightingSH3Map = new AssetTextureWrapperUsage(textureAssetStorage); ((IAssetTextureWrapperUsage)currBakeData.BakedLightingSH3Map).Initialize(tex, textOps, textSett); }
            }
            if (partInstance.BakedMapSH4 != null)
            {
                var tex = (ITextureWrapper)strategy.AssetAccessor.GetAsset(partInstance.BakedMapSH4);
                if (tex != null) { currBakeData.BakedLightingSH4Map = new AssetTextureWrapperUsage(textureAssetStorage); ((IAssetTextureWrapperUsage)currBakeData.BakedLightingSH4Map).Initialize(tex, textOps, textSett); }
            }
            return currBakeData;
        }

        /// <summary>
        /// BuildPartBoundingBoxesForAllDrawables -- Build bounding boxes for all of the drawables.
        /// </summary>
        private void BuildPartBoundingBoxesForAllDrawables(IDrawingPass pass)
        {
            // Drawables are gathered first and boxes added afterwards, so the draw lists are not
            // added to while they are being enumerated. The new box drawables are also not boxed
            // themselves.
            var aggregate = new List<IDrawable>();
            foreach (var dsub in pass.DrawList.Lists)
            {
                // Screen-space sub-lists are skipped. Their drawables have no world placement for
                // a box to follow.
                if (!dsub.SubListCategory.ScreenSpaceDrawing)
                    foreach (var ents in dsub.DrawableList)
                        aggregate.AddRange(ents.Drawables);
            }

            foreach (var curr in aggregate)
            {
                // Same box construction as DisplayModelBoundingBox, using each drawable's
                // transformed bounding box, drawn in blue.
                var currBox = curr.TransformedBoundingBox;
                var dimensionsMatrix = Matrix34.Identity;
                dimensionsMatrix.a.X = currBox.aabb.max.X - currBox.aabb.min.X;
                dimensionsMatrix.b.Y = currBox.aabb.max.Y - currBox.aabb.min.Y;
                dimensionsMatrix.c.Z = currBox.aabb.max.Z - currBox.aabb.min.Z;
                dimensionsMatrix.d = currBox.aabb.GetCenter();
                var matrix = dimensionsMatrix * currBox.matrix;
                pass.DrawList.AddDrawable(toolkit.BlueMaterial, toolkit.LineCubeMesh, matrix);
            }
        }


        /// <summary>
        /// Sets the pass's lighting scene and submits the shadow-casting parts of one model into
        /// the environment shadow pass for the given shadow Guid.
        /// </summary>
        public void SetupModelForEnvironmentShadows(IProjectDrawingStrategy strategy, IDrawingPass pass, IModelInstanceDataModel modelInstance, Guid shadowGuid)
        {
            Guid sceneGuid;
            // Without local lighting the world scene Guid is used, otherwise the model's own. Both
            // are only looked up, not created, so a missing mapping leaves whatever value the
            // lookup returns.
            if (!modelInstance.LocalLightingAndReflection)
            {
                //Set environment to world environment
                sceneGuid = sceneIDMapping.FindSceneMappingID(strategy.SimpleCurrents.CurrentScene, strategy.SimpleCurrents.CurrentBackground);
                pass.DrawingLighting.SceneGuid = sceneGuid;
            }
            else
            {
                //Set environment to model environment
                sceneGuid = modelSceneIDMapping.FindModelSceneMappingID(modelInstance, strategy.SimpleCurrents.CurrentScene, strategy.SimpleCurrents.CurrentBackground);
                pass.DrawingLighting.SceneGuid = sceneGuid;
            }

            foreach (var part in modelInstance.Parts)
            {
                // Only CastsGroundShadows and a resolvable mesh decide here. No active, enabled,
                // opacity or exclusion checks are applied to these parts.
                if (part.CastsGroundShadows)
                {
                    IMeshWrapper partMeshAsset = strategy.AssetAccessor.GetAsset(part.InventoryPart) as IMeshWrapper;
                    if (partMeshAsset != null)
                    {
                        environmentShadowPassGenerator.SetupModelWithinEnvironmentShadowPass(pass, partMeshAsset, part.GetMeshWorldMatrix(), modelInstance.LocalLightingAndReflection, sceneGuid, shadowGuid);
                    }
                }
            }
        }
        #endregion
    }
}
