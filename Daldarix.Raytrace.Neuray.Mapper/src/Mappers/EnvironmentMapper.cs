/*
 * Maps the project's current camera, background and background plate data models onto renderer
 * transaction calls: an environment shader (a spherical HDR texture lookup or a sun-and-sky
 * function), the dome, ground and resolution options, and a backplate lookup function on the
 * camera. MapCurrentBackground stores the currents, subscribes to CurrentsChanged and maps the
 * camera and background. Once a background exists, CreateData builds the texture mapper, options
 * and shader and sets dataCreated. Later, handlers on the data models, the viewport and the
 * texture mappers move to the dispatcher thread, open a transaction and rebuild only what the
 * changed property affects. The shader names, created flags, texture mapper, backplate lookup and
 * resolution mode are shared by all these paths, and Destroy releases them at the end.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using TextureMappingImageConversionToneMappingData = Daldarix.Common.Interfaces.Image.TextureImageConversion.TextureMappingImageConversionToneMappingData;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// This class deals with the creation of the background environment, background plate, and ground shadow catcher.
    /// </summary>
    public class EnvironmentMapper : ANodeMapper, IEnvironmentMapper
    {
        #region Variables
        /// <summary>
        /// Owns the shared texture maps: BuildTextureMapper first asks it for an existing map with
        /// the same texture and conversion, creates one only when none is found, and later releases
        /// it through DeleteTextureMap.
        /// </summary>
        private readonly IDocumentMapper documentMapper;
        /// <summary>
        /// Assigned by MapCurrentBackground; StartMapping, the CurrentsChanged handler and the
        /// background color code all dereference it, so MapCurrentBackground has to run before any
        /// of them.
        /// </summary>
        private IAnimationCurrents animationCurrents;
        private readonly IUserSettings userSettings;
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly ISlowFrameManager slowFrameManager;
        private readonly IViewportInformation viewportInformation;
        /// <summary>
        /// These two flags make ModifyBackgroundShader call DeclareShader the first time a shader
        /// name is used and ModifyShader after that; Destroy reads them to decide which shader
        /// names and attributes to delete.
        /// </summary>
        private bool environmentShaderCreated;
        private bool physicalSkyShaderCreated;
        /// <summary>
        /// Set only as the last step of CreateData. Until then, camera changes only record the
        /// model, and a background change calls CreateData instead of editing existing shaders.
        /// </summary>
        private bool dataCreated;
        /// <summary>
        /// Texture map behind the HDR sphere shader; it stays null whenever the background has no
        /// texture. Its Resolution becomes the environment resolution, and its TextureName is the
        /// texture the sphere shader references.
        /// </summary>
        private ITextureMapper textureMapper;
        /// <summary>
        /// Lookup function for the background plate. It is rebuilt whenever the plate texture, the
        /// fill mode or the viewport size changes, and it is null while the plate has no texture.
        /// </summary>
        private TextureLookupMapper backplateLookupMapper;
        /// <summary>
        /// The conversion that textureMapper was found or created with. It is kept so that the next
        /// DeleteTextureMap call passes the same texture, conversion type and data key.
        /// </summary>
        private TextureMappingImageConversionToneMappingData lastConversionData;
        private TextureMappingImageConversion lastConversionType;

        /// <summary>
        /// SetQuickResolution, SetNormalResolution and SetFullResolutionMode skip their option
        /// write when this already holds their mode. The starting value of -1 matches no mode, so
        /// the first request always writes.
        /// </summary>
        private int currentResMode = -1;//0 small,1 normal,2 large
        /// <summary>
        /// ReturnToNormalMode compares this against a 4000 ms window before it leaves small mode.
        /// </summary>
        private DateTime smallModeStartedTime;//the time that small mode began being used
        private bool smallModeEnabled;// true when small mode has been enabled
        #endregion

        #region Constructors
        /// <summary>
        /// Only stores the dependencies. No events are hooked until MapCurrentBackground and
        /// StartMapping run.
        /// </summary>
        public EnvironmentMapper(ITransactor transactor, IUniqueNamer uniqueNamer, IDocumentMapper documentMapper, IUserSettings userSettings, IDelayedBatchOperator delayedBatchOperator, ISlowFrameManager slowFrameManager, IViewportInformation viewportInformation)
            : base(transactor, uniqueNamer)
        {
            this.documentMapper = documentMapper;
            this.viewportInformation = viewportInformation;
            this.slowFrameManager = slowFrameManager;
            this.delayedBatchOperator = delayedBatchOperator;
            this.userSettings = userSettings;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set by MapBackground; every options, backplate function and backplate color call targets
        /// these two renderer names.
        /// </summary>
        public string CameraName { get; private set; }
        public string OptionsName { get; private set; }
        public IBackgroundDataModel BackgroundDataModel { get; private set; }
        public ITextureMapper TextureMapper
        {
            get
            {
                return textureMapper;
            }
        }
        public IBackgroundPlateDataModel BackgroundPlateDataModel { get; private set; }
        public ICameraDataModel CameraDataModel { get; private set; }
        public string EnvironmentShader { get; private set; }
        public string PhysicalSkyShader { get; private set; }
        /// <summary>
        /// A null background makes the nullable comparison true, so EnvironmentShader is returned.
        /// PhysicalSkyShader is returned only when a background exists and has EnablePhysicalSky
        /// set.
        /// </summary>
        public string ActiveEnvironmentShader
        {
            get
            {
                return BackgroundDataModel?.EnablePhysicalSky != true ? EnvironmentShader : PhysicalSkyShader;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Maps project currents specific to background and lighting
        /// </summary>
        /// <param name="cameraName"></param>
        /// <param name="optionsName"></param>
        /// <param name="projectCurrents"></param>
        /// <param name="trans">the current transaction api</param>
        public void MapCurrentBackground(string cameraName, string optionsName, IAnimationCurrents projectCurrents, Common.Interfaces.Neuray.ITransactionApi trans)
        {
            // VerifyAccess throws when called from a thread other than the dispatcher's. When
            // Dispatcher is null, the null-conditional call skips the check.
            Dispatcher?.VerifyAccess();

            // The CurrentsChanged handler compares these currents by reference against the mapped
            // models to find what changed.
            animationCurrents = projectCurrents;
            ((IWriteableCurrents)projectCurrents).CurrentsChanged += ProjectCurrentsCurrentsChanged;

            // The camera is mapped first so that CameraDataModel's shift values are in place when
            // CreateData builds the backplate texture operations.
            MapCamera(((IWriteableCurrents)projectCurrents).CurrentCamera, trans);
            MapBackground(cameraName, optionsName, ((IWriteableCurrents)projectCurrents).CurrentBackground, ((IWriteableCurrents)projectCurrents).CurrentBackgroundPlate, ((IWriteableCurrents)projectCurrents).CurrentScene, trans);
        }

        /// <summary>
        /// On the first mapping dataCreated is still false, so this only records the camera and
        /// subscribes to it. Once data exists, it also pushes the camera's shift values into the
        /// backplate lookup.
        /// </summary>
        private void MapCamera(ICameraDataModel currentCamera, Common.Interfaces.Neuray.ITransactionApi trans)
        {
            MapCamera(currentCamera);
            if (dataCreated && backplateLookupMapper != null)
            {
                EstablishBackplateShader(trans);
            }
        }

        /// <summary>
        /// Maps global background and lighting details
        /// </summary>
        /// <param name="cameraName"></param>
        /// <param name="optionsName"></param>
        /// <param name="background"></param>
        /// <param name="plate"></param>
        /// <param name="scene"></param>
        /// <param name="trans"></param>
        public void MapBackground(string cameraName, string optionsName, IBackgroundDataModel background, IBackgroundPlateDataModel plate, ISceneDataModel scene, Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            // Both names are reserved up front through UniqueNamer, even though only the shader
            // matching EnablePhysicalSky is declared now; ModifyBackgroundShader declares the
            // other one lazily under this name if the mode flips.
            EnvironmentShader = UniqueNamer.MakeUnique("environmentshader");
            PhysicalSkyShader = UniqueNamer.MakeUnique("physicalskyshader");

            CameraName = cameraName;
            OptionsName = optionsName;
            BackgroundDataModel = background;//environment now follows the background rules
            BackgroundPlateDataModel = plate;

            // The models are recorded and subscribed before the null check. With no background,
            // nothing is built here, and CreateData runs later from the CurrentsChanged handler
            // once a background appears.
            MapBackground(background);
            MapBackplate(plate);

            if (BackgroundDataModel == null)
                return;

            // CreateData dereferences BackgroundDataModel throughout, hence the return above.
            CreateData(trans);
        }

        /// <summary>
        /// Builds all renderer data for a non-null background in one transaction: texture map, dome
        /// options, optional backplate, environment resolution, the active shader and the stellar
        /// options.
        /// </summary>
        private void CreateData(Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            // Runs first because both the resolution options and CreateHDRSphereShader below read
            // textureMapper.
            BuildTextureMapper(trans, true);

            // Writes the dome and ground options and the background or backplate color; it only
            // reads the models, so it does not depend on the backplate being built yet.
            ModifyOptionsForEnvironment(OptionsName, trans);

            if (BackgroundPlateDataModel != null && BackgroundPlateDataModel.Active)
            {
                BuildBackplateData(trans);
            }

            // A 2048x1024 background texture gives resolution 2048 by 1024; no texture gives 512
            // by 256. Setting currentResMode to 2 afterwards makes a later SetFullResolutionMode
            // call a no-op until another mode is set.
            Options updatePresets = new Options();
            if (textureMapper == null)
            {
                updatePresets.AssignAttribute("iray_environment_resolution_x", 512);
                updatePresets.AssignAttribute("iray_environment_resolution_y", 256);
            }
            else
            {
                updatePresets.AssignAttribute("iray_environment_resolution_x", textureMapper.Resolution.x);
                updatePresets.AssignAttribute("iray_environment_resolution_y", textureMapper.Resolution.y);
            }
            trans.ModifyOptions(OptionsName, updatePresets);
            currentResMode = 2;

            // Only the shader for the current mode is declared and flagged. The other is declared
            // by ModifyBackgroundShader if EnablePhysicalSky changes later.
            if (!BackgroundDataModel.EnablePhysicalSky)
            {
                Function hdrSphereShader = CreateHDRSphereShader();
                trans.DeclareShader(EnvironmentShader, hdrSphereShader);
                environmentShaderCreated = true;
                Options modifyOptions = new Options();
                modifyOptions.AssignAttribute("environment_function", new Ref { Reference = EnvironmentShader });
                trans.ModifyAttributes(OptionsName, modifyOptions);
            }
            else
            {
                Function physicalSkyFunction = CreatePhysicalSkyShader();

                trans.DeclareShader(PhysicalSkyShader, physicalSkyFunction);
                physicalSkyShaderCreated = true;

                Options modifyOptions = new Options();
                modifyOptions.AssignAttribute("environment_function", new Ref { Reference = PhysicalSkyShader });
                trans.ModifyAttributes(OptionsName, modifyOptions);
            }

            // Stellar options are written with this same transaction. dataCreated is set last, so
            // handlers that fire during setup still take the not-yet-created paths.
            UpdateStellar(trans);
            dataCreated = true;
        }

        /// <summary>
        /// Replaces textureMapper with a map matching the current background texture and
        /// conversion. isBackground is only passed on when a new map has to be created.
        /// BackgroundDataModel must be non-null.
        /// </summary>
        private void BuildTextureMapper(Common.Interfaces.Neuray.ITransactionApi trans, bool isBackground = false)
        {
            Dispatcher?.VerifyAccess();

            if (textureMapper != null)
            {
                // The old map is released with the conversion it was obtained with, before
                // lastConversionType and lastConversionData are overwritten below.
                documentMapper.DeleteTextureMap(textureMapper.TextureDataModel, lastConversionType, lastConversionData, trans);
                textureMapper.RequiresMaterialUpdate -= OnTextureMapperRequiresMaterialUpdate;
                textureMapper = null;
            }

            // With no texture, the mapper stays null. Callers then fall back to fixed resolutions,
            // and the sphere shader gets a null texture reference.
            if (BackgroundDataModel.Texture == null)
            {
                textureMapper = null;
                return;
            }

            TextureMappingImageConversion conversion;
            TextureMappingImageConversionToneMappingData conversionData;
            BuildBackgroundConversionData(out conversionData, out conversion);
            lastConversionData = conversionData;
            lastConversionType = conversion;

            // A map that already exists for this texture and conversion is reused, and its mapping
            // is not restarted.
            textureMapper = documentMapper.FindTextureMap(BackgroundDataModel.Texture, conversion, lastConversionData);

            if (textureMapper == null)
            {
                textureMapper = documentMapper.CreateTextureMap(BackgroundDataModel.Texture, conversion, lastConversionData, trans, isBackground);
                textureMapper.StartMapping();
            }

            // Subscribed for found and created maps alike. The handler rebuilds the environment
            // shader when the map reports that it needs a material update.
            textureMapper.RequiresMaterialUpdate += OnTextureMapperRequiresMaterialUpdate;
        }
        /// <summary>
        /// Builds the tone-mapping data from the background gamma and flags the needed conversions
        /// with bitwise OR. For example, gamma 2.2 with FlipImageX set gives FullToneMap |
        /// FlipHorizontal. Gamma 1 with the default OutputWhite, if that is 1, and no flip leaves
        /// None.
        /// </summary>
        private void BuildBackgroundConversionData(out TextureMappingImageConversionToneMappingData data, out TextureMappingImageConversion type)
        {
            type = TextureMappingImageConversion.None;
            data = new TextureMappingImageConversionToneMappingData();

            data.InputGamma = BackgroundDataModel.GammaCorrection;

            if (data.OutputWhite != 1.0f || data.InputGamma != 1.0f)
            {
                type |= TextureMappingImageConversion.FullToneMap;
            }
            if (BackgroundDataModel.FlipImageX)
            {
                type |= TextureMappingImageConversion.FlipHorizontal;
            }
        }

        /// <summary>
        /// Destroys any previous backplate lookup and, when the plate has a texture, creates a new
        /// color lookup for it. It then picks clamp or border addressing and applies the backplate
        /// texture operations.
        /// </summary>
        private void BuildBackplateTextureMapper(Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            if (backplateLookupMapper != null)
            {
                // Unsubscribing here mirrors the subscription at the end of this method, which is
                // made only for the IRprVizApi backend.
                if (Transactor.Api is LANLETRA.ProRender.Visualize.Api.IRprVizApi && backplateLookupMapper.AssignedTextureMapper != null)
                {
                    //We didn't listen to this guy's event before in neuray mode so let's avoid doing it here
                    backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate -= OnBackplateTextureMapperRequiresMaterialUpdate;
                }

                backplateLookupMapper.Destroy(trans);
                backplateLookupMapper = null;
            }

            // A plate without a texture leaves no lookup, so EstablishBackplateShader then clears
            // the camera's backplate function.
            if (BackgroundPlateDataModel.Texture == null)
            {
                backplateLookupMapper = null;
                return;
            }

            //note the 'using ProRender' is actually false here, as the background plate does not need to participate consistently for reflections or lighting for the photo match mode to be effective
            backplateLookupMapper = new TextureLookupMapper(Transactor, UniqueNamer, documentMapper, userSettings);
            // The lookup starts with empty operations and a white tint. The real operations are
            // applied below, once the addressing mode is set.
            backplateLookupMapper.MapTextureAssignment(BackgroundPlateDataModel.Texture, null, new TextureOperations(), TextureLookupType.Color, null, null, Color3F.White, false, trans);
            backplateLookupMapper.StartMapping();

            //important--if the background plate fills the width of the viewport exactly, then we don't want to wrap the texture lookup operation
            Int2 textureSize = backplateLookupMapper.AssignedTextureMapper.Resolution;
            // Example: a 1920x1080 plate and a 1280x720 viewport both give about 1.7778, so the
            // difference is under 0.001 and Clamp is used. A 4:3 plate in that viewport gives
            // 1.3333 against 1.7778, so Border is used.
            float bgPlateAspectRatio = ((float)textureSize.x / (float)textureSize.y);
            float viewportAspectRatio = ((float)viewportInformation.CurrentSize.x / (float)viewportInformation.CurrentSize.y);
            if (BackgroundPlateDataModel.FillBackground || Math.Abs(bgPlateAspectRatio - viewportAspectRatio) < 0.001f)
            {
                backplateLookupMapper.SetOverrideAddressingMode(TextureAddress.Clamp);
            }
            else
            {
                backplateLookupMapper.SetOverrideAddressingMode(TextureAddress.Border);
            }
            // AssignedTextureMapper must already be set after StartMapping, since its Resolution
            // is read above and in BuildBackplateTextureOperations.
            backplateLookupMapper.UpdateMaterialTextureOperations(BuildBackplateTextureOperations());

            if (Transactor.Api is LANLETRA.ProRender.Visualize.Api.IRprVizApi && backplateLookupMapper.AssignedTextureMapper != null)
            {
                //Texture image conversions need to finish before the material network is rebuilt
                backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate += OnBackplateTextureMapperRequiresMaterialUpdate;
            }
        }

        /// <summary>
        /// Computes shift and tile so that the plate maps onto the viewport, taking the camera's
        /// ShiftCenter and ShiftCrop into account. The result is combined with the plate's own
        /// TextureOperations. With no camera, the offset is (0,0) and the crop is (1,1).
        /// </summary>
        private TextureOperations BuildBackplateTextureOperations()
        {
            Float2 shiftOffset = Float2.Origin;
            Float2 shiftCrop = new Float2(1.0f, 1.0f);
            if (CameraDataModel != null)
            {
                shiftOffset = CameraDataModel.ShiftCenter;
                shiftCrop = CameraDataModel.ShiftCrop;
            }

            TextureOperations textureOps = new TextureOperations();
            // Without a lookup, there is no plate resolution to fit, so empty operations are
            // returned without combining.
            if (backplateLookupMapper == null)
                return textureOps;

            // The T axis starts mirrored, with tile -1 and shift 1. The branches below keep the
            // tile negative and add the crop back onto ShiftT.
            textureOps.ShiftT = 1.0f;
            textureOps.TileT = -1.0f;

            //note that photomatch is calculated/used in the EnvironmentMapper, not the background plate colormapper, which is a totally independent thing

            Int2 res = viewportInformation.CurrentSize;
            if (BackgroundPlateDataModel.FillBackground)
            {
                // Fill traced for a non-HDR plate: shift.y = 1 - 1 = 0. With crop (1,1) and no
                // offset, that stays 0, giving ShiftT 0 + 1 = 1 and TileT -1. With crop (0.5,0.5),
                // shift.y = (0-0.5)*0.5+0.5 = 0.25, so ShiftT becomes 0.75 and TileT -0.5.
                Float2 shift = new Float2(textureOps.ShiftS, (1.0f - textureOps.ShiftT));
                if (backplateLookupMapper.AssignedTextureMapper.IsHDR)
                {//if the backplate is an HDR, do not change the addressing mode.
                    shift = new Float2(textureOps.ShiftS, textureOps.ShiftT);
                }
                // The crop scales the shift around the texture center 0.5. Then half of the camera
                // offset is added, so a ShiftCenter x of 0.2 moves ShiftS by 0.1.
                shift = new Float2(((shift.x - 0.5f) * shiftCrop.x) + 0.5f, ((shift.y - 0.5f) * shiftCrop.y) + 0.5f);
                shift = shift + (shiftOffset * 0.5f);

                textureOps.ShiftS = shift.x;
                textureOps.ShiftT = shift.y;
                textureOps.ShiftT += shiftCrop.y;

                textureOps.TileS = shiftCrop.x;
                textureOps.TileT = -shiftCrop.y;
            }
            else
            {
                // Without fill, the axis where the plate is narrower than the viewport is
                // stretched by the ratio of the aspects. Example: a 2.0 plate in a 1.778 viewport
                // is wider, so tT = 2.0/1.778 = 1.125 and tS stays 1.
                Int2 textureSize = backplateLookupMapper.AssignedTextureMapper.Resolution;
                float bgPlateAspectRatio = ((float)textureSize.x / (float)textureSize.y);
                float viewportAspectRatio = ((float)res.x / (float)res.y);

                float tS = 1.0f;
                float tT = 1.0f;
                if (bgPlateAspectRatio > viewportAspectRatio)//if the bg plate is wider than the viewport
                {
                    tT = bgPlateAspectRatio / viewportAspectRatio;
                }
                else //viewport is wider than backplate
                {
                    tS = viewportAspectRatio / bgPlateAspectRatio;
                }

                Float2 shift = new Float2(textureOps.ShiftS, (1.0f - textureOps.ShiftT));
                if (backplateLookupMapper.AssignedTextureMapper.IsHDR)
                {//if the backplate is an HDR, do not change the addressing mode
                    shift = new Float2(textureOps.ShiftS, textureOps.ShiftT);
                }
                shift = new Float2(((shift.x - 0.5f) * shiftCrop.x) + 0.5f, ((shift.y - 0.5f) * shiftCrop.y) + 0.5f);
                shift = shift + (shiftOffset * 0.5f);

                // The -(t-1)/2 term recenters the stretched range. Continuing the example for a
                // non-HDR plate with no crop or offset: shift.y = 0, so ShiftT = -0.0625 + 0 +
                // 1.125 = 1.0625 and TileT = -1.125. With tS = 1, ShiftS keeps the shift computed
                // above.
                textureOps.ShiftS = (-(tS - 1) / 2) + (tS * shift.x);
                textureOps.ShiftT = (-(tT - 1) / 2) + (tT * shift.y);
                textureOps.ShiftT += shiftCrop.y * tT;

                textureOps.TileS = shiftCrop.x * tS;
                textureOps.TileT = -shiftCrop.y * tT;
            }

            // The computed operations are combined with the plate's own TextureOperations by
            // CombineTextureOperations.
            return TextureOperations.CombineTextureOperations(BackgroundPlateDataModel.TextureOperations, textureOps);
        }

        /// <summary>
        /// Opens a new transaction, since the texture map raises this outside any mapping call.
        /// ModifyBackgroundShader also rewrites the environment options.
        /// </summary>
        private void OnTextureMapperRequiresMaterialUpdate(object sender, EventArgs e)
        {
            //modified the background texture - we need to update the environment lookup function
            using (var trans = PushTransaction())
                ModifyBackgroundShader(trans);
        }

        /// <summary>
        /// Only subscribed on the IRprVizApi backend. The lookup is refreshed with the current
        /// operations, and the stellar options are updated in the same transaction.
        /// </summary>
        private void OnBackplateTextureMapperRequiresMaterialUpdate(object sender, EventArgs e)
        {
            //modified the bg plate texture - we need to update the backplate lookup function
            using (var trans = PushTransaction())
            {
                EstablishBackplateShader(trans);
                UpdateStellar(trans);
            }
        }

        /// <summary>
        /// Rechecks the camera, background and plate in turn by reference and remaps only the ones
        /// that changed. Each step opens its own transaction, and a final UpdateStellar opens
        /// another.
        /// </summary>
        private void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            // Invoke is synchronous: the handler runs again on the dispatcher thread and this call
            // returns after it finishes.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new EventHandler<EventArgs>(ProjectCurrentsCurrentsChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            if (CameraDataModel != animationCurrents.CurrentCamera)
            {
                UnMapCamera();
                if (animationCurrents.CurrentCamera != null)
                {
                    MapCamera(animationCurrents.CurrentCamera);
                    using (var trans = PushTransaction())
                    {
                        // A new camera brings new shift values, so the backplate is rebuilt or
                        // cleared by UpdateBackplateStatus.
                        UpdateBackplateStatus(trans);
                    }
                }
            }

            if (BackgroundDataModel != animationCurrents.CurrentBackground)
            {
                UnMapBackground();
                if (animationCurrents.CurrentBackground != null)
                {
                    MapBackground(animationCurrents.CurrentBackground);
                    using (var trans = PushTransaction())
                    {
                        // On a background swap, the texture mapper is rebuilt in every case. When
                        // data already exists, the shader, rotation, backplate and resolution are
                        // then patched in place; otherwise CreateData builds everything for the
                        // first time.
                        BuildTextureMapper(trans, true);
                        if (dataCreated)
                        {
                            ModifyBackgroundShader(trans);
                            ModifyRotationOfEnvironment(OptionsName, trans);
                            UpdateBackplateStatus(trans);
                            Options updatePresets = new Options();
                            if (textureMapper == null)
                            {
                                updatePresets.AssignAttribute("iray_environment_resolution_x", 512);
                                updatePresets.AssignAttribute("iray_environment_resolution_y", 256);
                            }
                            else
                            {
                                updatePresets.AssignAttribute("iray_environment_resolution_x", textureMapper.Resolution.x);
                                updatePresets.AssignAttribute("iray_environment_resolution_y", textureMapper.Resolution.y);
                            }
                            trans.ModifyOptions(OptionsName, updatePresets);
                            // Mirrors CreateData: the texture resolution, or 512 by 256 with no
                            // texture, is recorded as full resolution mode.
                            currentResMode = 2;
                        }
                        else
                            CreateData(trans);
                    }
                }
                else
                {
                    // With no background, the environment function is removed and the dome is
                    // reset to fixed values by SetNoBackgroundOptions.
                    using (var trans = PushTransaction())
                    {
                        SetNoBackgroundOptions(trans);
                    }
                }
            }

            if (BackgroundPlateDataModel != animationCurrents.CurrentBackgroundPlate)
            {
                // The lookup is destroyed before unmapping, while its texture mapper is still
                // reachable for unsubscribing.
                using (var trans = PushTransaction())
                    DestroyBackplateLookup(trans);
                UnMapBackplate();
                if (animationCurrents.CurrentBackgroundPlate != null)
                {
                    MapBackplate(animationCurrents.CurrentBackgroundPlate);
                    if (animationCurrents.CurrentBackgroundPlate.Active)
                    {
                        using (var trans = PushTransaction())
                        {
                            BuildBackplateData(trans);
                            // ModifyOptionsForEnvironment runs after the plate work in each
                            // branch, because the background color and backplate color it writes
                            // depend on whether the plate is active.
                            ModifyOptionsForEnvironment(OptionsName, trans);
                        }
                    }
                    else
                    {
                        using (var trans = PushTransaction())
                        {
                            SetNoBackplateOptions(trans);
                            ModifyOptionsForEnvironment(OptionsName, trans);
                        }
                    }
                }
                else
                {
                    using (var trans = PushTransaction())
                    {
                        SetNoBackplateOptions(trans);
                        ModifyOptionsForEnvironment(OptionsName, trans);
                    }
                }
            }

            // Called without a transaction, so UpdateStellar opens its own when the backend needs
            // it.
            UpdateStellar();
        }

        /// <summary>
        /// Records the camera and listens for shift changes. A null camera is stored without
        /// subscribing.
        /// </summary>
        private void MapCamera(ICameraDataModel currentCamera)
        {
            CameraDataModel = currentCamera;
            if (CameraDataModel != null)
            {
                CameraDataModel.PropertyChanged += CameraDataModel_PropertyChanged;
            }
        }

        private void UnMapCamera()
        {
            if (CameraDataModel != null)
            {
                CameraDataModel.PropertyChanged -= CameraDataModel_PropertyChanged;
            }

            CameraDataModel = null;
        }

        /// <summary>
        /// Only ShiftCenter and ShiftCrop are read by BuildBackplateTextureOperations, so other
        /// camera properties are ignored here.
        /// </summary>
        private void CameraDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Marshals to the dispatcher thread before touching mapper state, in the same way as
            // the other handlers.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new PropertyChangedDelegate(CameraDataModel_PropertyChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            if (e.PropertyName == "ShiftCenter" || e.PropertyName == "ShiftCrop")
            {
                // Nothing is pushed before CreateData has run or while no plate lookup exists.
                if (dataCreated && backplateLookupMapper != null)
                {
                    using (var trans = PushTransaction())
                        EstablishBackplateShader(trans);
                }
            }
        }

        /// <summary>
        /// Stops listening to the current background and clears it. Renderer data is left in place.
        /// </summary>
        private void UnMapBackground()
        {
            Dispatcher?.VerifyAccess();

            if (BackgroundDataModel != null)
            {
                BackgroundDataModel.PropertyChanged -= BackgroundDataModelPropertyChanged;
            }
            BackgroundDataModel = null;
        }

        private void MapBackground(IBackgroundDataModel curCam)
        {
            Dispatcher?.VerifyAccess();

            BackgroundDataModel = curCam;
            if (BackgroundDataModel == null)
                return;

            // Removing the handler before adding it keeps a single subscription when the same
            // model is mapped twice, for example by MapBackground and then StartMapping.
            BackgroundDataModel.PropertyChanged -= BackgroundDataModelPropertyChanged;
            BackgroundDataModel.PropertyChanged += BackgroundDataModelPropertyChanged;
        }

        /// <summary>
        /// Stops listening to the plate and its lookup's texture map, but leaves the lookup and the
        /// camera's backplate function as they are.
        /// </summary>
        private void UnMapBackplate()
        {
            Dispatcher?.VerifyAccess();

            if (BackgroundPlateDataModel != null)
            {
                BackgroundPlateDataModel.PropertyChanged -= BackgroundPlateDataModelPropertyChanged;
            }

            if (Transactor.Api is LANLETRA.ProRender.Visualize.Api.IRprVizApi && backplateLookupMapper != null && backplateLookupMapper.AssignedTextureMapper != null)
            {
                //We didn't listen to this guy's event before in neuray mode so let's avoid doing it here
                backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate -= OnBackplateTextureMapperRequiresMaterialUpdate;
            }

            BackgroundPlateDataModel = null;
            // The lookup is kept until a plate change or Destroy releases it.
        }

        /// <summary>
        /// Records the plate and subscribes to it; a null plate is stored as is.
        /// </summary>
        private void MapBackplate(IBackgroundPlateDataModel backgroundPlate)
        {
            Dispatcher?.VerifyAccess();

            BackgroundPlateDataModel = backgroundPlate;
            if (BackgroundPlateDataModel == null)
                return;

            backgroundPlate.PropertyChanged += BackgroundPlateDataModelPropertyChanged;
        }

        /// <summary>
        /// Rebuilds the plate lookup, points the camera's backplate function at it, and refreshes
        /// the stellar options, in that order, so the shader uses the new lookup's name.
        /// </summary>
        private void BuildBackplateData(Common.Interfaces.Neuray.ITransactionApi neuray)
        {
            BuildBackplateTextureMapper(neuray);
            EstablishBackplateShader(neuray);
            UpdateStellar(neuray);
        }

        /// <summary>
        /// Refreshes the lookup's operations from the current camera and viewport and sets the
        /// camera's backplate function. A missing lookup passes null, which clears the function.
        /// </summary>
        private void EstablishBackplateShader(Common.Interfaces.Neuray.ITransactionApi neuray)
        {
            string backplateTextureName = null;
            var backplateOps = BuildBackplateTextureOperations();
            if (backplateLookupMapper != null)
            {
                backplateLookupMapper.UpdateMaterialTextureOperations(backplateOps);
                backplateTextureName = backplateLookupMapper.TextureLookupShaderName;
            }
            neuray.SetBackplateFunction(CameraName, backplateTextureName);
        }

        /// <summary>
        /// Clears the camera's backplate function but keeps the lookup, so reactivating the plate
        /// rebuilds it through BuildBackplateData.
        /// </summary>
        private void SetNoBackplateOptions(Common.Interfaces.Neuray.ITransactionApi neuray)
        {
            neuray.SetBackplateFunction(CameraName, null);
        }

        /// <summary>
        /// Does nothing when there is no lookup; otherwise it unsubscribes on IRprVizApi, destroys
        /// the lookup in the given transaction and clears the field.
        /// </summary>
        private void DestroyBackplateLookup(Common.Interfaces.Neuray.ITransactionApi trans)
        {
            if (backplateLookupMapper == null)
                return;
            if (Transactor.Api is LANLETRA.ProRender.Visualize.Api.IRprVizApi && backplateLookupMapper.AssignedTextureMapper != null)
            {
                backplateLookupMapper.AssignedTextureMapper.RequiresMaterialUpdate -= OnBackplateTextureMapperRequiresMaterialUpdate;
            }
            backplateLookupMapper.Destroy(trans);
            backplateLookupMapper = null;
        }

        /// <summary>
        /// Builds an environment_spherical call bound to textureMapper's texture, or a null
        /// reference when there is no background texture.
        /// </summary>
        private Function CreateHDRSphereShader()
        {
            Dispatcher?.VerifyAccess();

            Function hdrSphereShader = new Function { FunctionDecl = "mdl::base::environment_spherical(texture_2d)" };
            if (textureMapper != null)
            {
                hdrSphereShader.AssignAttribute("texture", new Ref { Reference = textureMapper.TextureName });
            }
            else
            {
                hdrSphereShader.AssignAttribute("texture", new Ref { Reference = null });
            }

            return hdrSphereShader;
        }

        /// <summary>
        /// Builds the sun_and_sky call from PhysicalSkyData. The sun direction comes from
        /// longitude, latitude and the sky's time, with that time's UTC offset in the machine's
        /// local time zone. BackgroundDataModel must be non-null.
        /// </summary>
        public Function CreatePhysicalSkyShader()
        {
            Dispatcher?.VerifyAccess();

            var latitude = BackgroundDataModel.PhysicalSkyData.Latitude;
            var longitude = BackgroundDataModel.PhysicalSkyData.Longitude;
            var timeZone = TimeZone.CurrentTimeZone;
            Float3 sunVec = SunAngleCalculator.CalculateSunVector(longitude, latitude, timeZone.GetUtcOffset(BackgroundDataModel.PhysicalSkyData.Time), BackgroundDataModel.PhysicalSkyData.Time);

            Function physicalSkyFunction = new Function
            {
                FunctionDecl = "mdl::base::sun_and_sky(bool,float,color,float,float,float,float,float,color,color,float3,float,float,float,bool,int,bool)"
            };

            physicalSkyFunction.AssignAttribute("on", true);
            // Brightness is scaled here instead of through environment_function_intensity, which
            // ModifyOptionsForEnvironment fixes at 1 for physical sky. Brightness 20 gives
            // multiplier 1.0.
            physicalSkyFunction.AssignAttribute("multiplier", BackgroundDataModel.Brightness * 0.05f);//first multiplier here is adapted from design team brightness value
            physicalSkyFunction.AssignAttribute("haze", BackgroundDataModel.PhysicalSkyData.Haze);
            physicalSkyFunction.AssignAttribute("redblueshift", BackgroundDataModel.PhysicalSkyData.RedBlueShift);
            physicalSkyFunction.AssignAttribute("saturation", BackgroundDataModel.PhysicalSkyData.Saturation);
            physicalSkyFunction.AssignAttribute("horizon_blur", BackgroundDataModel.PhysicalSkyData.HorizonBlur);
            physicalSkyFunction.AssignAttribute("ground_color", BackgroundDataModel.PhysicalSkyData.GroundColor.ToColor3F());
            physicalSkyFunction.AssignAttribute("night_color", BackgroundDataModel.PhysicalSkyData.NightColor.ToColor3F());
            physicalSkyFunction.AssignAttribute("horizon_height", BackgroundDataModel.ImageCenterHeight);
            physicalSkyFunction.AssignAttribute("sun_direction", sunVec);
            physicalSkyFunction.AssignAttribute("sun_disk_intensity", BackgroundDataModel.PhysicalSkyData.SunIntensity);
            physicalSkyFunction.AssignAttribute("sun_disk_scale", BackgroundDataModel.PhysicalSkyData.SunSize);
            physicalSkyFunction.AssignAttribute("sun_glow_intensity", BackgroundDataModel.PhysicalSkyData.SunGlow);
            physicalSkyFunction.AssignAttribute("rgb_unit_conversion", new Color3F(0.0000666667f, 0.0000666667f, 0.0000666667f));
            physicalSkyFunction.AssignAttribute("physically_scaled_sun", false);

            return physicalSkyFunction;
        }

        /// <summary>
        /// Rewrites only the dome rotation angle, using the same conversion as
        /// ModifyOptionsForEnvironment. Nothing is written when no background is mapped.
        /// </summary>
        public void ModifyRotationOfEnvironment(string optionsName,Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            if (BackgroundDataModel == null)
                return;

            Options updateOptions = new Options();

            var neurayBackgroundRotation = ConvertBackgroundRotation(BackgroundDataModel.Rotation, BackgroundDataModel.EnablePhysicalSky);
            // The angle is 1 minus the fractional part, so it lies in (0, 1]. For an HDR
            // background at rotation π/2: 0.25 + 0.25 = 0.5, so the angle is 0.5. For physical sky
            // at rotation 0, the fraction is 0, so the angle is 1.0.
            updateOptions.AssignAttribute("environment_dome_rotation_angle", 1.0 - (neurayBackgroundRotation - Math.Floor(neurayBackgroundRotation)));
            trans.ModifyOptions(optionsName, updateOptions);
        }

        /// <summary>
        /// Turns a rotation in radians into turns, rot/(2π), and adds a quarter turn for HDR
        /// backgrounds only. For example, π gives 0.5 for sun and sky and 0.75 for HDR; -π/2 with
        /// sun and sky gives -0.25, which the callers' floor turns into fraction 0.75 and angle
        /// 0.25.
        /// </summary>
        private double ConvertBackgroundRotation(float rot, bool isSunSky)
        {
            //These numbers deserve an explanation: We're dealing with two different conventions to properties such as "rotation" in our main application.  
            //In my head, the sun and sky model is defined by: 
            //- a rotation around the UP axis; 
            //- then a rotation of the environment map around the rotational axis; 
            //- and finally there's something called a sun_direction.  
            //However, in the HDRi image rotation case there is no since in defining a sun direction.
            //The confusing detail is that the application should smartly know whether the user is in Sun case or HDRi case, but it doesn't really do that well, the lighting dummy rotations are different in different cases.
            //So the proscribed solution is a bit different for these two cases.  In the sun/sky case we are at least dealing with an angle % inversion externally to the function settings. 
            //This inversion is something needed in the n2n app to replicate backward compatiblity from material work.
            //so of course I hacked in a change here for this backward compat.  I should consider redefining the files after a few more missteps...

            float rotationMultiplier = rot / (2.0f * (float)Math.PI);
            if (!isSunSky)
            {
                rotationMultiplier += 0.25f;
            }
            return rotationMultiplier;
        }

        /// <summary>
        /// Writes every dome, ground, rotation and reflection option in one ModifyOptions call. It
        /// also sets the camera's backplate color and adds or removes iray_background_color
        /// depending on whether the background or an active plate is shown. Nothing happens when no
        /// background is mapped.
        /// </summary>
        public void ModifyOptionsForEnvironment(string optionsName,Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            if (BackgroundDataModel == null)
                return;

            Options modifyOptions = new Options();

            modifyOptions.AssignAttribute("environment_dome_position", Float3.Origin);
            modifyOptions.AssignAttribute("environment_dome_orientation", Float3.YAxis);
            modifyOptions.AssignAttribute("environment_dome_radius", BackgroundDataModel.Radius);
            modifyOptions.AssignAttribute("environment_dome_mode", BackgroundDataModel.BackgroundType == BackgroundType.Sphere ? "sphere" : "hemisphere");
            // Physical sky carries its brightness in the shader multiplier, so only HDR
            // backgrounds pass Brightness as the intensity.
            var attr = BackgroundDataModel.EnablePhysicalSky ? 1.0f : BackgroundDataModel.Brightness;//For physical sky (sun & sky), set environment function intensity to 1.0f
            modifyOptions.AssignAttribute("environment_function_intensity", attr);
            modifyOptions.AssignAttribute("environment_dome_ground", BackgroundDataModel.EnableGroundShadow);
            modifyOptions.AssignAttribute("environment_dome_ground_shadow_intensity", BackgroundDataModel.ShadowIntensity);
            modifyOptions.AssignAttribute("environment_dome_ground_position", Float3.Origin);
            modifyOptions.AssignAttribute("environment_dome_ground_orientation", Float3.YAxis);//yup
            modifyOptions.AssignAttribute("environment_dome_ground_connect_to_environment", true);
            modifyOptions.AssignAttribute("environment_dome_ground_visible_from_below", false);

            // HDR backgrounds use ImageCenterHeight as the ground texture scale; physical sky
            // always uses 0.5.
            if (!BackgroundDataModel.EnablePhysicalSky)
            {
                modifyOptions.AssignAttribute("environment_dome_ground_texturescale", BackgroundDataModel.ImageCenterHeight);
            }
            else {
                modifyOptions.AssignAttribute("environment_dome_ground_texturescale", 0.5f);
            }
            //There are many cases to consider here (what if the user is in that weird case where he has changed HDRI image but not sun sky and changes the slider?!?! GAHHHH!)
            //right now, in the non-sunshader case (the 'old-world' HDRi lighting), we change the sign of this number - it happens to be an odd back-compat decision.
            var neurayBackgroundRotation = ConvertBackgroundRotation(BackgroundDataModel.Rotation, BackgroundDataModel.EnablePhysicalSky);
            modifyOptions.AssignAttribute("environment_dome_rotation_angle", 1.0 - (neurayBackgroundRotation - Math.Floor(neurayBackgroundRotation)));
            modifyOptions.AssignAttribute("environment_dome_rotation_axis", Float3.YAxis);//yup
            // A disabled reflection, or a reflectivity of 0.000001 or less, is sent as -1 in every
            // channel.
            float reflectivity = BackgroundDataModel.EnableReflection && BackgroundDataModel.Reflectivity > 0.000001f ? BackgroundDataModel.Reflectivity : -1.0f;
            modifyOptions.AssignAttribute("environment_dome_ground_reflectivity", new Color4F(reflectivity));
            // If the gloss value from the roughness conversion is 0.5, the glossiness is 500000 *
            // 0.5^5 + 1 = 15626. A gloss of 0 gives 1.
            modifyOptions.AssignAttribute("environment_dome_ground_glossiness", 500000.0 * Math.Pow((double)MaterialConverter.ConvertRoughnessToReflGloss(BackgroundDataModel.GroundReflectionRoughness), 5.0) + 1.0);

            bool optionsSetBackground = (BackgroundDataModel != null && !BackgroundDataModel.ShowInEnvironmentOnly) || (BackgroundPlateDataModel != null && BackgroundPlateDataModel.Active);
            // Example: a background color channel of 0.5 with camera gamma 2.2 gives 0.5^2.2 ≈
            // 0.2176, times 0.96 ≈ 0.2089.
            if (!optionsSetBackground)
            {
                // The colour is raised to the camera gamma and scaled by 0.96. Without a
                // current camera, no gamma is applied.
                Color4F bgColor = BackgroundDataModel.BackgroundColor.Exponentiate(animationCurrents.CurrentCamera != null ? animationCurrents.CurrentCamera.GammaCorrection : 1.0f) * 0.96f;
                modifyOptions.AssignAttribute("iray_background_color", bgColor);//this deserves a mention - we don't have this option when we are using an environment and a background plate, but of course if we don't have a background plate, we need this
            }

            // The camera backplate gets the solid background color only when no active plate
            // exists and the background is shown in the environment only. Every other case writes
            // -1 in all four channels.
            if (BackgroundPlateDataModel == null || !BackgroundPlateDataModel.Active)
            {
                if (BackgroundDataModel.ShowInEnvironmentOnly)
                {
                    Color4F bgColor = BackgroundDataModel.BackgroundColor.Exponentiate(animationCurrents.CurrentCamera != null ? animationCurrents.CurrentCamera.GammaCorrection : 1.0f) * 0.96f;
                    trans.SetBackplateColor(CameraName, bgColor.r, bgColor.g, bgColor.b, bgColor.a);
                }
                else
                    trans.SetBackplateColor(CameraName, -1, -1, -1, -1);//turn it off if we want to see the environment
            }
            else
            {
                trans.SetBackplateColor(CameraName, -1, -1, -1, -1);
            }
            // Physical sky always gets 256 by 256 here, whatever currentResMode holds, and
            // currentResMode is left unchanged.
            if (BackgroundDataModel.EnablePhysicalSky)
            {
                modifyOptions.AssignAttribute("iray_environment_resolution_x", 256);
                modifyOptions.AssignAttribute("iray_environment_resolution_y", 256);
            }
            trans.ModifyOptions(optionsName, modifyOptions);

            // The deletion comes after ModifyOptions, so a color left from an earlier call with no
            // plate or background is removed once the background or plate takes over.
            if (optionsSetBackground)
                trans.DeleteAttribute(optionsName, "iray_background_color");
        }

        /// <summary>
        /// Drops the environment when no background is mapped: it releases the texture map, removes
        /// the environment function, writes fixed dome defaults and clears the camera backplate
        /// color.
        /// </summary>
        private void SetNoBackgroundOptions(Common.Interfaces.Neuray.ITransactionApi trans)
        {
            if (textureMapper != null)
            {
                textureMapper.RequiresMaterialUpdate -= OnTextureMapperRequiresMaterialUpdate;
                // The map is released with a null conversion data argument, not with
                // lastConversionData.
                documentMapper.DeleteTextureMap(textureMapper.TextureDataModel, textureMapper.ImageConversion, null, trans);
            }
            textureMapper = null;

            // With the attribute removed, the options no longer reference either environment
            // shader.
            trans.DeleteAttribute(OptionsName, "environment_function");
            Options modifyOptions = new Options();

            modifyOptions.AssignAttribute("environment_dome_position", Float3.Origin);
            modifyOptions.AssignAttribute("environment_dome_orientation", Float3.YAxis);
            modifyOptions.AssignAttribute("environment_dome_radius", 100.0f);
            modifyOptions.AssignAttribute("environment_dome_mode", "sphere");
            modifyOptions.AssignAttribute("environment_function_intensity", 1.0f);
            modifyOptions.AssignAttribute("environment_dome_ground", true);
            modifyOptions.AssignAttribute("environment_dome_ground_position", Float3.Origin);
            modifyOptions.AssignAttribute("environment_dome_ground_orientation", Float3.YAxis);
            modifyOptions.AssignAttribute("environment_dome_ground_texturescale", 0);
            modifyOptions.AssignAttribute("environment_dome_rotation_angle", 0.0f);
            modifyOptions.AssignAttribute("environment_dome_rotation_axis", Float3.YAxis);

            modifyOptions.AssignAttribute("environment_dome_ground_reflectivity", new Color4F(-1));
            modifyOptions.AssignAttribute("environment_dome_ground_glossiness", 500000.0f);

            modifyOptions.AssignAttribute("iray_background_color", Color4F.Black);//this - very black color is the platform  default in nonDL apps - see ApplyBaseModeOptions
            trans.ModifyOptions(OptionsName, modifyOptions);
            trans.DeleteAttribute(OptionsName, "iray_background_color");//turn it off if we want to see the environment

            trans.SetBackplateColor(CameraName, -1, -1, -1, -1);
        }

        /// <summary>
        /// Picks the smallest update for the changed property, then refreshes the stellar options.
        /// </summary>
        private void BackgroundDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new PropertyChangedDelegate(BackgroundDataModelPropertyChanged), sender, e);
                return;
            }
            // Brightness is split by EnablePhysicalSky. For an HDR background it only feeds
            // environment_function_intensity, so an options update is enough; for sun and sky it
            // feeds the shader multiplier, so the shader is rebuilt.
            Dispatcher?.VerifyAccess();

            // The texture is rebuilt only when it really differs: with no mapper, when a texture
            // has now been set; otherwise, when the mapper's texture model is not the background's
            // texture.
            if (e.PropertyName == "Texture")
            {
                //modified the type of the texture's Operations
                if (textureMapper == null ? BackgroundDataModel.Texture != null : textureMapper.TextureDataModel != BackgroundDataModel.Texture)
                {
                    using (var trans = PushTransaction())
                    {
                        // isBackground is true when there was no mapper or the old map was not
                        // HDR; replacing an HDR map passes false.
                        BuildTextureMapper(trans, textureMapper == null || !textureMapper.IsHDR);
                        ModifyBackgroundShader(trans);
                        ModifyRotationOfEnvironment(OptionsName, trans);
                    }
                }
            }
            else if (e.PropertyName == "BackgroundType"
                || e.PropertyName == "Radius" || e.PropertyName == "ShadowIntensity" || e.PropertyName == "EnableReflection"
                || e.PropertyName == "Reflectivity" || e.PropertyName == "GroundReflectionRoughness"
                || e.PropertyName == "ImageCenterHeight" || e.PropertyName == "BackgroundColor"
                || (e.PropertyName == "Brightness" && !BackgroundDataModel.EnablePhysicalSky))
            {
                //needs to change the dome type - single option changed
                using (var trans = PushTransaction())
                    ModifyOptionsForEnvironment(OptionsName, trans);
            }
            else if (e.PropertyName == "ShowInEnvironmentOnly")
            {
                //turns a background plate on and off
                using (var trans = PushTransaction())
                {
                    // ShowInEnvironmentOnly changes both the backplate status and whether
                    // iray_background_color is written, so both updates run in one transaction.
                    UpdateBackplateStatus(trans);

                    ModifyOptionsForEnvironment(OptionsName, trans);
                }
            }
            else if (e.PropertyName == "EnablePhysicalSky" || e.PropertyName == "PhysicalSkyData" || (e.PropertyName == "Brightness" && BackgroundDataModel.EnablePhysicalSky))
            {
                // EnablePhysicalSky switches between the two shaders; PhysicalSkyData and sky
                // brightness change the sun_and_sky arguments.
                using (var trans = PushTransaction())
                {
                    ModifyBackgroundShader(trans);
                }
            }
            else if (e.PropertyName == "Rotation")
            {
                //only the rotation option changes - no need to rebuild the shader and textures
                using (var trans = PushTransaction())
                    ModifyRotationOfEnvironment(OptionsName, trans);
            }
            else if (e.PropertyName == "GammaCorrection" || e.PropertyName == "FlipImageX")//note: if we fixed the textures we wouldn't need the flipImageX here.
            {
                //Rebuild the shader and textures
                using (var trans = PushTransaction())
                {
                    // Gamma and horizontal flip are part of the texture conversion key, so a
                    // different texture map has to be found or created.
                    BuildTextureMapper(trans, true);
                    ModifyBackgroundShader(trans);
                }
            }
            else
            {
                //brightness, exposure
                using (var trans = PushTransaction())
                {
                    // Any other property rebuilds the shader and rotation, and
                    // ModifyBackgroundShader also rewrites the environment options.
                    ModifyBackgroundShader(trans);
                    ModifyRotationOfEnvironment(OptionsName, trans);
                }
            }
            UpdateStellar();
        }

        /// <summary>
        /// Only Active, FillBackground and Texture trigger renderer work here; every property
        /// change still refreshes the stellar options.
        /// </summary>
        private void BackgroundPlateDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new PropertyChangedDelegate(BackgroundPlateDataModelPropertyChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            if (e.PropertyName == "Active")
            {
                using (var trans = PushTransaction())
                {
                    // Active decides whether the lookup is rebuilt or the backplate function is
                    // cleared. ModifyOptionsForEnvironment then adjusts the background and
                    // backplate colors to match.
                    UpdateBackplateStatus(trans);
                    ModifyOptionsForEnvironment(OptionsName, trans);
                }
            }
            else if (e.PropertyName == "FillBackground")
            {
                // FillBackground changes both the addressing mode and the tiling, so the whole
                // lookup is rebuilt.
                using (var trans = PushTransaction())
                    BuildBackplateData(trans);
            }
            else if (e.PropertyName == "Texture")
            {
                using (var trans = PushTransaction())
                {
                    BuildBackplateData(trans);
                    ModifyOptionsForEnvironment(OptionsName, trans);
                }
            }
            UpdateStellar();
        }

        /// <summary>
        /// Subscribed in StartMapping and removed in CeaseMapping. A size change alters the
        /// viewport aspect ratio that the addressing mode and the shift and tile values are
        /// computed from.
        /// </summary>
        private void ViewportInformationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new PropertyChangedDelegate(ViewportInformationPropertyChanged), sender, e);
                return;
            }
            Dispatcher?.VerifyAccess();

            if (e.PropertyName == "CurrentSize")
            {
                // With no active plate, there is nothing sized to the viewport to rebuild.
                if (BackgroundPlateDataModel == null || !BackgroundPlateDataModel.Active)
                    return;

                using (Common.Interfaces.Neuray.ITransactionApi trans = PushTransaction())
                    BuildBackplateData(trans);
            }
        }


        /// <summary>
        /// Rebuilds the plate lookup when the plate is active; otherwise it only clears the
        /// camera's backplate function.
        /// </summary>
        private void UpdateBackplateStatus(Common.Interfaces.Neuray.ITransactionApi neuray)
        {
            if (BackgroundPlateDataModel != null && BackgroundPlateDataModel.Active)
            {
                BuildBackplateData(neuray);
            }
            else//if there's a background plate, don't do the background options
            {
                SetNoBackplateOptions(neuray);
            }
        }
        #endregion

        /// <summary>
        /// Declares or modifies the shader for the current mode, points environment_function at it
        /// and then rewrites the environment options, which also depend on EnablePhysicalSky.
        /// BackgroundDataModel must be non-null.
        /// </summary>
        public void ModifyBackgroundShader(Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            if (!BackgroundDataModel.EnablePhysicalSky)//hdri setting
            {
                Function hdrSphereShader = CreateHDRSphereShader();
                if (environmentShaderCreated)
                    trans.ModifyShader(EnvironmentShader, hdrSphereShader);
                else
                    trans.DeclareShader(EnvironmentShader, hdrSphereShader);
                environmentShaderCreated = true;

                Options modifyOptions = new Options();
                modifyOptions.AssignAttribute("environment_function", new Ref { Reference = EnvironmentShader });
                trans.ModifyAttributes(OptionsName, modifyOptions);
            }
            else//sun/sky setting
            {
                Function physicalSkyFunction = CreatePhysicalSkyShader();
                if (physicalSkyShaderCreated)
                    trans.ModifyShader(PhysicalSkyShader, physicalSkyFunction);
                else
                    trans.DeclareShader(PhysicalSkyShader, physicalSkyFunction);

                Options modifyOptions = new Options();
                modifyOptions.AssignAttribute("environment_function", new Ref { Reference = PhysicalSkyShader });
                trans.ModifyAttributes(OptionsName, modifyOptions);
                physicalSkyShaderCreated = true;
            }

            // Needed after either branch: intensity, ground texture scale, rotation and sky
            // resolution all differ between HDR and sun-and-sky mode.
            ModifyOptionsForEnvironment(OptionsName, trans);
        }

        /// <summary>
        /// Requires MapCurrentBackground to have set animationCurrents, since the cast result is
        /// dereferenced. Re-mapping the background adds no second handler, because MapBackground
        /// unsubscribes first.
        /// </summary>
        public override void StartMapping()
        {
            Dispatcher?.VerifyAccess();

            MapBackground(((IWriteableCurrents)animationCurrents).CurrentBackground);
            IsMapping = true;
            viewportInformation.PropertyChanged += ViewportInformationPropertyChanged;
        }

        /// <summary>
        /// Unhooks all model and viewport events but leaves every renderer object in place.
        /// </summary>
        public override void CeaseMapping()
        {
            Dispatcher?.VerifyAccess();

            UnMapCamera();
            UnMapBackground();
            UnMapBackplate();
            IsMapping = false;
            viewportInformation.PropertyChanged -= ViewportInformationPropertyChanged;
        }

        /// <summary>
        /// Destroys the backplate lookup first, while the plate is still mapped, then unhooks
        /// events and deletes the environment attribute and any shader that was declared.
        /// </summary>
        public override void Destroy(Common.Interfaces.Neuray.ITransactionApi trans)
        {
            Dispatcher?.VerifyAccess();

            DestroyBackplateLookup(trans);
            CeaseMapping();
            if (animationCurrents != null)
            {
                ((IWriteableCurrents)animationCurrents).CurrentsChanged -= ProjectCurrentsCurrentsChanged;
            }
            // The environment_function attribute is removed before the shaders it may reference
            // are deleted.
            if (environmentShaderCreated || physicalSkyShaderCreated)
            {
                trans.DeleteAttribute(OptionsName, "environment_function");
            }

            if (environmentShaderCreated)
            {
                trans.DeleteAttribute(OptionsName, "iray_background_color");
                trans.Delete(EnvironmentShader);
                environmentShaderCreated = false;
            }

            if (physicalSkyShaderCreated)
            {
                trans.Delete(PhysicalSkyShader);
            }
        }

        #region Update Type Methods
        /// <summary>
        /// Drops to quick resolution once and schedules the return to normal. Repeated calls while
        /// small mode is on do nothing.
        /// </summary>
        private void StartSmallEnvironmentMode()
        {
            if (smallModeEnabled)
                return;

            smallModeEnabled = true;
            smallModeStartedTime = DateTime.Now;

            using (var trans = PushTransaction())
            {
                SetQuickResolution(OptionsName, trans);
            }

            // The batch operation is keyed by a string that includes the environment shader name.
            delayedBatchOperator.Invoke("Re-res environment " + EnvironmentShader, ReturnToNormalMode);
        }

        /// <summary>
        /// Leaves small mode only after it has lasted more than 4000 ms. Earlier calls schedule
        /// another try instead.
        /// </summary>
        private void ReturnToNormalMode()
        {
            if (!smallModeEnabled)
                return;

            //I don't like how this has to work - but ultimately we need to stop randomly hanging during quick re-resing.  So if a quick re-resing is performed during that time it might get stuck using the small environment map
            //This will wait a bit before revering and then re-queue a revert request if it knows a big adjustment is happening
            if ((DateTime.Now - smallModeStartedTime).TotalMilliseconds > 4000)
            {
                ChangeToNormalMode();
            }
            else
            {
                // A Background-priority timer on the current dispatcher waits 50 ms, then queues
                // the check again through the batch operator.
                var t = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Threading.Dispatcher.CurrentDispatcher);
                t.Interval = new TimeSpan(0, 0, 0, 0, 50);
                // The timer stops in its first tick, so each timer requeues exactly once.
                t.Tick += (a, b) => { QueueReturnToNormalMode(); t.Stop(); };
                t.Start();
            }
        }

        private void QueueReturnToNormalMode()
        {
            delayedBatchOperator.Invoke("Re-res environment " + EnvironmentShader, ReturnToNormalMode);
        }

        /// <summary>
        /// Raises the environment resolution unless full mode is already recorded. The slow frame
        /// manager is told before the options change.
        /// </summary>
        public void SetFullResolutionMode()
        {
            if (currentResMode == 2)
                return;
            currentResMode = 2;
            slowFrameManager.NextFrameWillBeParticularlySlow(RenderingOptionsResource.EnvironmentMapper_Computing_Environment_Lighting_ProgressState);
            using (var trans = PushTransaction())
            {
                Options updatePresets = new Options();
                // An HDR background with a texture map uses the texture's own size, for example
                // 4096 by 2048. Physical sky, a missing map or no background falls back to 1024 by
                // 512.
                if (BackgroundDataModel != null && !BackgroundDataModel.EnablePhysicalSky && textureMapper != null)
                {
                    updatePresets.AssignAttribute("iray_environment_resolution_x", textureMapper.Resolution.x);
                    updatePresets.AssignAttribute("iray_environment_resolution_y", textureMapper.Resolution.y);
                }
                else
                {
                    updatePresets.AssignAttribute("iray_environment_resolution_x", 1024);
                    updatePresets.AssignAttribute("iray_environment_resolution_y", 512);
                }
                trans.ModifyOptions(OptionsName, updatePresets);

                if (environmentShaderCreated)
                {
                    Function fun = new Function();
                    fun.FunctionDecl = "mdl::base::environment_spherical(texture_2d)";
                    fun.AssignAttribute("rotation", (float)(Math.PI * 4));

                    trans.ModifyShader(EnvironmentShader, fun);
                }
            }
        }

        /// <summary>
        /// Clears small mode and writes normal resolution, unless that mode is already recorded.
        /// </summary>
        private void ChangeToNormalMode()
        {
            if (!smallModeEnabled)
                return;

            smallModeEnabled = false;
            using (var trans = PushTransaction())
                SetNormalResolution(OptionsName, trans);
        }

        /// <summary>
        /// Does not touch smallModeEnabled, so a pending ReturnToNormalMode can still run later; it
        /// then finds mode 1 and writes nothing.
        /// </summary>
        public void SetNormalResolutionMode()
        {
            using (var trans = PushTransaction())
                SetNormalResolution(OptionsName, trans);
        }

        /// <summary>
        /// For an HDR texture, normal mode uses the same texture size as full mode; otherwise it
        /// uses 128 by 64, below the 1024 by 512 full fallback.
        /// </summary>
        private void SetNormalResolution(string optionsName, Common.Interfaces.Neuray.ITransactionApi trans)
        {
            if (currentResMode == 1)
                return;
            currentResMode = 1;
            Options updatePresets = new Options();
            if (BackgroundDataModel != null && !BackgroundDataModel.EnablePhysicalSky && textureMapper != null)
            {
                updatePresets.AssignAttribute("iray_environment_resolution_x", textureMapper.Resolution.x);
                updatePresets.AssignAttribute("iray_environment_resolution_y", textureMapper.Resolution.y);
            }
            else
            {
                updatePresets.AssignAttribute("iray_environment_resolution_x", 128);
                updatePresets.AssignAttribute("iray_environment_resolution_y", 64);
            }
            trans.ModifyOptions(optionsName, updatePresets);
        }
        /// <summary>
        /// Quick mode uses 256 by 128 for HDR and 32 by 16 for physical sky. BackgroundDataModel
        /// must be non-null here.
        /// </summary>
        private void SetQuickResolution(string optionsName, Common.Interfaces.Neuray.ITransactionApi trans)
        {
            if (currentResMode == 0)
                return;
            currentResMode = 0;

            Options updatePresets = new Options();

            if (!BackgroundDataModel.EnablePhysicalSky)//hdri setting
            {
                updatePresets.AssignAttribute("iray_environment_resolution_x", 256);
                updatePresets.AssignAttribute("iray_environment_resolution_y", 128);
            }
            else
            {
                updatePresets.AssignAttribute("iray_environment_resolution_x", 32);
                updatePresets.AssignAttribute("iray_environment_resolution_y", 16);
            }
            trans.ModifyOptions(optionsName, updatePresets);
        }

        /// <summary>
        /// This method only populates values if the backend is the stellar (test rendering) or ProRender backend
        /// </summary>
        /// <param name="trans"></param>
        private void UpdateStellar(Common.Interfaces.Neuray.ITransactionApi trans = null)
        {
            // Every option written below reads the background, so nothing is sent without one.
            if (BackgroundDataModel == null)
                return;

            // Only the IStellarApi and IRprVizApi backends receive these options; for any other
            // backend this method does nothing.
            if (Transactor.Api is IStellarApi || Transactor.Api is LANLETRA.ProRender.Visualize.Api.IRprVizApi)//It is sufficient to just check if the api is not null I think - but I don't want to burden either interface with this...
            {
                // Callers without a transaction get one from the Transactor, and the method calls
                // itself once with it.
                if (trans == null)
                {
                    using (var t = Transactor.PushTransaction())
                    {
                        UpdateStellar(t);
                    }
                }
                else
                {
                    Options options = new Options();
                    // env_hdri carries the texture image name for an HDR background with a map;
                    // for physical sky or no map it is set to false.
                    if (!BackgroundDataModel.EnablePhysicalSky && textureMapper != null)
                    {
                        options.AssignAttribute("env_hdri", textureMapper.ImageName);
                        options.AssignAttribute("env_rotation", BackgroundDataModel.Rotation);
                        options.AssignAttribute("env_flipImageX", BackgroundDataModel.FlipImageX);
                        options.AssignAttribute("env_matte", BackgroundDataModel.ShowInEnvironmentOnly);
                        options.AssignAttribute("env_height", BackgroundDataModel.ImageCenterHeight);
                        options.AssignAttribute("env_flatten", BackgroundDataModel.BackgroundType == BackgroundType.Gumdrop);
                    }
                    else
                    {
                        options.AssignAttribute("env_hdri", false);
                    }

                    // The backplate image is referenced only when a lookup exists and the plate is
                    // active; otherwise env_backplate is false.
                    if (backplateLookupMapper != null && BackgroundPlateDataModel != null && BackgroundPlateDataModel.Active)
                    {
                        options.AssignAttribute("env_backplate", new Ref { Reference = backplateLookupMapper.ImageName });
                        options.AssignAttribute("env_fillBackground", BackgroundPlateDataModel.FillBackground);
                    }
                    else
                    {
                        options.AssignAttribute("env_backplate", false);
                    }

                    options.AssignAttribute("env_brightness", BackgroundDataModel.Brightness);
                    options.AssignAttribute("env_backgroundColor", BackgroundDataModel.BackgroundColor);
                    options.AssignAttribute("env_radius", BackgroundDataModel.Radius);
                    options.AssignAttribute("env_enableGroundShadow", BackgroundDataModel.EnableGroundShadow);
                    options.AssignAttribute("env_shadowIntensity", BackgroundDataModel.ShadowIntensity);
                    options.AssignAttribute("env_enableReflection", BackgroundDataModel.EnableReflection);
                    options.AssignAttribute("env_reflectivity", BackgroundDataModel.Reflectivity);
                    options.AssignAttribute("env_GroundReflectionRoughness", BackgroundDataModel.GroundReflectionRoughness);
                    // env_changed is set to true on every write.
                    options.AssignAttribute("env_changed", true);

                    trans.ModifyOptions(OptionsName, options);
                }
            }
        }
        #endregion
    }
}
