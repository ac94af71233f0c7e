/*
 * Renders small square previews of inventory materials by applying each material to a procedurally
 * generated sphere in a persistent Neuray scene. The scene is built lazily by ConstructScene on
 * the first RenderThumbnail call: it declares the mesh, camera, groups, options and scene, then
 * creates the renderer and render target. Each later call opens a transaction on that scene, maps
 * the material, attaches it to the sphere instance, sets an environment, commits and hands off to
 * DoRenderThumbnail. Three flags record what the scene already holds, and ShutdownScene clears
 * them so the next call rebuilds everything.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using RenderTargetOptions = Daldarix.Common.Interfaces.Raytrace.RenderTargetOptions;

namespace Daldarix.Raytrace.Neuray.Viewer.Thumbnail
{
    public class MaterialThumbnailRenderer : ThumbnailRenderer, IThumbnailRenderer
    {
        private readonly IImageManager imageManager;
        private readonly ObjectPanarchy.Panarchy.IContext context;

        /// <summary>
        /// The default environment image, texture and function are built once from an embedded
        /// resource. ShutdownScene keeps them, so a rebuilt scene redeclares these cached objects
        /// without reloading the file.
        /// </summary>
        private Image defaultEnvironmentImage;
        private Texture defaultEnvironmentTexture;
        private Function defaultEnvironmentShader;

        /// <summary>
        /// materialSceneCreated guards ConstructScene. physicalSkyShaderCreated chooses
        /// DeclareShader or ModifyShader for the sky. defaultEnvironmentDeclared stops the default
        /// environment names from being declared twice in one scene.
        /// </summary>
        private bool materialSceneCreated;
        private bool physicalSkyShaderCreated;
        private bool defaultEnvironmentDeclared;

        /// <summary>
        /// Used for both the camera resolution and the render target size, so thumbnails are 128 by
        /// 128 pixels.
        /// </summary>
        private const int THUMBNAIL_RESOLUTION = 128;

        public MaterialThumbnailRenderer(INeurayProvider neurayProvider, ICurrentViewportContextProvider currentViewportContextProvider, IUniqueNamer uniqueNamer, ObjectPanarchy.Panarchy.IContext context, IImageManager imageManager)
            : base(neurayProvider, currentViewportContextProvider, uniqueNamer)
        {
            this.context = context;
            this.imageManager = imageManager;
        }

        /// <summary>
        /// Returns null, without touching the scene, for models that are not inventory materials or
        /// when Neuray is not yet initialized.
        /// </summary>
        public BitmapSource RenderThumbnail(IBaseDataModel dataModel, bool allowMapperCreation)
        {
            if (!(dataModel is IInventoryMaterialDataModel))
            {
                return null;
            }

            if (!neurayProvider.IsInitialized)
            {
                return null;
            }

            var api = neurayProvider.Neuray;

            // The scene is built on first use only. The flag is cleared only by ShutdownScene,
            // which makes the next call build it again.
            if (!materialSceneCreated)
            {
                materialSceneCreated = true;
                ConstructScene();
            }

            using (var transaction = api.CreateTransaction(sceneName))
            {
                // The updater is fetched from the context on every call and kept in the inherited
                // field. It is given this call's transaction, so the mapped material is written
                // into the thumbnail scene, and its MaterialName is used just below.
                materialUpdater = context.Get<IMaterialMapUpdater>();
                materialUpdater.Initialize((IInventoryMaterialDataModel)dataModel, null, false, transaction, false, false);

                // Replaces the sphere instance declared in ConstructScene with one that still
                // attaches the sphere mesh and whose material attribute refers to the newly mapped
                // material.
                var objectInstance = new Instance { Attached = this.objectName };
                objectInstance.AssignAttribute("material", new Ref { Reference = materialUpdater.MaterialName });
                transaction.ModifyInstance(this.objectInstanceName, objectInstance);

                var environmentMapper = this.FindCurrentEnvironmentMapper();

                // With ProRender the options change only when an environment mapper exists.
                // Without it, a built-in default environment is used as a fallback.
                if (this.neurayProvider.EnableProRender)
                {
                    var options = new Options();
                    if (environmentMapper != null)
                    {
                        var environmentMapperImp = environmentMapper as EnvironmentMapper;
                        // When the mapper's active environment is its physical sky, a fresh sky
                        // shader is written under the mapper's shader name. It is declared on the
                        // first pass and modified on later passes, as tracked by
                        // physicalSkyShaderCreated.
                        if (environmentMapperImp != null && environmentMapperImp.ActiveEnvironmentShader == environmentMapperImp.PhysicalSkyShader)
                        {
                            var physicalSkyShader = environmentMapperImp.CreatePhysicalSkyShader();
                            if (this.physicalSkyShaderCreated)
                            {
                                transaction.ModifyShader(environmentMapperImp.PhysicalSkyShader, physicalSkyShader);
                            }
                            else
                            {
                                transaction.DeclareShader(environmentMapperImp.PhysicalSkyShader, physicalSkyShader);
                            }

                            this.physicalSkyShaderCreated = true;
                        }
                        else
                        {
                            // For any other environment, the mapper's image is passed as the HDRI
                            // when a texture mapper exists, and env_changed is set with it.
                            var textureMapper = environmentMapper.TextureMapper;
                            if (textureMapper != null)
                            {
                                options.AssignAttribute("env_hdri", new Ref { Reference = textureMapper.ImageName });
                                options.AssignAttribute("env_changed", true);
                            }
                        }
                        // Both sub-cases end by pointing environment_function at the mapper's
                        // active shader. This path writes with ModifyOptions, while the
                        // non-ProRender path uses ModifyAttributes.
                        options.AssignAttribute("environment_function", new Ref { Reference = environmentMapper.ActiveEnvironmentShader });
                        transaction.ModifyOptions(this.optionsName, options);
                    }
                }
                else
                {
                    var options = new Options();
                    if (environmentMapper != null)
                    {
                        options.AssignAttribute("environment_function", new Ref { Reference = environmentMapper.ActiveEnvironmentShader });
                        transaction.ModifyAttributes(this.optionsName, options);
                    }
                    else
                    {
                        // The default environment is loaded once per renderer. The embedded DDS
                        // from the assembly containing DeviceManager is written to x.dds in the
                        // temp folder, replacing any existing file, because LoadImage is given a
                        // file path. The loaded image is then converted by
                        // TextureMapper.BuildImage.
                        if (defaultEnvironmentImage == null)
                        {
                            var assembly = System.Reflection.Assembly.GetAssembly(typeof(DeviceManager));
                            using (Stream stream = assembly.GetManifestResourceStream("Daldarix.LorbeTra.Drawing.Resources.Environments.PaletteEnv_base.dds"))
                            {
                                var envFile = Path.Combine(Daldarix.Common.Base.PathSettings.FolderPaths.TempViz, "x.dds");
                                if (File.Exists(envFile))
                                {
                                    File.Delete(envFile);
                                }

                                StreamOperations.WriteStreamToFile(stream, envFile);
                                var image = imageManager.LoadImage(envFile, new DummyProgressState());
                                defaultEnvironmentImage = TextureMapper.BuildImage(image, false, false);
                                // The texture refers to its image by the name declared below as
                                // DefaultEnvironmentImage. Likewise, the function's tex attribute
                                // must match DefaultEnvironmentTexture, so these strings have to
                                // change together.
                                defaultEnvironmentTexture = new Texture { Image = "DefaultEnvironmentImage" };
                            }

                            // A spherical environment lookup with unit intensity and gamma and no
                            // rotation.
                            defaultEnvironmentShader = new Function { FunctionDecl = "mdl::base::environment_spherical(texture_2d)" };
                            defaultEnvironmentShader.AssignAttribute("tex", new Ref { Reference = "DefaultEnvironmentTexture" });
                            defaultEnvironmentShader.AssignAttribute("intensity", 1.0f);
                            defaultEnvironmentShader.AssignAttribute("radius", 5.0f);
                            defaultEnvironmentShader.AssignAttribute("imageheight", 2.0f);
                            defaultEnvironmentShader.AssignAttribute("gamma", 1.0f);
                            defaultEnvironmentShader.AssignAttribute("rotation", 0.0f);
                        }
                        // These declarations run once per scene, using the cached objects.
                        if (!this.defaultEnvironmentDeclared)
                        {
                            transaction.DeclareImage("DefaultEnvironmentImage", defaultEnvironmentImage);
                            transaction.DeclareTexture("DefaultEnvironmentTexture", defaultEnvironmentTexture);
                            transaction.DeclareShader("DefaultEnvironmentShader", defaultEnvironmentShader);
                            this.defaultEnvironmentDeclared = true;
                        }
                        // Points the options at the default shader by the same name it was
                        // declared under.
                        options.AssignAttribute("environment_function", new Ref { Reference = "DefaultEnvironmentShader" });
                    }
                    transaction.ModifyAttributes(this.optionsName, options);
                }

                // Sends the scene record again with the same camera instance, options and root
                // group names that ConstructScene declared.
                var scene = new Scene { CameraInstance = this.cameraInstanceName, Options = this.optionsName, RootGroup = this.rootGroupName };

                transaction.ModifyScene(this.sceneName, scene);

                transaction.Commit();
            }

            // The transaction is committed before rendering; rendering takes place after it has
            // been disposed.
            return this.DoRenderThumbnail();
        }

        /// <summary>
        /// Declares a unit-radius sphere at the origin and a camera on a polar orbit of distance 4
        /// around it. It then declares the group hierarchy and quick-preview render options,
        /// commits, and only afterwards creates the renderer and render target for the committed
        /// scene.
        /// </summary>
        public override void ConstructScene()
        {
            // Camera placement
            var cameraTransform = Matrix34.PolarCamera(Float3.Origin, 4.0f, 0.1f, 0.3f, (float)Math.PI);
            // 30 degrees, which is about 0.5236 radians.
            const float fovY = 30.0f * (float)Math.PI / 180 /* in rad */;
            // This projection uses 0.75 × 0.5236 ≈ 0.393 rad (22.5°) with aspect 1, near 0 and far
            // 100. It only drives UV generation; the Neuray camera's own field of view comes from
            // fovY at the focal length below.
            var projectionMatrix = Matrix44.PerspectiveFov(fovY * 0.75f, 1.0f, 0.0f, 100.0f);
            var mesh = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Sphere, new ProceduralSphereData(1.0f));

            Matrix34 cameraViewMatrix = cameraTransform;
            cameraViewMatrix.b *= -1.0f;
            // The inverted, b-negated camera matrix times the projection gives a perspective
            // mapping. The sphere's texture coordinates are projected through it.
            TextureCoordinateMappingPerspective textureMapping = new TextureCoordinateMappingPerspective(cameraViewMatrix.Invert().ToMatrix44() * projectionMatrix);

            MeshOperator.BuildTextureCoordinates(mesh, textureMapping);

            var api = neurayProvider.Neuray;
            using (var transaction = api.CreateTransaction(this.sceneName))
            {
                var triangleMesh = new Daldarix.Common.Interfaces.Raytrace.Data.TriangleMesh();
                triangleMesh.Faces = mesh.Faces;
                triangleMesh.Vertices = mesh.Vertices;
                triangleMesh.Normals = mesh.Normals;
                // Only the first texture coordinate set's Tex2 values become the mesh UVs.
                triangleMesh.UVs = mesh.TextureCoordinates[0].Tex2;
                transaction.DeclareTriangleMesh(this.objectName, triangleMesh);

                Instance objectInstance = new Instance();
                objectInstance.Attached = this.objectName;
                transaction.DeclareInstance(this.objectInstanceName, objectInstance);

                var instanceTransform = new InstanceTransform();
                // An identity transform leaves the sphere at the origin, which is the point the
                // polar camera targets.
                instanceTransform.Transform = Matrix34.Identity;
                transaction.SetInstanceTransform(this.objectInstanceName, instanceTransform);

                var camera = new Camera();
                camera.BackplateLensEffectsEnabled = false;
                camera.BackplateTonemappingEnabled = false;
                camera.Aperture = 0.024f;
                camera.Aspect = 1.0f;
                // 0.012 / tan(15°) ≈ 0.012 / 0.2679 ≈ 0.0448. Half the 0.024 aperture over this
                // focal length gives tan(15°) again, so the vertical field of view is the full 30
                // degrees.
                camera.FocalLength = 0.012f / (float)Math.Tan(fovY / 2.0f);
                camera.Orthographic = false;
                camera.ResolutionX = THUMBNAIL_RESOLUTION;
                camera.ResolutionY = THUMBNAIL_RESOLUTION;

                // Photographic tonemapping with gamma 2.2, ISO 100, f-number 1 and shutter 1, and
                // with no vignetting or black crushing.
                camera.AssignAttribute("mip_whitepoint", Color3F.White);
                camera.AssignAttribute("mip_vignetting", 0.0f);
                camera.AssignAttribute("mip_crush_blacks", 0.0f);
                camera.AssignAttribute("mip_burn_highlights", 1.0f);
                camera.AssignAttribute("mip_saturation", 1.0f);
                camera.AssignAttribute("mip_gamma", 2.2f);
                camera.AssignAttribute("mip_cm2_factor", 1.0f);
                camera.AssignAttribute("mip_film_iso", 100.0f);
                camera.AssignAttribute("mip_camera_shutter", 1.0f);
                camera.AssignAttribute("mip_f_number", 1.0f);
                camera.AssignAttribute("tm_tonemapper", "mia_exposure_photographic");
                camera.AssignAttribute("iray_internal_tonemapper", true);

                transaction.DeclareCamera(this.cameraName, camera);

                var cameraInstance = new Instance();
                cameraInstance.Attached = this.cameraName;
                transaction.DeclareInstance(this.cameraInstanceName, cameraInstance);
                var cameraInstanceTransform = new InstanceTransform();
                cameraInstanceTransform.Transform = cameraTransform;
                transaction.SetInstanceTransform(this.cameraInstanceName, cameraInstanceTransform);

                // The hierarchy is root group, then object group, then sphere instance, with the
                // camera instance attached directly to the root.
                Group objectGroup = new Group();
                objectGroup.Attached.Add(this.objectInstanceName);
                transaction.DeclareGroup(this.groupName, objectGroup);

                Group rootGroup = new Group();
                rootGroup.Attached.Add(this.groupName);
                rootGroup.Attached.Add(this.cameraInstanceName);
                rootGroup.AssignAttribute("visible", true);
                transaction.DeclareGroup(this.rootGroupName, rootGroup);

                var options = new Options();

                // Settings for a fast preview: a 64 by 32 environment resolution, at most 20
                // progressive samples, a max time of 2, and the denoiser starting at iteration 20.
                options.AssignAttribute("iray_environment_resolution_x", 64);
                options.AssignAttribute("iray_environment_resolution_y", 32);
                options.AssignAttribute("progressive_rendering_max_samples", 20);
                options.AssignAttribute("progressive_rendering_max_time", 2);
                options.AssignAttribute("post_denoiser_available", true);
                options.AssignAttribute("post_denoiser_enabled", true);
                options.AssignAttribute("post_denoiser_start_iteration", 20);
                options.AssignAttribute("filter", 2);
                options.AssignAttribute("radius", 1.5f);
                options.AssignAttribute("matte_area_lights_visible", true);
                options.AssignAttribute("force_builtin_bump_linear_gamma", true);

                transaction.DeclareOptions(this.optionsName, options);

                var scene = new Scene { CameraInstance = this.cameraInstanceName, Options = this.optionsName, RootGroup = this.rootGroupName };

                transaction.DeclareScene(this.sceneName, scene);

                transaction.Commit();
            }

            // Created after the commit, so the renderer and target refer to a scene that already
            // exists.
            this.sceneRenderer = api.CreateRenderer(this.sceneName, api.Name, true, this.sceneName);

            this.renderTarget = api.CreateRenderTarget(RenderTargetOptions.Default, this.sceneName);
            // Matches the camera resolution declared above.
            this.renderTarget.SetSize(THUMBNAIL_RESOLUTION, THUMBNAIL_RESOLUTION);
        }

        /// <summary>
        /// Runs the base teardown, then clears all three flags. The next RenderThumbnail then
        /// rebuilds the scene and declares the sky shader and default environment again, while the
        /// cached default environment objects are kept.
        /// </summary>
        protected override void ShutdownScene()
        {
            base.ShutdownScene();
            this.materialSceneCreated = false;
            this.physicalSkyShaderCreated = false;
            this.defaultEnvironmentDeclared = false;
        }
    }
}
