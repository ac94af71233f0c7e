/*
 * Renders a thumbnail of a light's IES profile through neuray by lighting a flat plane with a
 * point light that uses the profile. The first call to RenderThumbnail builds the whole scene
 * through ConstructScene: plane, camera, light, groups, options, renderer and render target. Later
 * calls reuse that scene. Each call opens a transaction, gives the plane the material updater's
 * material, redeclares the light for the current light data model, updates the scene and commits,
 * then leaves the image to DoRenderThumbnail. ShutdownScene clears the built flag so the next call
 * rebuilds everything. lightDataModel is shared state and must be set before ConstructScene runs.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using System;
using System.Windows.Media.Imaging;
using Ref = Daldarix.Common.Interfaces.Raytrace.Data.Ref;

namespace Daldarix.Raytrace.Neuray.Viewer.Thumbnail {
    /// <summary>
    /// Generates renderings from neuray for thumbnail views
    /// </summary>
    public class IesProfileThumbnailRenderer : ThumbnailRenderer, IThumbnailRenderer {
        /// <summary>
        /// Resolves the IMaterialMapUpdater anew on every render.
        /// </summary>
        private readonly IContext context;
        /// <summary>
        /// Sets both the camera's square resolution and the render target size, so the thumbnail is
        /// 128 by 128 pixels.
        /// </summary>
        private const int THUMBNAIL_RESOLUTION = 128;
        /// <summary>
        /// Cast to ProjectAssetAccessor to find the asset store directory that holds the .ies
        /// files.
        /// </summary>
        private readonly IAssetAccessor assetAccessor;

        /// <summary>
        /// True once the scene has been declared. RenderThumbnail sets it, and ShutdownScene clears
        /// it.
        /// </summary>
        private bool lightSceneCreated;
        /// <summary>
        /// These four element names are fixed for the object's lifetime. ConstructScene declares
        /// these elements under them, and each later CreateLightForThumbnail call redeclares or
        /// modifies the same elements.
        /// </summary>
        private string lightShaderName;
        private string lightLightName;
        private string lightInstanceName;
        private string lightProfileName;
        /// <summary>
        /// The light passed to the latest RenderThumbnail call. ConstructScene and
        /// CreateLightForThumbnail read its asset GUID and intensity.
        /// </summary>
        private ILightDataModel lightDataModel;

        public IesProfileThumbnailRenderer(INeurayProvider neurayProvider, ICurrentViewportContextProvider currentViewportContextProvider, 
            IUniqueNamer uniqueNamer, IContext context, IAssetAccessor assetAccessor) 
            : base(neurayProvider, currentViewportContextProvider, uniqueNamer) {
            this.context = context;
            this.assetAccessor = assetAccessor;
            // Names come from the unique namer, so the light elements get their own names rather
            // than the bare base strings.
            lightShaderName = uniqueNamer.MakeUnique("lightthumbnail_shader");
            lightLightName = uniqueNamer.MakeUnique("lightthumbnail_light");
            lightInstanceName = uniqueNamer.MakeUnique("lightthumbnail_lightinstance");
            lightProfileName = uniqueNamer.MakeUnique("lightthumbnail_lightprofile");
        }

        /// <summary>
        /// Render a thumbnail of the light profile of a given light.
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        public BitmapSource RenderThumbnail(IBaseDataModel dataModel, bool allowMapperCreation) {
            // Returns null, with no state changed, for a model that is not a light or while neuray
            // is not initialized.
            if (!(dataModel is ILightDataModel)) {
                return null;
            }
            if (!neurayProvider.IsInitialized) {
                return null;
            }

            // Stored before ConstructScene is called, because that method reads the light's asset
            // and intensity.
            lightDataModel = (ILightDataModel)dataModel;

            Common.Interfaces.Neuray.INeurayApi neuray = neurayProvider.Neuray;

            // The flag is set before construction, so the scene is only declared on the first call
            // after creation or shutdown.
            if (!lightSceneCreated) {
                lightSceneCreated = true;
                ConstructScene();
            }

            // Opens a transaction on the scene that ConstructScene declared under sceneName.
            using (Common.Interfaces.Neuray.ITransactionApi trans = neuray.CreateTransaction(sceneName)) {
                // The updater is set up for IES thumbnails with displacement and distilling off.
                // Its MaterialName is then used as the plane's material.
                materialUpdater = context.Get<IMaterialMapUpdater>();
                materialUpdater.Initialize(null, null, enableDisplacement: false, transaction: trans, forIesThumb: true, forDistill: false);

                // A fresh instance replaces the plane instance from ConstructScene. It stays
                // attached to the plane mesh but now carries a material attribute.
                Instance objectInstance = new Instance {
                    Attached = objectName
                };
                objectInstance.AssignAttribute("material", new Ref { Reference = materialUpdater.MaterialName });

                trans.ModifyInstance(objectInstanceName, objectInstance);

                // Declares the profile, shader and light again for the current lightDataModel. On
                // the first call this repeats what ConstructScene has just declared.
                CreateLightForThumbnail(trans);

                // Uses the same camera, options and root group references as in ConstructScene,
                // modified inside this transaction.
                Scene scene = new Scene {
                    CameraInstance = cameraInstanceName,
                    Options = optionsName,
                    RootGroup = rootGroupName
                };

                trans.ModifyScene(sceneName, scene);

                // Commits before rendering so that DoRenderThumbnail, from the base class, works
                // on the updated scene.
                trans.Commit();
            }

            // The transaction is disposed by now, so the render happens outside it.
            return DoRenderThumbnail();
        }

        /// <summary>
        /// Construct a scene containing the object, camera, light and background
        /// </summary>
        public override void ConstructScene() {
            // The camera sits 2.5 units along +Z, looks at the origin with Y up, and faces the
            // plane that lies in z = 0.
            Matrix34 cameraMatrix = Matrix34.LookAt(new Float3(0, 0, 2.5f), new Float3(), Float3.YAxis);

            // procedural plane
            var proceduralData = new ProceduralMeshHandle(ProceduralMeshType.Plane, new ProceduralPlaneData(Common.Base.GeometryMath.Plane.FromNormalAndPoint(Float3.ZAxis, Float3.Origin), new Float2(-1, 1), 1));
            // The plane is built from a +Z normal through the origin. Its first texture coordinate
            // set later becomes the mesh UVs.
            IMesh planeMesh = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Plane, proceduralData.ProceduralMeshData);

            Common.Interfaces.Neuray.INeurayApi neuray = neurayProvider.Neuray;

            using (Common.Interfaces.Neuray.ITransactionApi trans = neuray.CreateTransaction(sceneName)) {
                // create object
                TriangleMesh dataTriangleMesh = new TriangleMesh {
                    Faces = planeMesh.Faces,
                    Vertices = planeMesh.Vertices,
                    Normals = planeMesh.Normals,
                    UVs = planeMesh.TextureCoordinates[0].Tex2
                };
                // The plane mesh is declared under the base class's objectName, and the object
                // instance below attaches to it.
                trans.DeclareTriangleMesh(objectName, dataTriangleMesh);

                Instance objectInstance = new Instance {
                    Attached = objectName
                };
                // An identity transform keeps the plane at the origin, in front of the camera.
                trans.DeclareInstance(objectInstanceName, objectInstance);

                InstanceTransform objectTransform = new InstanceTransform {
                    Transform = Matrix34.Identity
                };
                trans.SetInstanceTransform(objectInstanceName, objectTransform);

                // camera, instance and transform
                Camera camera = new Camera {
                    BackplateLensEffectsEnabled = false,
                    BackplateTonemappingEnabled = false,
                    Aperture = 0.024f,
                    Aspect = 1,
                    FocalLength = 0.035f,
                    Orthographic = false,
                    ResolutionX = THUMBNAIL_RESOLUTION,
                    ResolutionY = THUMBNAIL_RESOLUTION
                };
                // These mip_ attributes feed the photographic tonemapper named in tm_tonemapper.
                // Examples are a white whitepoint, gamma 2.2, ISO 100, and shutter and f-number of
                // 1.
                camera.AssignAttribute("mip_whitepoint", Common.Base.Types.Color3F.White);
                camera.AssignAttribute("mip_vignetting", 0f);
                camera.AssignAttribute("mip_crush_blacks", 0f);
                camera.AssignAttribute("mip_burn_highlights", 1f);
                camera.AssignAttribute("mip_saturation", 1f);
                camera.AssignAttribute("mip_gamma", 2.2f);
                camera.AssignAttribute("mip_cm2_factor", 1f);
                camera.AssignAttribute("mip_film_iso", 100f);
                camera.AssignAttribute("mip_camera_shutter", 1f);
                camera.AssignAttribute("mip_f_number", 1f);
                camera.AssignAttribute("tm_tonemapper", "mia_exposure_photographic");
                camera.AssignAttribute("iray_internal_tonemapper", true);
                // The camera is declared before its instance, which attaches to it by name.
                trans.DeclareCamera(cameraName, camera);

                Instance cameraInstance = new Instance {
                    Attached = cameraName
                };
                trans.DeclareInstance(cameraInstanceName, cameraInstance);

                InstanceTransform cameraTransform = new InstanceTransform {
                    Transform = cameraMatrix
                };
                trans.SetInstanceTransform(cameraInstanceName, cameraTransform);

                // light and instance
                // Get the correct stream to read the ies bytes from
                string assetsStorePath = (assetAccessor as Common.DataModel.Asset.ProjectAssetAccessor).GetAssetStorePath();
                // The profile path is the asset store directory joined with the light asset's GUID
                // plus ".ies".
                string iesFileGuid = lightDataModel.AssetHandle.Guid.ToString() + ".ies";
                string lightProfileFilepath = System.IO.Path.Combine(assetsStorePath, iesFileGuid);

                Light light = new Light();
                ShaderGraph lightShader = new ShaderGraph();
                // The light is invisible and matte, so only its illumination of the plane shows
                // up.
                light.AssignAttribute("visible", false);
                light.AssignAttribute("matte", true);

                Color3F overallLightIntensity = lightDataModel.GetOverallLightIntensity();
                // The clamp keeps the divisor at 0.001 or more. A Max() of 2 gives a color scaled
                // by 0.5 and a shader intensity of 2 × 0.005 = 0.01. An all-zero intensity gives
                // divisor 0.001, a zero color and intensity 0.000005.
                float intensityVal = Math.Max(overallLightIntensity.Max(), 0.001f); // clamp to the minimum value to avoid nans when dividing
                Color3F normalizedColor = overallLightIntensity * (1.0f / intensityVal); // Split the intensity into a normalized color and a intensity
                float abitraryScaleFactor = 0.005f; // arbitrary scale factor to prevent insanely huge intensity values from blowing out the entire light profile

                // The IES light shader's ies_profile refers by name to the profile element created
                // below.
                lightShader.ShaderGraphDecl = "mdl::lights::Light_ies";
                lightShader.DeclSourceFile = "${shader}/lights.mdl";
                lightShader.AssignAttribute("ies_profile", new Ref { Reference = lightProfileName });
                light.LightShape = Light.LightShapes.AreaNone;
                light.LightType = Light.LightTypes.Point;
                lightShader.AssignAttribute("light_color", normalizedColor);
                lightShader.AssignAttribute("intensity", intensityVal * abitraryScaleFactor);

                // create the light profile
                trans.CreateLightProfile(lightProfileName, lightShaderName, lightProfileFilepath);

                // declare the shader containing all the lightprofile parameters
                trans.DeclareShaderGraph(lightShaderName, lightShader);

                // pipe the shader in as the material
                light.AssignAttribute("material", new Ref { Reference = lightShaderName });

                // The light is declared after the shader graph its material attribute names.
                trans.DeclareLight(lightLightName, light);

                Instance lightInstance = new Instance {
                    Attached = lightLightName
                };
                // The light instance is declared here. Later renders replace it through
                // ModifyInstance.
                trans.DeclareInstance(lightInstanceName, lightInstance);

                // arbitrary transform for the light
                InstanceTransform lightTrackTransform = new InstanceTransform();
                // The light sits at (0, -0.75, 0.1), just in front of the plane, and is aimed at
                // (0, -1, 0.1), pointing along -Y.
                Matrix34 lightToTargetCameraTransform = Matrix34.LookAt(new Float3(0, -.75f, 0.1f), new Float3(0, -1f, 0.1f), Float3.YAxis);
                lightTrackTransform.Transform = lightToTargetCameraTransform;
                trans.SetInstanceTransform(lightInstanceName, lightTrackTransform);

                // group of object
                Group objectGroup = new Group();
                // The object group holds only the plane instance.
                objectGroup.Attached.Add(objectInstanceName);
                trans.DeclareGroup(groupName, objectGroup);

                // root group, holding object, camera and light
                Group rootGroup = new Group();
                // The root group holds the object group, the camera instance and the light
                // instance, which makes up the whole rendered scene.
                rootGroup.Attached.Add(groupName);
                rootGroup.Attached.Add(cameraInstanceName);
                rootGroup.Attached.Add(lightInstanceName);
                rootGroup.AssignAttribute("visible", true);
                trans.DeclareGroup(rootGroupName, rootGroup);

                // options
                Options options = new Options();
                // Progressive rendering stops at 20 samples or at the time limit of 2. The
                // denoiser starts at iteration 20, together with the filter settings.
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
                trans.DeclareOptions(optionsName, options);

                // scene
                Scene scene = new Scene {
                    CameraInstance = cameraInstanceName,
                    Options = optionsName,
                    RootGroup = rootGroupName
                };
                // The scene ties together the camera instance, the options and the root group by
                // name.
                trans.DeclareScene(sceneName, scene);

                // The scene is committed before the renderer and render target are created for it.
                trans.Commit();
            }

            // create a renderer for the scene
            sceneRenderer = neuray.CreateRenderer(sceneName, neuray.Name, true, sceneName);

            // create a render target for the thumbnail
            renderTarget = neuray.CreateRenderTarget(Common.Interfaces.Raytrace.RenderTargetOptions.Default, sceneName);
            // The render target matches the camera resolution.
            renderTarget.SetSize(THUMBNAIL_RESOLUTION, THUMBNAIL_RESOLUTION);
        }

        /// <summary>
        /// Repeats the light block of ConstructScene inside the caller's transaction, which the
        /// caller must commit. Profile, shader and light are created again under the same names, so
        /// each render picks up the current lightDataModel's file and intensity.
        /// </summary>
        private void CreateLightForThumbnail(Common.Interfaces.Neuray.ITransactionApi trans) {
            // Get the correct stream to read the ies bytes from
            string assetsStorePath = (assetAccessor as Common.DataModel.Asset.ProjectAssetAccessor).GetAssetStorePath();
            string iesFileGuid = lightDataModel.AssetHandle.Guid.ToString() + ".ies";
            string lightProfileFilepath = System.IO.Path.Combine(assetsStorePath, iesFileGuid);

            Light light = new Light();
            ShaderGraph lightShader = new ShaderGraph();
            light.AssignAttribute("visible", false);
            light.AssignAttribute("matte", true);

            Color3F overallLightIntensity = lightDataModel.GetOverallLightIntensity();
            // The color and intensity are split the same way as in ConstructScene. For example, a
            // Max() of 4 gives the color times 0.25 and an intensity of 0.02.
            float intensityVal = Math.Max(overallLightIntensity.Max(), 0.001f); // clamp to the minimum value to avoid nans when dividing
            Color3F normalizedColor = overallLightIntensity * (1.0f / intensityVal); // Split the intensity into a normalized color and a intensity
            float abitraryScaleFactor = 0.005f; // arbitrary scale factor to prevent insanely huge intensity values from blowing out the entire light profile

            lightShader.ShaderGraphDecl = "mdl::lights::Light_ies";
            lightShader.DeclSourceFile = "${shader}/lights.mdl";
            lightShader.AssignAttribute("ies_profile", new Ref { Reference = lightProfileName });
            light.LightShape = Light.LightShapes.AreaNone;
            light.LightType = Light.LightTypes.Point;
            lightShader.AssignAttribute("light_color", normalizedColor);
            lightShader.AssignAttribute("intensity", intensityVal * abitraryScaleFactor);

            // create the light profile
            trans.CreateLightProfile(lightProfileName, lightShaderName, lightProfileFilepath);

            // declare the shader containing all the lightprofile parameters
            trans.DeclareShaderGraph(lightShaderName, lightShader);

            // pipe the shader in as the material
            light.AssignAttribute("material", new Ref { Reference = lightShaderName });

            trans.DeclareLight(lightLightName, light);

            Instance lightInstance = new Instance {
                Attached = lightLightName
            };
            // Uses ModifyInstance rather than DeclareInstance because ConstructScene already
            // declared this instance.
            trans.ModifyInstance(lightInstanceName, lightInstance);

            // arbitrary transform for the light
            InstanceTransform lightTrackTransform = new InstanceTransform();
            Matrix34 lightToTargetCameraTransform = Matrix34.LookAt(new Float3(0, -.75f, 0.1f), new Float3(0, -1f, 0.1f), Float3.YAxis);
            lightTrackTransform.Transform = lightToTargetCameraTransform;
            // Applies the same fixed placement as ConstructScene on every render.
            trans.SetInstanceTransform(lightInstanceName, lightTrackTransform);
        }

        /// <summary>
        /// Shutdown the neuray scene. The next time the renderer is called, it will recreate the scene.
        /// </summary>
        protected override void ShutdownScene() {
            // The base class shuts down first, then the flag is cleared so the next
            // RenderThumbnail call runs ConstructScene again.
            base.ShutdownScene();
            lightSceneCreated = false;
        }
    }
}
