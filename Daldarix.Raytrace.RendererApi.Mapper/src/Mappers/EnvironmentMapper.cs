/*
 * Mirrors the scene's background, backplate and camera data models into renderer options, shaders
 * and texture maps, sending every change through an ITransactionApi transaction.
 * MapCurrentBackground is the entry point: it stores the animation currents, listens to
 * CurrentsChanged and maps the camera. It then calls the public MapBackground, which names the two
 * shaders and, when a background exists, runs CreateData to build the texture mapper, dome
 * options, backplate, resolution and the environment_function link. After that, the
 * property-change handlers for background, plate, camera and viewport move to the dispatcher
 * thread and re-run narrower steps, each in its own pushed transaction. The shader-created flags,
 * dataCreated, currentResMode and the two mappers are the state these paths share. Destroy removes
 * the environment_function reference before it deletes the shaders it points to.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Graphics;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Image;
using Daldarix.Common.Project.Base;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Holds at most one background texture mapper and one backplate lookup mapper at a time. Every
    /// rebuild releases the previous one first, either by deleting its texture map from the
    /// document or by destroying the lookup, before a replacement is looked up or created.
    /// </summary>
    public class EnvironmentMapper : ANodeMapper, Interfaces.IEnvironmentMapper, Interfaces.INodeMapData
    {
        /// <summary>
        /// View context used for two things: fetching the device manager that initialises the
        /// procedural sun-sky texture, and constructing the backplate TextureLookupMapper.
        /// </summary>
        private readonly IContext _viewBaseContext;
        /// <summary>
        /// Document-wide registry of texture maps. Through it this mapper finds, creates, deletes
        /// and registers against shared maps, so a map can be reused by other mappers that hold the
        /// same texture and conversion settings.
        /// </summary>
        private readonly Interfaces.IDocumentMapper documentMapper;

        /// <summary>
        /// Camera element that receives the backplate function and backplate colour. It is fixed by
        /// the public MapBackground and never changes when the current camera data model is
        /// swapped.
        /// </summary>
        public String CameraName { get; private set; }
        /// <summary>
        /// Options element that receives every dome, resolution, environment_function and env_*
        /// attribute written by this class.
        /// </summary>
        public String OptionsName { get; private set; }

        public IBackgroundDataModel BackgroundDataModel { get; private set; }
        private Interfaces.ITextureMapper textureMapper;
        public Interfaces.ITextureMapper TextureMapper
        {
            get { return textureMapper; }
        }
        public IBackgroundPlateDataModel BackgroundPlateDataModel { get; private set; }
        private TextureLookupMapper backplateLookupMapper;
        public ICameraDataModel CameraDataModel { get; private set; }

        /// <summary>
        /// Unique names for the two environment shaders, regenerated on every call to the public
        /// MapBackground. They are chosen before either shader is declared, so
        /// ActiveEnvironmentShader can return a name that the renderer does not yet know.
        /// </summary>
        public String EnvironmentShader { get; private set; }
        public String PhysicalSkyShader { get; private set; }

        /// <summary>
        /// Returns the physical-sky name only when a background exists and has EnablePhysicalSky
        /// set. A null background falls back to the image shader name.
        /// </summary>
        public String ActiveEnvironmentShader
        {
            get
            {
                if (this.BackgroundDataModel == null)
                {
                    return this.EnvironmentShader;
                }
                if (!this.BackgroundDataModel.EnablePhysicalSky)
                {
                    return this.EnvironmentShader;
                }
                return this.PhysicalSkyShader;
            }
        }

        /// <summary>
        /// Assigned only in MapCurrentBackground. StartMapping, the CurrentsChanged handler and the
        /// background-colour code in ModifyOptionsForEnvironment all dereference it, so
        /// MapCurrentBackground must run before any of them.
        /// </summary>
        private IAnimationCurrents animationCurrents;

        private readonly Interfaces.IDelayedBatchOperator delayedBatchOperator;
        private readonly ISlowFrameManager slowFrameManager;
        /// <summary>
        /// Starts at -1 so that none of the Set*Resolution guards can skip the first request.
        /// CreateData and the background swap set it to 2 after they write full resolution.
        /// </summary>
        private int currentResMode = -1;

        private readonly Interfaces.IViewportInformation viewportInformation;
        private readonly IAnimationAssetAccessor _animationAssetAccessor;

        /// <summary>
        /// Cached procedural sky texture together with the settings it was built from.
        /// BuildTextureMapper compares new settings with these through Equals to decide whether the
        /// texture has to be disposed and rebuilt.
        /// </summary>
        private TextureWrapper _sunSkyTexture;
        private ProceduralSunSkyEnvironmentTextureData _sunSkyCreatedData;

        /// <summary>
        /// These flags decide between DeclareShader and ModifyShader, and which shaders Destroy
        /// deletes. Once set, they stay set when the sky is toggled, so both shaders can remain
        /// declared while environment_function points at only one.
        /// </summary>
        private bool environmentShaderCreated;
        private bool physicalSkyShaderCreated;
        /// <summary>
        /// Becomes true only at the end of CreateData. Camera and backplate refreshes are skipped
        /// until then, and a new current background uses the full CreateData path instead of the
        /// lighter update while it is false.
        /// </summary>
        private bool dataCreated;

        /// <summary>
        /// Conversion key that the current texture map was found or created with. It is kept
        /// because the background's gamma or flip may already have changed when the old map has to
        /// be deleted.
        /// </summary>
        private TextureMappingImageConversionToneMappingData lastConversionData;
        private TextureMappingImageConversion lastConversionType;

        /// <summary>
        /// Quick-mode bookkeeping. The start time lets ReturnToNormalMode wait at least four
        /// seconds before restoring normal resolution, and the flag makes repeated starts and
        /// restores no-ops.
        /// </summary>
        private DateTime smallModeStartedTime;
        private bool smallModeEnabled;

        /// <summary>
        /// Only stores its dependencies and subscribes to nothing. The viewport subscription comes
        /// from StartMapping and the currents subscription from MapCurrentBackground.
        /// </summary>
        public EnvironmentMapper(IContext viewContext, Interfaces.ITransactor transactor, Interfaces.IUniqueNamer uniqueNamer, Interfaces.IDocumentMapper documentMapper, Interfaces.IDelayedBatchOperator delayedBatchOperator, ISlowFrameManager slowFrameManager, Interfaces.IViewportInformation viewportInformation, IAnimationAssetAccessor animationAssetAccessor)
            : base(transactor, uniqueNamer)
        {
            _viewBaseContext = viewContext;

            this.documentMapper = documentMapper;
            this.viewportInformation = viewportInformation;
            this.slowFrameManager = slowFrameManager;
            this.delayedBatchOperator = delayedBatchOperator;

            _animationAssetAccessor = animationAssetAccessor;
        }

        /// <summary>
        /// The camera is mapped before the background because building the backplate reads the
        /// camera's aspect ratio, shift centre and crop. On this first pass dataCreated is still
        /// false, so MapCamera does not touch the backplate shader.
        /// </summary>
        public void MapCurrentBackground(String cameraName, String optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // map the current data
            this.animationCurrents = projectCurrents;
            this.animationCurrents.CurrentsChanged += ProjectCurrentsCurrentsChanged;
            this.MapCamera(projectCurrents.CurrentCamera, trans);

            this.MapBackground(cameraName, optionsName, projectCurrents.CurrentBackground, projectCurrents.CurrentBackgroundPlate, projectCurrents.CurrentScene, trans);
        }

        private void MapCamera(ICameraDataModel currentCamera, ITransactionApi trans)
        {
            this.MapCamera(currentCamera);

            if (this.dataCreated && this.backplateLookupMapper != null)
                this.EstablishBackplateShader(trans);
        }
        
        /// <summary>
        /// Records the names and models, then subscribes to the background and plate. With a null
        /// background it stops there: no shader, options or backplate are sent. dataCreated stays
        /// false, so the first non-null background that arrives later runs CreateData.
        /// </summary>
        public void MapBackground(String cameraName, String optionsName, IBackgroundDataModel background, IBackgroundPlateDataModel plate, ISceneDataModel scene, ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }
            
            this.EnvironmentShader = this.UniqueNamer.MakeUnique("environmentshader");
            this.PhysicalSkyShader = this.UniqueNamer.MakeUnique("physicalskyshader");
            this.CameraName = cameraName;
            this.OptionsName = optionsName;
            
            this.BackgroundDataModel = background;
            this.BackgroundPlateDataModel = plate;
            this.MapBackground(background);
            this.MapBackplate(plate);

            if (this.BackgroundDataModel == null)
                return;

            // CreateData dereferences BackgroundDataModel throughout, which is why the null check
            // above must come first.
            CreateData(trans);
        }

        /// <summary>
        /// Runs the first full build in a fixed order. The texture mapper comes first, because the
        /// resolution and the image shader both read it. Dome options and the backplate follow,
        /// then resolution, then the shader and its environment_function link, and finally the
        /// env_* attributes.
        /// </summary>
        private void CreateData(ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

// all this mess goes into creating the textureMapper
            this.BuildTextureMapper(trans, true);

            // For a physical sky this call writes a 256x256 resolution. The resolution options
            // built below are sent after it in the same transaction.
            this.ModifyOptionsForEnvironment(this.OptionsName, trans);

            // A plate that exists but is inactive gets no SetBackplateFunction call here; only an
            // active plate builds its lookup and backplate shader.
            if (this.BackgroundPlateDataModel != null && this.BackgroundPlateDataModel.Active)
            {
                this.BuildBackplateData(trans);
            }

            // With no texture mapper, the environment falls back to 512x256.
            Options textureResolutionOption = new Options();
            if (textureMapper == null)
            {
                textureResolutionOption.AssignAttribute("iray_environment_resolution_x", 512);
                textureResolutionOption.AssignAttribute("iray_environment_resolution_y", 256);
            }
            else
            {
                textureResolutionOption.AssignAttribute("iray_environment_resolution_x", this.textureMapper.Resolution.x);
                textureResolutionOption.AssignAttribute("iray_environment_resolution_y", this.textureMapper.Resolution.y);
            }

            trans.ModifyOptions(this.OptionsName, textureResolutionOption);
            // Resolution modes: 0 quick, 1 normal, 2 full; the Set* methods skip work when the
            // mode is already set.
            this.currentResMode = 2; // 2 is full mode, 0 is quick mode

            // The shader must be declared before environment_function refers to it.
            if (this.BackgroundDataModel.EnablePhysicalSky == false)
            {
                // The image shader reads textureMapper.TextureName, so it has to be created after
                // BuildTextureMapper has run.
                Function hdrFunction = this.CreateHDRSphereShader();

                trans.DeclareShader(this.EnvironmentShader, hdrFunction);
                this.environmentShaderCreated = true;

                // Must reference the environment shader when we know the shader has been created.
                Options options = new Options();
                Ref r = new Ref();
                r.Reference = this.EnvironmentShader;
                options.AssignAttribute("environment_function", r);

                trans.ModifyAttributes(this.OptionsName, options);
            }
            else
            {
                // The sky function is built from BackgroundDataModel.PhysicalSkyData, Brightness
                // and ImageCenterHeight; the transaction argument plays no part in its values.
                Function sunnSkyFunction = this.CreatePhysicalSkyShader(trans);

                trans.DeclareShader(this.PhysicalSkyShader, sunnSkyFunction);
                this.physicalSkyShaderCreated = true;

                // Must reference the environment shader when we know the shader has been created.
                Options options = new Options();
                Ref r = new Ref();
                r.Reference = this.PhysicalSkyShader;
                options.AssignAttribute("environment_function", r);

                trans.ModifyAttributes(this.OptionsName, options);
            }

            // long running part of startup requests the environment modification, so it has to happen
            // after the main startup process.
            this.UpdateEnvironmentAttributes(trans);

            // Set last, so a failure partway through leaves the next background change to run
            // CreateData again.
            this.dataCreated = true;
        }

        /// <summary>
        /// Replaces the background texture map to match the current background. isBackground is
        /// passed on only when a new map has to be created; a map found in the document is reused
        /// as it is.
        /// </summary>
        private void BuildTextureMapper(ITransactionApi trans, bool isBackground = false)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // The previous map is deleted with the conversion settings it was created with, so
            // lastConversion* must be updated only after the delete.
            if (this.textureMapper != null)
            {
                this.documentMapper.DeleteTextureMap(this.textureMapper.TextureDataModel, this.lastConversionType, this.lastConversionData, trans);
                this.textureMapper.RequiresMaterialUpdate -= this.OnTextureMapperRequiresMaterialUpdate;
                this.textureMapper = null;
            }


            // Stays null when the sky is on, or no texture is set, and the API cannot generate the
            // procedural sky. textureMapper then ends up null, which gives the 512x256 fallback
            // resolution and an image shader with a null texture reference.
            IInventoryTextureDataModel textureDataModelToAssign = null;
            
            // The physical sky, or an image background without a texture, uses the procedural
            // texture when the API supports it; otherwise no texture mapper is left.
            if (this.BackgroundDataModel.EnablePhysicalSky == true || this.BackgroundDataModel.Texture == null)
            {
                if (this.Transactor.Api.Details.GenerateSunSkyProcedural)
                {
                    // The device manager's context for a null target serves both as the draw
                    // context and, through its DeviceContext, as the device for procedural
                    // initialisation.
                    var dacDrawContextForTarget = _viewBaseContext.Get<Daldarix.LorbeTra.Drawing.Interfaces.IDeviceManager>().GetDeviceContextForTarget(null);
                    // The sky shader function is built here only to read its attribute values
                    // back, so the procedural texture uses the same haze, colours, sun direction
                    // and sun settings that the shader receives.
                    Function physicalSkyShaderFunction = BuildPhysicalSkyShaderFunction();
                    // The 4096x2048 procedural texture is rebuilt only when these settings differ
                    // from the last build, so any field added here takes part in that comparison.
                    ProceduralSunSkyEnvironmentTextureData proceduralSunSkyEnvironmentTextureData = new ProceduralSunSkyEnvironmentTextureData(new Int2(4096, 2048))
                    {
                        Settings =
                        {
                            Multiplier = 0.011f, // a very hacky constant that converts Iray lighting level into a value that matches the standard background images would have at the same setting
                            PostMultiplier = 1f,
                            Haze = physicalSkyShaderFunction.GetFloat("haze"),
                            RgbUnitConversion = physicalSkyShaderFunction.GetColor3F("rgb_unit_conversion"),
                            RedBlueShift = physicalSkyShaderFunction.GetFloat("redblueshift"),
                            Saturation = physicalSkyShaderFunction.GetFloat("saturation"),
                            HorizonBlur = physicalSkyShaderFunction.GetFloat("horizon_blur"),
                            HorizonHeight = physicalSkyShaderFunction.GetFloat("horizon_height"),
                            GroundColor = physicalSkyShaderFunction.GetColor3F("ground_color"),
                            NightColor = physicalSkyShaderFunction.GetColor3F("night_color"),
                            SunDirection = physicalSkyShaderFunction.GetFloat3("sun_direction"),
                            SunGlowIntensity = physicalSkyShaderFunction.GetFloat("sun_glow_intensity"),
                            SunDiskIntensity = physicalSkyShaderFunction.GetFloat("sun_disk_intensity"),
                            SunDiskScale = physicalSkyShaderFunction.GetFloat("sun_disk_scale")
                        }
                    };
                    // The stored multiplier ends up 7 times the base constant: 0.011 * 7 = 0.077.
                    proceduralSunSkyEnvironmentTextureData.Settings.Multiplier *= 7f;
                    // The texture is disposed and recreated only when none exists yet or the sky
                    // settings changed; otherwise the cached texture is reused as the proxy image.
                    if (this._sunSkyTexture == null || this._sunSkyCreatedData == null || !this._sunSkyCreatedData.Equals(proceduralSunSkyEnvironmentTextureData))
                    {
                        if (this._sunSkyTexture != null)
                        {
                            this._sunSkyTexture.Dispose();
                        }
                        this._sunSkyCreatedData = proceduralSunSkyEnvironmentTextureData;
                        // Describes an ARGB32F image at the settings' resolution of 4096x2048. It
                        // serves as the base that InitializeProcedural then fills for the sun-sky
                        // type.
                        Daldarix.Exchange.Imaging.Types.Image image = new Daldarix.Exchange.Imaging.Types.Image
                        {
                            PrimaryImageBuffer = new Daldarix.Exchange.Imaging.Types.ImageBuffer
                            {
                                Width = this._sunSkyCreatedData.Res.X, 
                                Height = this._sunSkyCreatedData.Res.Y,
                                Format = ImageBufferFormat.ARGB32F
                            }
                        };
                        this._sunSkyTexture = new TextureWrapper();
                        this._sunSkyTexture.InitializeFromImage(image, "Procedural Sun Sky");
                        this._sunSkyTexture.InitializeProcedural(dacDrawContextForTarget, ProceduralTextureType.SunSkyEnvironment, this._sunSkyCreatedData, dacDrawContextForTarget.DeviceContext);
                    }
                    // A new data model is made on every call, but it wraps the cached proxy image,
                    // so the texture itself is shared across rebuilds with unchanged settings.
                    textureDataModelToAssign = new InventoryTextureDataModel {Name = "Procedural_Sun_Sky", ProxyImage = this._sunSkyTexture.AssetImage};
                }
            }
            else
             textureDataModelToAssign = this.BackgroundDataModel.Texture;

            if (textureDataModelToAssign != null)
            {
                TextureMappingImageConversionToneMappingData toneMappingData;
                TextureMappingImageConversion conversionType;
                // The conversion key is computed and stored before the lookup, so the map found or
                // created is keyed by the same values that a later DeleteTextureMap call will
                // pass.
                BuildBackgroundConversionData(out toneMappingData, out conversionType);
                this.lastConversionData = toneMappingData;
                this.lastConversionType = conversionType;
                // Texture maps are shared across the document by texture and conversion, so an
                // existing one is reused and only a new one is started.
                this.textureMapper = this.documentMapper.FindTextureMap(textureDataModelToAssign, conversionType, this.lastConversionData);
                if (this.textureMapper == null)
                {
                    this.textureMapper = this.documentMapper.CreateTextureMap(textureDataModelToAssign, conversionType, this.lastConversionData, trans, 0f, isBackground);
                    this.textureMapper.StartMapping();
                }

                // we need to execute additional operations at startup, so we subscribe to the texture mapper and then do those operations
                // if required at a later time.
                if (this.BackgroundDataModel.Texture != null) // don't bother for the sphere shader procedural
                {
                    this.textureMapper.RequiresMaterialUpdate += this.OnTextureMapperRequiresMaterialUpdate;
                }

                // Registers this mapper against the texture map in the document mapper, whether
                // the map was found or newly created.
                this.documentMapper.RegisterMapper(this, this.textureMapper);
            }
        }

        /// <summary>
        /// Derives the conversion flags from the background. Example: GammaCorrection 2.2 with
        /// FlipImageX set gives Standard | ToneMapping | FlipImageX, and the data carries
        /// InputGamma 2.2. Gamma 1 with no flip leaves only Standard unless an HDR flag is added
        /// below.
        /// </summary>
        private void BuildBackgroundConversionData(out TextureMappingImageConversionToneMappingData data, out TextureMappingImageConversion type)
        {
            type = TextureMappingImageConversion.Standard;
            data = new TextureMappingImageConversionToneMappingData();
            data.InputGamma = this.BackgroundDataModel.GammaCorrection;
            // OutputWhite keeps its default, so in practice tone mapping is turned on by any gamma
            // other than 1.
            if (data.OutputWhite != 1f || data.InputGamma != 1f)
            {
                type |= TextureMappingImageConversion.ToneMapping;
            }
            if (this.BackgroundDataModel.FlipImageX)
            {
                type |= TextureMappingImageConversion.FlipImageX;
            }
            // A direct cast, so an asset that is neither null nor an ITextureWrapper throws
            // InvalidCastException instead of being skipped.
            ITextureWrapper textureWrapper = (ITextureWrapper)_animationAssetAccessor.GetAsset(this.BackgroundDataModel.Texture);
            if (textureWrapper != null)
            {
                var image = textureWrapper.AssetImage;
                UriImageHandle uriImageHandle = this.BackgroundDataModel.Texture.AssetHandle as UriImageHandle;
                // Only float HDR files loaded from a path with an HDR extension get the byte
                // conversion flag.
                if (uriImageHandle != null && image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB32F && FileExtensionAttribute.GetEnumValueFromExtension<ImageOutputFormats>(Path.GetExtension(uriImageHandle.Uri.LocalPath))
                    .IsHDR())
                {
                    type |= TextureMappingImageConversion.ApplyByteConversionToHDRImages;
                }
            }
            // The procedural sun-sky texture always needs the byte conversion flag as well.
            if (this.BackgroundDataModel.EnablePhysicalSky && this.Transactor.Api.Details.GenerateSunSkyProcedural && !type.HasFlag(TextureMappingImageConversion.ApplyByteConversionToHDRImages))
            {
                type |= TextureMappingImageConversion.ApplyByteConversionToHDRImages;
            }
        }

        /// <summary>
        /// Precondition: BackgroundPlateDataModel is non-null, and when its texture is set,
        /// CameraDataModel must be non-null too, because the camera's aspect ratio is read below.
        /// </summary>
        private void BuildBackplateTextureMapper(ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Unsubscribing before Destroy keeps the old mapper's events from reaching this
            // instance.
            if (this.backplateLookupMapper != null)
            {
                if (this.Transactor.Api.Details.EnvironmentUpdateMaterialWithBackplateTexture)
                {
                    if (this.backplateLookupMapper.AssignedTextureMapper != null)
                    {
                        this.backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate -= OnBackplateTextureMapperRequiresMaterialUpdate;
                    }
                }
                this.backplateLookupMapper.Destroy(trans);
                this.backplateLookupMapper = null;
            }


            // An active plate with no texture leaves no lookup mapper, and
            // EstablishBackplateShader then clears the backplate function.
            if (this.BackgroundPlateDataModel.Texture == null)
            {
                this.backplateLookupMapper = null;
                return;
            }

            this.backplateLookupMapper = new TextureLookupMapper(true, this._viewBaseContext, this.Transactor, this.UniqueNamer, this.documentMapper);
            // Maps the plate texture as a colour lookup with default texture operations and a
            // white tint. The real texture operations are applied after the addressing mode is
            // chosen.
            this.backplateLookupMapper.MapTextureAssignment(this.BackgroundPlateDataModel.Texture, null, new TextureOperations(), TextureLookupType.Color, null, null, null, null, null, Color3F.White, false, trans, null, null, false);
            this.backplateLookupMapper.StartMapping();

            // decide whether to clamp or use a border
            var backplateTextureResolution = this.backplateLookupMapper.AssignedTextureMapper.Resolution;
            // Aspect ratios equal within 0.001 are treated as a match so the plate is clamped
            // instead of bordered.
            float backplateAspectRatio = backplateTextureResolution.x / (float)backplateTextureResolution.y;
            // Example: a 1920x1080 plate gives about 1.7778, and a 16:9 camera gives the same
            // value, so the difference is under 0.001 and Clamp is used. With a 4:3 camera the
            // difference is about 0.444, so Border is used unless FillBackground is set.
            float cameraAspectRatio = this.CameraDataModel.AspectRatio.x / (float)this.CameraDataModel.AspectRatio.y;

            if (this.BackgroundPlateDataModel.FillBackground || Math.Abs(backplateAspectRatio - cameraAspectRatio) < 0.001f)
            {
                this.backplateLookupMapper.SetOverrideAddressingMode(TextureAddress.Clamp);
            }
            else
            {
                this.backplateLookupMapper.SetOverrideAddressingMode(TextureAddress.Border);
            }

            // Applies the first set of operations here; EstablishBackplateShader recomputes and
            // reapplies them whenever the camera, plate or viewport changes.
            this.backplateLookupMapper.UpdateMaterialTextureOperations(this.BuildBackplateTextureOperations());

            if (this.Transactor.Api.Details.EnvironmentUpdateMaterialWithBackplateTexture)
            {
                if (this.backplateLookupMapper.AssignedTextureMapper != null)
                {
                    this.backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate += OnBackplateTextureMapperRequiresMaterialUpdate;
                }
            }
        }

        /// <summary>
        /// Computes the backplate UV shift and tile from the camera's shift centre and crop, and,
        /// when the plate does not fill, from the plate and viewport aspect ratios. The result is
        /// then combined with the plate's own TextureOperations. With no camera, the shift is the
        /// origin and the crop is 1 on both axes.
        /// </summary>
        private TextureOperations BuildBackplateTextureOperations()
        {
            Float2 cameraShiftCenter = Float2.Origin;
            Float2 croppingFactor = new Float2(1, 1);
            if (this.CameraDataModel != null)
            {
                cameraShiftCenter = this.CameraDataModel.ShiftCenter;
                croppingFactor = this.CameraDataModel.ShiftCrop;
            }

            TextureOperations combinedTextureOperations = new TextureOperations();
            if (this.backplateLookupMapper == null)
            {
                // With no lookup mapper the defaults are returned without the plate's own
                // operations being combined in.
                return combinedTextureOperations;
            }

            // The default T tile of -1 with a shift of 1 flips the plate vertically.
            combinedTextureOperations.ShiftT = 1.0f;
            combinedTextureOperations.TileT = -1f;

            Int2 viewportSize = this.viewportInformation.CurrentSize;
            if (this.BackgroundPlateDataModel.FillBackground)
            {
                Float4 tileShift = new Float4(1, 0, 0, -1);
                // For non-HDR plates the T shift starts at 1 - 1 = 0, measured on the inverted
                // axis.
                Float2 shiftCorrection = new Float2(combinedTextureOperations.ShiftS, 1 - combinedTextureOperations.ShiftT);
                // HDR plates keep T unflipped, while other plates measure the shift from the
                // inverted T axis.
                if (this.backplateLookupMapper.AssignedTextureMapper.IsHDR == true)
                {
                    tileShift = new Float4(1, 0, 0, 1);
                    shiftCorrection = new Float2(combinedTextureOperations.ShiftS, combinedTextureOperations.ShiftT);
                }
                tileShift *= new Float4(croppingFactor.x, croppingFactor.x, croppingFactor.y, croppingFactor.y);

                // Cropping scales the shift about the texture centre 0.5, then half the camera
                // shift centre is added.
                shiftCorrection = new Float2((shiftCorrection.x - 0.5f) * croppingFactor.x + 0.5f, (shiftCorrection.y - 0.5f) * croppingFactor.y + 0.5f);
                shiftCorrection = shiftCorrection + (cameraShiftCenter * 0.5f);

                combinedTextureOperations.ShiftS = shiftCorrection.x;
                // Example, non-HDR plate, crop (1,1), no camera shift: the T correction stays 0,
                // so ShiftT = 1 + 0 = 1 with TileT -1. With crop 0.5 on T the correction is (0 -
                // 0.5) * 0.5 + 0.5 = 0.25, so ShiftT = 0.75 and TileT = -0.5. An HDR plate starts
                // from 1 instead, which gives ShiftT 2 at crop 1.
                combinedTextureOperations.ShiftT = croppingFactor.y + shiftCorrection.y;
                combinedTextureOperations.TileS = croppingFactor.x;
                combinedTextureOperations.TileT = -croppingFactor.y;
            }
            else
            {
                var backplateTextureResolution = this.backplateLookupMapper.AssignedTextureMapper.Resolution;
                float backplateAspectRatio = backplateTextureResolution.x / (float)backplateTextureResolution.y;
                // A zero viewport height does not throw: float division yields infinity or NaN,
                // which then flows into the shrink ratios.
                float viewportAspectRatio = viewportSize.x / (float)viewportSize.y;
                float hShrinkRatio = 1;
                float vShrinkRatio = 1;
                // The shrink ratio is at least 1 on the axis where the plate is relatively
                // smaller. Example: a 2:1 plate in a 1:1 viewport gives vShrinkRatio 2, so TileT
                // becomes -2 * crop.y and the plate is letterboxed with a border.
                if (backplateAspectRatio > viewportAspectRatio)
                {
                    vShrinkRatio = backplateAspectRatio / viewportAspectRatio;
                }
                else
                {
                    hShrinkRatio = viewportAspectRatio / backplateAspectRatio;
                }
                Float4 tileShift = new Float4(1, 0, 0, -1);
                Float2 shiftCorrection = new Float2(combinedTextureOperations.ShiftS, 1 - combinedTextureOperations.ShiftT);
                if (this.backplateLookupMapper.AssignedTextureMapper.IsHDR == true)
                {
                    tileShift = new Float4(1, 0, 0, 1);
                    shiftCorrection = new Float2(combinedTextureOperations.ShiftS, combinedTextureOperations.ShiftT);
                }
                tileShift *= new Float4(croppingFactor.x, croppingFactor.x, croppingFactor.y, croppingFactor.y);

                shiftCorrection = new Float2((shiftCorrection.x - 0.5f) * croppingFactor.x + 0.5f, (shiftCorrection.y - 0.5f) * croppingFactor.y + 0.5f);
                shiftCorrection = shiftCorrection + (cameraShiftCenter * 0.5f);

                // Centres the plate on the widened axis. Example: a 1:1 plate in a 2:1 viewport
                // gives hShrinkRatio 2; with an S correction of 0, ShiftS = -(2 - 1) / 2 + 0 =
                // -0.5 and TileS = 2, so the plate covers the middle half.
                combinedTextureOperations.ShiftS = -((hShrinkRatio - 1) / 2) + (hShrinkRatio * shiftCorrection.x);
                // Example from the 2:1 plate in a 1:1 viewport: non-HDR, crop 1, no shift gives a
                // T correction of 0, so ShiftT = 1 * 2 - 0.5 + 0 = 1.5 with TileT -2.
                combinedTextureOperations.ShiftT = croppingFactor.y * vShrinkRatio - ((vShrinkRatio - 1) / 2) + (vShrinkRatio * shiftCorrection.y);
                combinedTextureOperations.TileS = croppingFactor.x * hShrinkRatio;
                combinedTextureOperations.TileT = -croppingFactor.y * vShrinkRatio;
            }
            return TextureOperations.CombineTextureOperations(this.BackgroundPlateDataModel.TextureOperations, combinedTextureOperations);
        }

        /// <summary>
        /// Raised by the background texture mapper, for instance once its texture is ready. The
        /// shader is rebuilt in a fresh transaction, and that rebuild also reapplies the dome
        /// options.
        /// </summary>
        private void OnTextureMapperRequiresMaterialUpdate(object sender, EventArgs e)
        {
            using (ITransactionApi trans = this.PushTransaction())
            {
                this.ModifyBackgroundShader(trans);
            }
        }

        /// <summary>
        /// The backplate shader is refreshed first, so the env_* attributes sent next see the
        /// current lookup mapper.
        /// </summary>
        private void OnBackplateTextureMapperRequiresMaterialUpdate(object sender, EventArgs e)
        {
            using (ITransactionApi trans = this.PushTransaction())
            {
                this.EstablishBackplateShader(trans);
                this.UpdateEnvironmentAttributes(trans);
            }
        }

        /// <summary>
        /// Compares the stored camera, background and plate with the currents and handles only
        /// those that changed, in that order. The camera goes first so a rebuilt backplate uses the
        /// new camera. A null background takes the no-background options path. The final attribute
        /// update pushes its own transaction.
        /// </summary>
        void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            // Events can come from other threads, so the handler re-runs itself on the dispatcher
            // thread synchronously.
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new EventHandler<EventArgs>(ProjectCurrentsCurrentsChanged), new Object[] { sender, e });
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Camera, background and plate are compared by reference; each change is unmapped,
            // remapped and pushed in its own transaction.
            if (this.CameraDataModel != this.animationCurrents.CurrentCamera)
            {
                // Unmapping first removes the handler from the old camera, so only the new one can
                // trigger backplate refreshes.
                this.UnMapCamera();
                if (this.animationCurrents.CurrentCamera != null)
                {
                    this.MapCamera(this.animationCurrents.CurrentCamera);
                    using (ITransactionApi trans = this.PushTransaction())
                    {
                        // The backplate is rebuilt because its addressing mode and UV operations
                        // depend on the new camera.
                        this.UpdateBackplateStatus(trans);
                    }
                }
            }

            if (this.BackgroundDataModel != this.animationCurrents.CurrentBackground)
            {
                this.UnMapBackground();
                if (this.animationCurrents.CurrentBackground != null)
                {
                    this.MapBackground(this.animationCurrents.CurrentBackground);
                    using (ITransactionApi trans = this.PushTransaction())
                    {
                        // The old texture map is released and a new one is built for the new
                        // background before the shader that references it is modified.
                        this.BuildTextureMapper(trans, true);

                        // A background that was null at the start never created the shaders, so
                        // the first one runs the full CreateData path.
                        if (this.dataCreated)
                        {
                            this.ModifyBackgroundShader(trans);
                            this.ModifyRotationOfEnvironment(this.OptionsName, trans);

                            // The backplate status is refreshed because, in
                            // ModifyOptionsForEnvironment, the background colour and backplate
                            // colour depend on both the background and the plate.
                            this.UpdateBackplateStatus(trans);

                            Options textureResolutionOption = new Options();
                            if (textureMapper == null)
                            {
                                textureResolutionOption.AssignAttribute("iray_environment_resolution_x", 512);
                                textureResolutionOption.AssignAttribute("iray_environment_resolution_y", 256);
                            }
                            else
                            {
                                textureResolutionOption.AssignAttribute("iray_environment_resolution_x", this.textureMapper.Resolution.x);
                                textureResolutionOption.AssignAttribute("iray_environment_resolution_y", this.textureMapper.Resolution.y);
                            }
                            trans.ModifyOptions(this.OptionsName, textureResolutionOption);
                            this.currentResMode = 2; // 2 is full mode, 0 is quick mode
                        }
                        else
                        {
                            this.CreateData(trans);
                        }
                    }
                }
                else
                {
                    using (ITransactionApi trans = this.PushTransaction())
                    {
                        this.SetNoBackgroundOptions(trans);
                    }
                }
            }

            if (this.BackgroundPlateDataModel != this.animationCurrents.CurrentBackgroundPlate)
            {
                using (ITransactionApi trans = this.PushTransaction())
                    this.DestroyBackplateLookup(trans);
                this.UnMapBackplate();
                if (this.animationCurrents.CurrentBackgroundPlate != null)
                {
                    this.MapBackplate(this.animationCurrents.CurrentBackgroundPlate);
                    if (this.animationCurrents.CurrentBackgroundPlate.Active)
                    {
                        using (ITransactionApi trans = this.PushTransaction())
                        {
                            this.BuildBackplateData(trans);
                            this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                        }
                    }
                    else
                    {
                        using (ITransactionApi trans = this.PushTransaction())
                        {
                            SetNoBackplateOptions(trans);
                            this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                        }
                    }
                }
                else
                {
                    using (ITransactionApi trans = this.PushTransaction())
                    {
                        SetNoBackplateOptions(trans);
                        this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                    }
                }
            }

            this.UpdateEnvironmentAttributes();
        }

        /// <summary>
        /// Accepts null; in that case nothing is subscribed, and the backplate code treats the
        /// camera as unshifted and uncropped.
        /// </summary>
        private void MapCamera(ICameraDataModel currentCamera)
        {
            this.CameraDataModel = currentCamera;
            if (this.CameraDataModel != null)
            {
                this.CameraDataModel.PropertyChanged += this.CameraDataModel_PropertyChanged;
            }
        }

        private void UnMapCamera()
        {
            if (this.CameraDataModel != null)
            {
                this.CameraDataModel.PropertyChanged -= this.CameraDataModel_PropertyChanged;
            }
            this.CameraDataModel = null;
        }

        /// <summary>
        /// Only ShiftCenter and ShiftCrop refresh the backplate, and only after CreateData has run
        /// with a plate lookup present. Other camera properties, including AspectRatio, do not
        /// rebuild the addressing mode here.
        /// </summary>
        void CameraDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new PropertyChangedDelegate(CameraDataModel_PropertyChanged), new Object[] { sender, e });
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (e.PropertyName == "ShiftCenter"
                || e.PropertyName == "ShiftCrop")
            {
                if (this.dataCreated && this.backplateLookupMapper != null)
                {
                    using (ITransactionApi trans = this.PushTransaction())
                    {
                        this.EstablishBackplateShader(trans);
                    }
                }
            }
        }

        private void UnMapBackground()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (this.BackgroundDataModel != null)
            {
                this.BackgroundDataModel.PropertyChanged -= this.BackgroundDataModelPropertyChanged;
            }

            this.BackgroundDataModel = null;
        }

        private void MapBackground(IBackgroundDataModel curCam)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.BackgroundDataModel = curCam;

            if (this.BackgroundDataModel == null)
                return;

            // remove first to ensure we don't double add
            this.BackgroundDataModel.PropertyChanged -= this.BackgroundDataModelPropertyChanged;
            this.BackgroundDataModel.PropertyChanged += this.BackgroundDataModelPropertyChanged;
        }

        /// <summary>
        /// Unsubscribes and drops both references without destroying the lookup in the renderer.
        /// Callers that need that cleanup run DestroyBackplateLookup first, as the CurrentsChanged
        /// handler and Destroy do.
        /// </summary>
        private void UnMapBackplate()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (this.BackgroundPlateDataModel != null)
            {
                this.BackgroundPlateDataModel.PropertyChanged -= this.BackgroundPlateDataModelPropertyChanged;
            }

            if (this.Transactor.Api.Details.EnvironmentUpdateMaterialWithBackplateTexture)
            {
                if (this.backplateLookupMapper != null)
                {
                    if (this.backplateLookupMapper.AssignedTextureMapper != null)
                    {
                        this.backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate -= OnBackplateTextureMapperRequiresMaterialUpdate;
                    }
                }
            }
            this.BackgroundPlateDataModel = null;
            this.backplateLookupMapper = null;
        }

        private void MapBackplate(IBackgroundPlateDataModel backgroundPlate)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.BackgroundPlateDataModel = backgroundPlate;

            if (this.BackgroundPlateDataModel == null)
                return;

            // This subscription is not guarded against duplicates the way MapBackground is.
            backgroundPlate.PropertyChanged += this.BackgroundPlateDataModelPropertyChanged;
        }

        /// <summary>
        /// Matches only the exact lowercase ".hdr" extension of a URI handle, so ".HDR" returns
        /// false. It is called only while a lookup mapper exists, and BuildBackplateTextureMapper
        /// creates one only for a plate with a texture.
        /// </summary>
        bool IsHdrAddedAsBackplate()
        {
            var bkgPlateHandle = this.BackgroundPlateDataModel.Texture.AssetHandle as UriImageHandle;
            if (bkgPlateHandle != null)
            {
                var path = bkgPlateHandle.Uri.LocalPath;
                if (Path.GetExtension(path) == ".hdr")
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Order matters: the lookup must exist before the camera's backplate function can name its
        /// shader, and the env_* attributes read both.
        /// </summary>
        private void BuildBackplateData(ITransactionApi trans)
        {
            this.BuildBackplateTextureMapper(trans);
            this.EstablishBackplateShader(trans);
            this.UpdateEnvironmentAttributes(trans);
        }

        private void DestroyBackplateLookup(ITransactionApi trans)
        {
            if (this.backplateLookupMapper == null)
                return;
            if (this.Transactor.Api.Details.EnvironmentUpdateMaterialWithBackplateTexture && this.backplateLookupMapper.AssignedTextureMapper != null)
            {
                this.backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate -= OnBackplateTextureMapperRequiresMaterialUpdate;
            }
            this.backplateLookupMapper.Destroy(trans);
            this.backplateLookupMapper = null;
        }

        /// <summary>
        /// With no lookup mapper this sends a null backplate function, which clears the camera's
        /// backplate. Otherwise the recomputed operations are applied before the shader name is
        /// handed to the camera.
        /// </summary>
        private void EstablishBackplateShader(ITransactionApi trans)
        {
            String backplateName = null;
            TextureOperations combinedTextureOperations = this.BuildBackplateTextureOperations();
            if (this.backplateLookupMapper != null)
            {
                this.backplateLookupMapper.UpdateMaterialTextureOperations(combinedTextureOperations);
                backplateName = this.backplateLookupMapper.TextureLookupShaderName;
            }
            trans.SetBackplateFunction(this.CameraName, backplateName);
        }

        private void SetNoBackplateOptions(ITransactionApi trans)
        {
            trans.SetBackplateFunction(this.CameraName, null);
        }

        /// <summary>
        /// Builds the spherical image environment function. With no texture mapper the texture
        /// attribute is still assigned, as a Ref whose reference is null.
        /// </summary>
        private Function CreateHDRSphereShader()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            Function environment = new Function();
            environment.FunctionDecl = "mdl::base::environment_spherical(texture_2d)";

            if (this.textureMapper != null)
            {
                Ref textureRef = new Ref();
                textureRef.Reference = this.textureMapper.TextureName;
                environment.AssignAttribute("texture", textureRef);
            }
            else
            {
                Ref textureRef = new Ref();
                textureRef.Reference = null;
                environment.AssignAttribute("texture", textureRef);
            }

            return environment;
        }
        
        /// <summary>
        /// Checks the dispatcher thread and then delegates to BuildPhysicalSkyShaderFunction.
        /// </summary>
        public Function CreatePhysicalSkyShader(ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            return BuildPhysicalSkyShaderFunction();
        }
        /// <summary>
        /// Returns early when there is no background. The angle written here matches the one
        /// ModifyOptionsForEnvironment writes, so either path leaves the same rotation.
        /// </summary>
        public void ModifyRotationOfEnvironment(String optionsName, ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // it can happen that we get here, but from a batch, so we just skip out if it isn't there
            if (this.BackgroundDataModel == null)
            {
                return;
            }

            Options options = new Options();
            double adjustedBackgroundRotation = ConvertBackgroundRotation(this.BackgroundDataModel.Rotation, this.BackgroundDataModel.EnablePhysicalSky);
            // The dome angle is the fractional turn mirrored into 1 - frac. Example: a rotation of
            // pi radians on an image background gives 0.5 + 0.25 = 0.75 turns, so the angle is
            // 0.25; a rotation of 0 gives 0.75.
            options.AssignAttribute("environment_dome_rotation_angle", 1 - (adjustedBackgroundRotation - Math.Floor(adjustedBackgroundRotation)));

            trans.ModifyOptions(optionsName, options);
        }

        /// <summary>
        /// Example for the sun-sky: a rotation of pi/2 gives 0.25 turns, so the dome angle is 1 -
        /// 0.25 = 0.75. For an image, -pi/2 gives -0.25 + 0.25 = 0, and the dome angle is 1.
        /// Math.Floor keeps negative turns in range, so the written angle always lies in (0, 1].
        /// </summary>
        private double ConvertBackgroundRotation(float rot, bool isSunSky)
        {
            // Converts radians to turns; image backgrounds get an extra quarter turn that the
            // sun-and-sky shader does not.
            float result = rot / (float)(Math.PI * 2);
            if (!isSunSky)
            {
                result += (float)0.25;
            }
            return result;
        }

        /// <summary>
        /// Writes all dome and ground options for the current background, sets the camera's
        /// backplate colour, and removes the background colour attribute when it must not apply. It
        /// returns early while no background is mapped.
        /// </summary>
        public void ModifyOptionsForEnvironment(String optionsName, ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // sometimes we are called when we aren't fully built, so just exit out if that
            // is the case.
            if (this.BackgroundDataModel == null)
            {
                return;
            }

            Options options = new Options();

            options.AssignAttribute("environment_dome_position", Float3.Origin);
            options.AssignAttribute("environment_dome_orientation", Float3.YAxis);
            options.AssignAttribute("environment_dome_radius", this.BackgroundDataModel.Radius);
            // Only BackgroundType.Sphere maps to "sphere"; every other type, Gumdrop included,
            // becomes "hemisphere".
            options.AssignAttribute("environment_dome_mode", this.BackgroundDataModel.BackgroundType == BackgroundType.Sphere ? "sphere" : "hemisphere");
            // With the sky on, brightness is carried by the sky shader's multiplier, so the dome
            // intensity stays at 1.
            float environmentIntensity = this.BackgroundDataModel.EnablePhysicalSky ? 1.0f : this.BackgroundDataModel.Brightness;
            options.AssignAttribute("environment_function_intensity", environmentIntensity);
            options.AssignAttribute("environment_dome_ground", this.BackgroundDataModel.EnableGroundShadow);
            options.AssignAttribute("environment_dome_ground_shadow_intensity", this.BackgroundDataModel.ShadowIntensity);
            options.AssignAttribute("environment_dome_ground_position", Float3.Origin);
            options.AssignAttribute("environment_dome_ground_orientation", Float3.YAxis);
            options.AssignAttribute("environment_dome_ground_connect_to_environment", true);
            options.AssignAttribute("environment_dome_ground_visible_from_below", false);
            if (this.BackgroundDataModel.EnablePhysicalSky == false)
            {
                options.AssignAttribute("environment_dome_ground_texturescale", this.BackgroundDataModel.ImageCenterHeight);
            }
            else
            {
                // The sky uses a fixed ground texture scale of 0.5, while ImageCenterHeight feeds
                // the sky shader's horizon_height instead.
                options.AssignAttribute("environment_dome_ground_texturescale", 0.5f);
            }

            double adjustedBackgroundRotation = ConvertBackgroundRotation(this.BackgroundDataModel.Rotation, this.BackgroundDataModel.EnablePhysicalSky);
            options.AssignAttribute("environment_dome_rotation_angle", 1 - (adjustedBackgroundRotation - Math.Floor(adjustedBackgroundRotation)));
            options.AssignAttribute("environment_dome_rotation_axis", Float3.YAxis);

            // Reflection that is off or effectively zero is sent as -1 rather than as a tiny
            // positive value.
            float reflectivity = (this.BackgroundDataModel.EnableReflection && this.BackgroundDataModel.Reflectivity > 0.000001f) ? this.BackgroundDataModel.Reflectivity : -1;
            options.AssignAttribute("environment_dome_ground_reflectivity", new Color4F(reflectivity));
            // Glossiness grows with the fifth power of the converted roughness, so the value is 1
            // at zero and 500001 when the converted value is 1.
            options.AssignAttribute("environment_dome_ground_glossiness", 500000.0d * Math.Pow(MaterialConverter.ConvertRoughnessToReflGloss(this.BackgroundDataModel.GroundReflectionRoughness), 5) + 1.0);

            // The background colour attribute is set only when the image is shown in the
            // environment only and no active backplate exists; in every other case it is deleted
            // after the options are applied.
            bool hideBackgroundOutsideOfEnvironment = (this.BackgroundDataModel != null && !this.BackgroundDataModel.ShowInEnvironmentOnly || this.BackgroundPlateDataModel != null && this.BackgroundPlateDataModel.Active);
            if(!hideBackgroundOutsideOfEnvironment)
                options.AssignAttribute("iray_background_color", this.BackgroundDataModel.BackgroundColor.Exponentiate(this.animationCurrents.CurrentCamera != null ? this.animationCurrents.CurrentCamera.GammaCorrection : 1.0f) * 0.96f);

            // With no active backplate and environment-only display, the gamma-corrected colour
            // scaled by 0.96 becomes the backplate colour; -1 in every channel clears it.
            if ((this.BackgroundPlateDataModel == null || !this.BackgroundPlateDataModel.Active) && this.BackgroundDataModel.ShowInEnvironmentOnly)
            {
                Color4F nonClippedBackgroundColor = this.BackgroundDataModel.BackgroundColor.Exponentiate(this.animationCurrents.CurrentCamera != null ? this.animationCurrents.CurrentCamera.GammaCorrection : 1.0f) * 0.96f;
                trans.SetBackplateColor(this.CameraName, nonClippedBackgroundColor.r, nonClippedBackgroundColor.g, nonClippedBackgroundColor.b, nonClippedBackgroundColor.a);
            }
            else
                trans.SetBackplateColor(this.CameraName, -1, -1, -1, -1);

            // The physical sky always gets a 256x256 environment resolution here, overriding
            // whatever resolution mode is current.
            if (BackgroundDataModel.EnablePhysicalSky)
            {
                options.AssignAttribute("iray_environment_resolution_x", 256);
                options.AssignAttribute("iray_environment_resolution_y", 256);
            }

            trans.ModifyOptions(optionsName, options);
            // The delete has to come after ModifyOptions so that an attribute written by an
            // earlier call is removed in the same transaction.
            if (hideBackgroundOutsideOfEnvironment)
                trans.DeleteAttribute(optionsName, "iray_background_color");
        }

        /// <summary>
        /// Releases the texture map, drops environment_function and writes neutral dome options.
        /// The map is deleted with the mapper's own ImageConversion and null tone-mapping data. The
        /// shader-created flags stay set, so the shaders remain declared and a later background
        /// modifies them instead of declaring them again.
        /// </summary>
        private void SetNoBackgroundOptions(ITransactionApi trans)
        {
            if (this.textureMapper != null)
            {
                this.textureMapper.RequiresMaterialUpdate -= this.OnTextureMapperRequiresMaterialUpdate;
                this.documentMapper.DeleteTextureMap(this.textureMapper.TextureDataModel, this.textureMapper.ImageConversion, null, trans);
            }

            this.textureMapper = null;

            trans.DeleteAttribute(this.OptionsName, "environment_function");

            Options options = new Options();

            options.AssignAttribute("environment_dome_position", Float3.Origin);
            options.AssignAttribute("environment_dome_orientation", Float3.YAxis);
            options.AssignAttribute("environment_dome_radius", 100.0f);
            options.AssignAttribute("environment_dome_mode", "sphere");
            options.AssignAttribute("environment_function_intensity", 1.0f);
            options.AssignAttribute("environment_dome_ground", true);
            options.AssignAttribute("environment_dome_ground_position", Float3.Origin);
            options.AssignAttribute("environment_dome_ground_orientation", Float3.YAxis);
            options.AssignAttribute("environment_dome_ground_texturescale", 0);
            options.AssignAttribute("environment_dome_rotation_angle", (float)(0 * Math.PI * 2));
            options.AssignAttribute("environment_dome_rotation_axis", Float3.YAxis);
            options.AssignAttribute("environment_dome_ground_reflectivity", new Color4F(-1));
            options.AssignAttribute("environment_dome_ground_glossiness", 500000f);
            options.AssignAttribute("iray_background_color", Color4F.Black);
            trans.ModifyOptions(this.OptionsName, options);
            trans.DeleteAttribute(OptionsName, "iray_background_color");
            trans.SetBackplateColor(this.CameraName, -1, -1, -1, -1);
        }

        /// <summary>
        /// Dispatches on the property name. Each branch runs only the steps that property affects,
        /// in its own transaction, and every path, including unmatched names, ends with the env_*
        /// attribute update.
        /// </summary>
        void BackgroundDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new PropertyChangedDelegate(BackgroundDataModelPropertyChanged), new Object[] { sender, e });
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (e.PropertyName == "Texture")
            {
                // Rebuilds only when the texture actually differs. Example: no mapper and a
                // non-null texture rebuilds; an existing mapper whose TextureDataModel is the same
                // instance as the new texture does nothing.
                if (this.textureMapper == null ? this.BackgroundDataModel.Texture != null : this.textureMapper.TextureDataModel != this.BackgroundDataModel.Texture)
                {
                    using (ITransactionApi trans = this.PushTransaction())
                    {
                        // The isBackground flag is taken from the old mapper before it is
                        // replaced.
                        this.BuildTextureMapper(trans, this.textureMapper == null || !this.textureMapper.IsHDR);
                        this.ModifyBackgroundShader(trans);
                        this.ModifyRotationOfEnvironment(this.OptionsName, trans);
                    }
                }
            }
            else if (e.PropertyName == "BackgroundType" 
                     || e.PropertyName == "Radius"
                     || e.PropertyName == "ShadowIntensity" 
                     || e.PropertyName == "EnableReflection" 
                     || e.PropertyName == "Reflectivity"
                     || e.PropertyName == "GroundReflectionRoughness" 
                     || e.PropertyName == "ImageCenterHeight" 
                     || e.PropertyName == "BackgroundColor" 
                     || (e.PropertyName == "Brightness" && !this.BackgroundDataModel.EnablePhysicalSky))
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                }
            }
            else if (e.PropertyName == "ShowInEnvironmentOnly")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.UpdateBackplateStatus(trans);
                    this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                }
            }
            else if (e.PropertyName == "EnablePhysicalSky" || e.PropertyName == "PhysicalSkyData" || (e.PropertyName == "Brightness" && this.BackgroundDataModel.EnablePhysicalSky))
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    // The texture is rebuilt when the sky is enabled, or turned off on a
                    // background with an image texture; otherwise this just switches the shader.
                    if (this.BackgroundDataModel.EnablePhysicalSky || (e.PropertyName == "EnablePhysicalSky" && this.BackgroundDataModel.Texture != null))
                    {
                        this.BuildTextureMapper(trans, true);
                    }
                    this.ModifyBackgroundShader(trans);
                }
            }
            else if (e.PropertyName == "Rotation")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.ModifyRotationOfEnvironment(this.OptionsName, trans);
                }
            }
            else if (e.PropertyName == "GammaCorrection" || e.PropertyName == "FlipImageX")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.BuildTextureMapper(trans, true);
                    this.ModifyBackgroundShader(trans);
                }
            }
            else
            {
                // Any other property, such as EnableGroundShadow or FadedGroundShadow, modifies
                // the shader, which also rewrites the dome options, and then reapplies the
                // rotation.
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.ModifyBackgroundShader(trans);
                    this.ModifyRotationOfEnvironment(this.OptionsName, trans);
                }
            }
            this.UpdateEnvironmentAttributes();
        }

        /// <summary>
        /// Active changes both the backplate and the colour options, so both are refreshed.
        /// FillBackground changes the addressing mode and UV operations, and Texture needs a new
        /// lookup. Other plate properties reach only the env_* attribute update at the end.
        /// </summary>
        void BackgroundPlateDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new PropertyChangedDelegate(BackgroundPlateDataModelPropertyChanged), new Object[] { sender, e });
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (e.PropertyName == "Active")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.UpdateBackplateStatus(trans);
                    this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                }
            }
            else if (e.PropertyName == "FillBackground")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.UpdateBackplateStatus(trans);
                }
            }
            else if (e.PropertyName == "Texture")
            {
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.BuildBackplateData(trans);
                    this.ModifyOptionsForEnvironment(this.OptionsName, trans);
                }
            }
            this.UpdateEnvironmentAttributes();
        }

        /// <summary>
        /// Subscribed in StartMapping. A size change matters only for an active plate, whose
        /// letterbox ratios depend on the viewport aspect, and it rebuilds the whole backplate.
        /// </summary>
        void ViewportInformationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new PropertyChangedDelegate(ViewportInformationPropertyChanged), new Object[] { sender, e });
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (e.PropertyName == "CurrentSize")
            {
                if (this.BackgroundPlateDataModel == null || !this.BackgroundPlateDataModel.Active)
                    return;
                using (ITransactionApi trans = this.PushTransaction())
                {
                    this.BuildBackplateData(trans);
                }
            }
        }

        /// <summary>
        /// Builds the backplate for an active plate; for a missing or inactive plate it clears the
        /// camera's backplate function but leaves any existing lookup mapper in place.
        /// </summary>
        private void UpdateBackplateStatus(ITransactionApi trans)
        {
            if (this.BackgroundPlateDataModel != null && this.BackgroundPlateDataModel.Active)
            {
                this.BuildBackplateData(trans);
            }
            else
            {
                this.SetNoBackplateOptions(trans);
            }
        }

        #region Setup Sequence

        /// <summary>
        /// Precondition: BackgroundDataModel is non-null. Switching between image and sky repoints
        /// environment_function at the other shader and leaves the previous one declared. The dome
        /// options are rewritten at the end because intensity and ground scale depend on the mode.
        /// </summary>
        public void ModifyBackgroundShader(ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (this.BackgroundDataModel.EnablePhysicalSky == false)
            {
                Function hdrFunction = this.CreateHDRSphereShader();

                // The first call declares the shader and later calls modify it; the flags stay
                // true until Destroy.
                if (this.environmentShaderCreated)
                {
                    trans.ModifyShader(this.EnvironmentShader, hdrFunction);
                }
                else
                {
                    trans.DeclareShader(this.EnvironmentShader, hdrFunction);
                }
                this.environmentShaderCreated = true;

                // Must reference the environment shader when we know the shader has been created.
                Options options = new Options();
                Ref r = new Ref();
                r.Reference = this.EnvironmentShader;
                options.AssignAttribute("environment_function", r);

                trans.ModifyAttributes(this.OptionsName, options);
            }
            else
            {
                Function sunnSkyFunction = this.CreatePhysicalSkyShader(trans);
                if (this.physicalSkyShaderCreated)
                {
                    trans.ModifyShader(this.PhysicalSkyShader, sunnSkyFunction);
                }
                else
                {
                    trans.DeclareShader(this.PhysicalSkyShader, sunnSkyFunction);
                }

                // Must reference the environment shader when we know the shader has been created.
                Options options = new Options();
                Ref r = new Ref();
                r.Reference = this.PhysicalSkyShader;
                options.AssignAttribute("environment_function", r);

                trans.ModifyAttributes(this.OptionsName, options);

                this.physicalSkyShaderCreated = true;
            }

            this.ModifyOptionsForEnvironment(this.OptionsName, trans);
        }

        /// <summary>
        /// Requires MapCurrentBackground to have set animationCurrents. Because MapBackground
        /// removes its handler before adding it, calling this after MapCurrentBackground does not
        /// subscribe the background twice.
        /// </summary>
        public override void StartMapping()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.MapBackground(this.animationCurrents.CurrentBackground);
            this.IsMapping = true;
            this.viewportInformation.PropertyChanged += ViewportInformationPropertyChanged;
        }

        /// <summary>
        /// Detaches from the data models and the viewport but sends nothing to the renderer; the
        /// shaders, options and texture maps stay in place until Destroy.
        /// </summary>
        public override void CeaseMapping()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.UnMapCamera();
            this.UnMapBackground();
            this.UnMapBackplate();
            this.IsMapping = false;
            this.viewportInformation.PropertyChanged -= ViewportInformationPropertyChanged;
        }

        /// <summary>
        /// The backplate lookup is destroyed before CeaseMapping, because UnMapBackplate drops the
        /// lookup reference without destroying it.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.DestroyBackplateLookup(trans);
            this.CeaseMapping();

            if (this.animationCurrents!= null)
            {
                this.animationCurrents.CurrentsChanged -= ProjectCurrentsCurrentsChanged;
            }

            // environment_function is removed before the shaders it refers to are deleted.
            if (this.environmentShaderCreated || this.physicalSkyShaderCreated)
            {
                trans.DeleteAttribute(this.OptionsName, "environment_function");
            }

            if (this.environmentShaderCreated)
            {
                // The background colour attribute is removed only in the image-shader branch; the
                // sky branch deletes just the shader.
                trans.DeleteAttribute(this.OptionsName, "iray_background_color");
                trans.Delete(this.EnvironmentShader);
                this.environmentShaderCreated = false;
            }

            if (this.physicalSkyShaderCreated)
            {
                trans.Delete(this.PhysicalSkyShader);
            }
            
        }
        #endregion

        #region Change Image Resolution
        /// <summary>
        /// Switches to quick resolution once and records the start time. The restore is scheduled
        /// through the delayed batch operator and does not happen inline.
        /// </summary>
        private void StartSmallEnvironmentMode()
        {
            if (this.smallModeEnabled)
            {
                return;
            }

            this.smallModeEnabled = true;
            this.smallModeStartedTime = DateTime.Now;
            using (ITransactionApi trans = this.PushTransaction())
            {
                this.SetQuickResolution(this.OptionsName, trans);
            }
            // The delayed operator calls back later to restore normal resolution.
            this.delayedBatchOperator.Invoke("Re-res environment " + this.EnvironmentShader, this.ReturnToNormalMode);
        }

        /// <summary>
        /// Example: if the callback comes 1 second after quick mode started, a 50 ms timer queues
        /// another callback, and this repeats until more than 4000 ms have passed, when normal
        /// resolution is restored.
        /// </summary>
        private void ReturnToNormalMode()
        {
            if (!this.smallModeEnabled)
            {
                return;
            }

            // It still takes a moment to quick mode the lighting.
            // So we do it again 4 seconds afterwards.
            if ((DateTime.Now - this.smallModeStartedTime).TotalMilliseconds > (4 * 1000))
            {
                this.ChangeToNormalMode();
                return;
            }

            // Dispatcher.CurrentDispatcher is the dispatcher of the calling thread, so the tick
            // runs on the thread that invoked this callback.
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            timer.Tick += (tickSender, tickArgs) =>
                              {
                                  QueueReturnToNormalMode();
                                  // Stopping inside the tick makes the timer one-shot.
                                  timer.Stop();
                              };
            timer.Start();
        }

        private void QueueReturnToNormalMode()
        {
            this.delayedBatchOperator.Invoke("Re-res environment " + this.EnvironmentShader, this.ReturnToNormalMode);
        }

        /// <summary>
        /// Skips all work, including the slow-frame notice, when full mode is already set. Textured
        /// image backgrounds use the texture's own resolution.
        /// </summary>
        public void SetFullResolutionMode()
        {
            if (this.currentResMode == 2)
            {
                return;
            }
            this.currentResMode = 2;
            // The user is told the next frame will be slow before the full resolution is applied.
            this.slowFrameManager.NextFrameWillBeParticularlySlow(RenderingOptionsResource.EnvironmentMapper_Computing_Environment_Lighting_ProgressState);
            using (ITransactionApi trans = this.PushTransaction())
            {
                Options options = new Options();
                if (this.BackgroundDataModel != null && !this.BackgroundDataModel.EnablePhysicalSky && textureMapper!=null)
                {
                    options.AssignAttribute("iray_environment_resolution_x", this.textureMapper.Resolution.x);
                    options.AssignAttribute("iray_environment_resolution_y", this.textureMapper.Resolution.y);
                }
                else
                {
                    // Sky or untextured environments use 1024x512 in full mode, 128x64 in normal
                    // mode, and 32x16 in quick mode for the sky.
                    options.AssignAttribute("iray_environment_resolution_x", 1024);	
                    options.AssignAttribute("iray_environment_resolution_y", 512);	
                }
                trans.ModifyOptions(this.OptionsName, options);
                if (this.environmentShaderCreated)
                {
                    Function environment = new Function();
                    environment.FunctionDecl = "mdl::base::environment_spherical(texture_2d)";
                    environment.AssignAttribute("rotation", (float)(4 * Math.PI));
                    trans.ModifyShader(this.EnvironmentShader, environment);
                }
            }
        }

        /// <summary>
        /// Clears the quick-mode flag before restoring, so later queued callbacks to
        /// ReturnToNormalMode return at once.
        /// </summary>
        private void ChangeToNormalMode()
        {
            if (!this.smallModeEnabled)
            {
                return;
            }
            this.smallModeEnabled = false;
            using (ITransactionApi trans = this.PushTransaction())
            {
                this.SetNormalResolution(this.OptionsName, trans);
            }
        }

        /// <summary>
        /// Public path to normal resolution. It leaves smallModeEnabled untouched, and the
        /// currentResMode guard in SetNormalResolution still applies.
        /// </summary>
        public void SetNormalResolutionMode()
        {
            using (ITransactionApi trans = this.PushTransaction())
            {
                this.SetNormalResolution(this.OptionsName, trans);
            }
        }

        /// <summary>
        /// Normal mode keeps a textured image background at its full texture resolution; skies and
        /// untextured backgrounds drop to 128x64.
        /// </summary>
        private void SetNormalResolution(String optionsName, ITransactionApi trans)
        {
            if (this.currentResMode == 1)
            {
                return;
            }
            this.currentResMode = 1;
            Options renderOptions = new Options();
            if (this.BackgroundDataModel != null && !this.BackgroundDataModel.EnablePhysicalSky && textureMapper!=null)
            {
                renderOptions.AssignAttribute("iray_environment_resolution_x", this.textureMapper.Resolution.x);
                renderOptions.AssignAttribute("iray_environment_resolution_y", this.textureMapper.Resolution.y);
            }
            else
            {
                renderOptions.AssignAttribute("iray_environment_resolution_x", 128);
                renderOptions.AssignAttribute("iray_environment_resolution_y", 64);
            }
            trans.ModifyOptions(optionsName, renderOptions);
        }

        /// <summary>
        /// Reads BackgroundDataModel without a null check, so it relies on a background being
        /// mapped.
        /// </summary>
        private void SetQuickResolution(String optionsName, ITransactionApi trans)
        {
            if (this.currentResMode == 0)
            {
                return;
            }
            this.currentResMode = 0;
            Options renderOptions = new Options();
            if (this.BackgroundDataModel.EnablePhysicalSky == false)
            {
                renderOptions.AssignAttribute("iray_environment_resolution_x", 256);
                renderOptions.AssignAttribute("iray_environment_resolution_y", 128);
            }
            else
            {
                renderOptions.AssignAttribute("iray_environment_resolution_x", 32);
                renderOptions.AssignAttribute("iray_environment_resolution_y", 16);
            }
            trans.ModifyOptions(optionsName, renderOptions);
        }
        #endregion

        /// <summary>
        /// Runs only when the API asks for env_* options. It mirrors the background and plate
        /// settings as raw values; rotation, for example, is sent in radians here, while the dome
        /// angle is sent in turns.
        /// </summary>
        private void UpdateEnvironmentAttributes(ITransactionApi trans = null)
        {
            if (this.BackgroundDataModel == null)
            {
                return;
            }

            if (this.Transactor.Api.Details.EnvironmentAssignEnvOptions)
            {
                // Without a transaction one is pushed and this method re-enters with it.
                if (trans == null)
                {
                    using (ITransactionApi t = this.Transactor.PushTransaction())
                    {
                        this.UpdateEnvironmentAttributes(t);
                    }
                    return;
                }

                Options environmentOptions = new Options();

                if (this.textureMapper != null)
                {
                    environmentOptions.AssignAttribute("env_hdri", this.textureMapper.ImageName);
                    environmentOptions.AssignAttribute("env_flipImageX", this.BackgroundDataModel.FlipImageX);
                    environmentOptions.AssignAttribute("env_height", this.BackgroundDataModel.ImageCenterHeight);
                    // env_flatten is true only for the Gumdrop background type.
                    environmentOptions.AssignAttribute("env_flatten", this.BackgroundDataModel.BackgroundType == BackgroundType.Gumdrop);
                }
                else
                {
                    // Without a texture mapper only an empty image name is sent; the flip, height
                    // and flatten attributes are not written in that case.
                    environmentOptions.AssignAttribute("env_hdri", "");
                }


                // A lookup mapper can outlive deactivation, so Active is checked as well.
                if (this.backplateLookupMapper != null && this.BackgroundPlateDataModel.Active)
                {
                    Ref backplateRef = new Ref();
                    backplateRef.Reference = this.backplateLookupMapper.ImageName;
                    environmentOptions.AssignAttribute("env_backplate", backplateRef);
                    environmentOptions.AssignAttribute("env_fillBackground", this.BackgroundPlateDataModel.FillBackground);
                    environmentOptions.AssignAttribute("env_ishdrfileasbackplate", this.IsHdrAddedAsBackplate());
                }
                else
                {
                    Ref backplateRef = new Ref();
                    backplateRef.Reference = "";
                    environmentOptions.AssignAttribute("env_backplate", backplateRef);
                }

                environmentOptions.AssignAttribute("env_matte", this.BackgroundDataModel.ShowInEnvironmentOnly);
                environmentOptions.AssignAttribute("env_brightness", this.BackgroundDataModel.Brightness);
                environmentOptions.AssignAttribute("env_backgroundColor", this.BackgroundDataModel.BackgroundColor);
                environmentOptions.AssignAttribute("env_rotation", this.BackgroundDataModel.Rotation);

                environmentOptions.AssignAttribute("env_radius", this.BackgroundDataModel.Radius);
                environmentOptions.AssignAttribute("env_enableGroundShadow", this.BackgroundDataModel.EnableGroundShadow);
                environmentOptions.AssignAttribute("env_fadedGround", this.BackgroundDataModel.FadedGroundShadow);
                environmentOptions.AssignAttribute("env_shadowIntensity", this.BackgroundDataModel.ShadowIntensity);
                environmentOptions.AssignAttribute("env_enableReflection", this.BackgroundDataModel.EnableReflection);
                environmentOptions.AssignAttribute("env_reflectivity", this.BackgroundDataModel.Reflectivity);
                environmentOptions.AssignAttribute("env_GroundReflectionRoughness", this.BackgroundDataModel.GroundReflectionRoughness);
                // Always true so that the receiver sees a change even when no other value differs.
                environmentOptions.AssignAttribute("env_changed", true); // hack, but we want this to be set independent the value, so it is always true

                trans.ModifyOptions(OptionsName, environmentOptions);
            }
        }


        #region Physical Sky
        /// <summary>
        /// Builds the sun-and-sky function from the background's PhysicalSkyData. The sun direction
        /// is computed from longitude, latitude, UTC offset and time of day, so changing any of
        /// them moves the sun.
        /// </summary>
        private Function BuildPhysicalSkyShaderFunction()
        {
            float latitude = this.BackgroundDataModel.PhysicalSkyData.Latitude;
            float longitude = this.BackgroundDataModel.PhysicalSkyData.Longitude;
            TimeSpan utcOffset = this.BackgroundDataModel.PhysicalSkyData.TimeZoneUtcOffset();
            DateTime timeOfDay = this.BackgroundDataModel.PhysicalSkyData.Time;
            Float3 sunDirection = SunAngleCalculator.CalculateSunVector(longitude, latitude, utcOffset, timeOfDay);

            Function skyShader = new Function();
            skyShader.FunctionDecl = "mdl::base::sun_and_sky(bool,float,color,float,float,float,float,float,color,color,float3,float,float,float,bool,int,bool)";
            skyShader.AssignAttribute("on", true);
            // The user brightness is scaled by 0.05 for the sky multiplier.
            skyShader.AssignAttribute("multiplier", this.BackgroundDataModel.Brightness * 0.05f);
            skyShader.AssignAttribute("haze", this.BackgroundDataModel.PhysicalSkyData.Haze);
            skyShader.AssignAttribute("redblueshift", this.BackgroundDataModel.PhysicalSkyData.RedBlueShift);
            skyShader.AssignAttribute("saturation", this.BackgroundDataModel.PhysicalSkyData.Saturation);
            skyShader.AssignAttribute("horizon_blur", this.BackgroundDataModel.PhysicalSkyData.HorizonBlur);
            skyShader.AssignAttribute("ground_color", this.BackgroundDataModel.PhysicalSkyData.GroundColor.ToColor3F());
            skyShader.AssignAttribute("night_color", this.BackgroundDataModel.PhysicalSkyData.NightColor.ToColor3F());
            // The horizon height shares ImageCenterHeight with the image background's ground
            // texture scale, so one setting serves both modes.
            skyShader.AssignAttribute("horizon_height", this.BackgroundDataModel.ImageCenterHeight);
            skyShader.AssignAttribute("sun_direction", sunDirection);
            skyShader.AssignAttribute("sun_disk_intensity", this.BackgroundDataModel.PhysicalSkyData.SunIntensity);
            skyShader.AssignAttribute("sun_disk_scale", this.BackgroundDataModel.PhysicalSkyData.SunSize);
            skyShader.AssignAttribute("sun_glow_intensity", this.BackgroundDataModel.PhysicalSkyData.SunGlow);
            // Each RGB channel is scaled by 0.0000666667, about 1/15000.
            skyShader.AssignAttribute("rgb_unit_conversion", new Color3F(0.0000666667f, 0.0000666667f, 0.0000666667f)); // this scales the HDR light to give a HDR compatible output from the sun and sky shader
            skyShader.AssignAttribute("physically_scaled_sun", false);

            return skyShader;
        }
        #endregion
    }
}
