/*
 * Builds and maintains, through transactions, a chain of shader nodes that samples one texture and
 * feeds it into a parameter of a named material, then keeps that chain in step as its inputs
 * change. MapTextureAssignment declares a coordinate source shader wired into the "coordinate"
 * input of a coordinate transform shader, which feeds the "uvw" input of the lookup shader; for
 * most lookup types a parameter-read shader takes the lookup output on its "s" input. Relink and
 * Unlink attach and detach the last node of that chain to the material parameter. The Update and
 * Rebuild methods either modify a shader in place or, when its function declaration changes,
 * declare a renamed replacement and restore the connections. StartMapping subscribes to change
 * events from the texture data model and the assigned texture mapper, and those events drive the
 * same rebuilds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Mapper for one texture lookup on one material parameter; it owns the shader names it
    /// generates and the current link state, and shares the texture mapper it gets from the
    /// document mapper.
    /// </summary>
    public class TextureLookupMapper : ANodeMapper
    {
        #region Events

        /// <summary>
        /// Raised only from Unlink, after the connection to the material parameter has been
        /// removed.
        /// </summary>
        public event EventHandler RequiresMaterialUpdate;

        private void InvokeRequiresMaterialUpdate()
        {
            RequiresMaterialUpdate?.Invoke(this, EventArgs.Empty);
        }

        #endregion


        #region Fields

        private readonly IDocumentMapper documentMapper;
        private readonly IUserSettings userSettings;

        /// <summary>
        /// Records whether the parameter-read shader is currently declared; Relink,
        /// RebuildTextureShader and RebuildParamShader use it to choose which shader the material
        /// or the lookup connects to.
        /// </summary>
        private bool textureParamShaderCreated;

        /// <summary>
        /// When set, replaces both the U and the V addressing mode from the texture settings in
        /// BuildTextureShader; null means the texture settings are used as they are.
        /// </summary>
        private TextureAddress? overrideAddressingMode;

        /// <summary>
        /// Image conversion that was used to find or create the current AssignedTextureMapper;
        /// UpdateMaterialTextureOperations compares a newly derived value against it to decide
        /// whether a different texture mapper is needed.
        /// </summary>
        private TextureMappingImageConversion previousTextureConversion;

        /// <summary>
        /// Fallback UV transform returned by BuildUvPostTransform when the coordinate mapping is
        /// not procedural or has an unmatched generation type; SetUvModePostTransform replaces it.
        /// </summary>
        private Matrix23 textureUvPostTransform = Matrix23.Identity;

        /// <summary>
        /// Target material name and parameter for the link; resultParameter holds the output field
        /// that BuildTextureParamReadShader last selected.
        /// </summary>
        private string linkedToMaterial, linkedToParameter, resultParameter;

        #endregion


        #region Properties

        /// <summary>
        /// Operations supplied by the material; the texture's own operations are combined with
        /// these whenever effective values are needed.
        /// </summary>
        public TextureOperations MaterialOperations { get; private set; } = new TextureOperations();

        public IInventoryTextureDataModel TextureDataModel { get; private set; }

        public Color3F ParameterColor { get; private set; }

        public TextureCoordinateMapping AssignedTextureCoordinateMapping { get; private set; }

        public ITextureMapper AssignedTextureMapper { get; private set; }

        public TextureLookupType LookupType { get; private set; }

        public bool AllowDisplacement { get; private set; }

        /// <summary>
        /// True only when displacement is allowed and the assigned texture mapper does not report a
        /// normal map, the same test that makes a bump lookup link to "displace" in Relink.
        /// </summary>
        public bool IsCurrentDisplacement => AllowDisplacement && !AssignedTextureMapper.DetermineIsNormalMap();

        public string TextureParamReadShaderName { get; private set; }

        public string ImageName => AssignedTextureMapper?.ImageName;

        public string TextureLookupShaderName { get; private set; }

        public string CoordinateTransformShaderName { get; private set; }

        public string CoordinateSourceShaderName { get; private set; }

        public string CurrentTextureParamFunctionDecl { get; private set; }

        public string CurrentShaderFunctionDecl { get; private set; }

        public string CurrentCoordinateSourceFunctionDecl { get; private set; }

        /// <summary>
        /// Tracks whether the material parameter is currently connected; Relink returns at once
        /// while it is set, and Unlink does nothing while it is clear.
        /// </summary>
        public bool IsLinked { get; set; }

        #endregion


        /// <inheritdoc />
        public TextureLookupMapper(ITransactor transactor,
            IUniqueNamer uniqueNamer,
            IDocumentMapper documentMapper,
            IUserSettings userSettings) : base(transactor, uniqueNamer)
        {
            this.documentMapper = documentMapper;
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Sets up the whole shader chain for a texture assignment in one transaction. Shader names
        /// are made unique before anything is declared, the conversion is derived before the
        /// texture mapper is looked up because it is part of that lookup, and the link is made
        /// last. When a shaderGraph is passed, the texture is referenced from the graph instead and
        /// no lookup or parameter-read shader is built.
        /// </summary>
        public void MapTextureAssignment(IInventoryTextureDataModel texture,
                                         TextureCoordinateMapping tcm,
                                         TextureOperations texOps,
                                         TextureLookupType lookupType,
                                         string linkMaterial,
                                         string linkParameter,
                                         Color3F paramColor,
                                         bool allowDisplacement,
                                         ITransactionApi transaction,
                                         ShaderGraph shaderGraph = null)
        {
            // Resets the link flag so that the Relink at the end actually connects, because Relink
            // returns early while IsLinked is set.
            Dispatcher?.VerifyAccess();
            IsLinked = false;
            linkedToMaterial = linkMaterial;
            linkedToParameter = linkParameter;

            ParameterColor = paramColor;
            LookupType = lookupType;
            TextureDataModel = texture;
            AssignedTextureCoordinateMapping = tcm;
            MaterialOperations = texOps;
            AllowDisplacement = allowDisplacement;

            // With no texture data model the shared default white texture is used, and its name
            // stands in for the texture name in all generated shader names.
            string textureNodeName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";

            // Each of the four names gets a unique suffix so that several lookups of the same
            // texture, or rebuilt replacements, do not collide.
            TextureParamReadShaderName = UniqueNamer.MakeUnique("textureparamread_" + textureNodeName);
            TextureLookupShaderName = UniqueNamer.MakeUnique("texturelookup_" + textureNodeName);
            CoordinateTransformShaderName = UniqueNamer.MakeUnique("texturecoordtrans_" + textureNodeName);
            CoordinateSourceShaderName = UniqueNamer.MakeUnique("texturecoordsource_" + textureNodeName);

            TextureOperations combinedOps = MaterialOperations;
            if (TextureDataModel != null)
            {
                combinedOps = TextureOperations.CombineTextureOperations(MaterialOperations, TextureDataModel.TextureOperations);
            }
            // Derived from the combined operations before the amplification override below, so the
            // override never changes which conversion is requested.
            previousTextureConversion = DetermineTextureConversionRequirements(combinedOps);

            //if this is a bumped map, we need to override the amplification assigned from material to 1.0f
            if (texture != null && texture.TextureSettings.DoNormalMapConversion)
            {
                // For textures converted to normal maps the material amplification is replaced by
                // 1.0 in the combined operations passed to the texture mapper lookup.
                combinedOps.Amplification = 1.0f;
            }

            BuildAssignedTextureMapper(combinedOps, transaction);

            // Copies the addressing modes from the assigned texture onto the mapper's data model,
            // which BuildTextureShader later reads to set wrap_u, wrap_v and clip.
            if (AssignedTextureMapper.TextureDataModel != null)
            {
                AssignedTextureMapper.TextureDataModel.TextureSettings.AddressU = texture.TextureSettings.AddressU;
                AssignedTextureMapper.TextureDataModel.TextureSettings.AddressV = texture.TextureSettings.AddressV;
            }

            // The declaration is stored so that RebuildCoordinateSourceShader can tell whether a
            // later mapping only changes attributes or needs a different shader function.
            Function coordinateSourceShader = BuildCoordinateSourceShader(AssignedTextureCoordinateMapping);

            CurrentCoordinateSourceFunctionDecl = coordinateSourceShader.FunctionDecl;

            transaction.DeclareShader(CoordinateSourceShaderName, coordinateSourceShader);

            // Combines the procedural post transform, the material UV matrix and the texture UV
            // matrix into one coordinate transform node.
            Function uvTransformShader = BuildCoordinateTransformShader(
                AssignedTextureCoordinateMapping,
                textureUvPostTransform,
                MaterialOperations,
                AssignedTextureMapper);

            //hook up to uvw's of texture lookup shader
            transaction.DeclareShader(CoordinateTransformShaderName, uvTransformShader);
            // Feeds the generated coordinates into the transform shader's "coordinate" input, the
            // first link in the chain.
            transaction.CreateShaderConnection(CoordinateSourceShaderName, CoordinateTransformShaderName, "coordinate");

            // Graph path: the linked parameter is pointed directly at the texture name and the
            // material's shader graph is modified, so the lookup shader, the parameter-read shader
            // and Relink are all skipped.
            if (shaderGraph != null)
            {
                shaderGraph.AssignAttribute(
                    linkedToParameter,
                    new Ref { Reference = AssignedTextureMapper.TextureName });
                transaction.ModifyShaderGraph(linkedToMaterial, shaderGraph);
                return;
            }

            // The stored declaration lets RebuildTextureShader choose between modifying this
            // shader and replacing it.
            Function textureLookupFunction = BuildTextureShader();
            CurrentShaderFunctionDecl = textureLookupFunction.FunctionDecl;
            transaction.DeclareShader(TextureLookupShaderName, textureLookupFunction);

            //hook up to UVW of texture lookup shader
            transaction.CreateShaderConnection(CoordinateTransformShaderName, TextureLookupShaderName, "uvw");

            //don't create indirect texture lookup (which just lerps color by constant) if possible
            if (RequiresTextureParamShader())
            {
                Function textureParamReadFunction = BuildTextureParamReadShader();

                //create indirect texture lookup shader
                CurrentTextureParamFunctionDecl = textureParamReadFunction.FunctionDecl;
                transaction.DeclareShader(
                    TextureParamReadShaderName,
                    textureParamReadFunction
                    );
                // Must be set before Relink so that the material connects to the parameter-read
                // shader rather than to the lookup shader.
                textureParamShaderCreated = true;

                //hook up texture_2d input
                transaction.CreateShaderConnection(TextureLookupShaderName, TextureParamReadShaderName, "s");
            }

            // When texturing is disabled the chain is still built but left unlinked;
            // UpdateMaterialTextureOperations or TextureNode_PropertyChanged link it later if
            // texturing is turned on.
            if (MaterialOperations.EnableTexturing)
            {
                Relink(transaction);
            }
        }

        /// <summary>
        /// Decides whether a parameter-read shader sits between the lookup and the material. Every
        /// lookup type except BumpMap and Normal needs one; those two need one only for
        /// displacement of a non-normal-map texture. For example, Diffuse returns true, and BumpMap
        /// with AllowDisplacement false returns false.
        /// </summary>
        private bool RequiresTextureParamShader()
        {
            if (LookupType != TextureLookupType.BumpMap &&
                LookupType != TextureLookupType.Normal)
            {
                return true;
            }

            if (AllowDisplacement && !AssignedTextureMapper.DetermineIsNormalMap())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the parameter-read function, whose declaration names the texture_return field to
        /// read: "tint" by default, "mono" for single-channel lookups and for displacement. Because
        /// the field is part of FunctionDecl, switching between the two changes the declaration and
        /// makes RebuildParamShader replace the shader instead of modifying it.
        /// </summary>
        private Function BuildTextureParamReadShader()
        {
            // create function parameters for parameter color lerps
            resultParameter = "tint";

            switch (LookupType)
            {
                // A bump lookup reads "mono" only when it acts as a height map for displacement; a
                // normal map or plain bump keeps "tint", although RequiresTextureParamShader then
                // usually prevents the shader from being declared.
                case TextureLookupType.BumpMap:
                    //this is for displacement (height map)
                    if (AllowDisplacement && !AssignedTextureMapper.DetermineIsNormalMap())
                    {
                        resultParameter = "mono";
                    }

                    break;
                // These lookup types produce a scalar value, so the single-channel field is read.
                case TextureLookupType.Opacity:
                case TextureLookupType.Anisotropy:
                case TextureLookupType.Metallic:
                case TextureLookupType.Roughness:
                case TextureLookupType.Emissive:
                    resultParameter = "mono";
                    break;
            }

            // The declaration text must match exactly, because the rebuild methods compare it as a
            // plain string.
            Function textureParamReadFunction = new Function
            {
                // make sure string format is exactly the same
                FunctionDecl = "mdl::base::texture_return." + resultParameter + "(::base::texture_return)",
            };

            return textureParamReadFunction;
        }

        /// <summary>
        /// Replaces AssignedTextureMapper with the shared mapper for the current texture,
        /// conversion and tone-map data. Event subscriptions are moved from the old mapper to the
        /// new one only while this node is mapping, which matches the subscriptions made in
        /// StartMapping.
        /// </summary>
        private void BuildAssignedTextureMapper(TextureOperations ops, ITransactionApi transaction)
        {
            // Unsubscribes from the old mapper first so that a replaced mapper no longer triggers
            // RebuildTextureShader on this node.
            if (AssignedTextureMapper != null && IsMapping)
            {
                AssignedTextureMapper.RequiresMaterialUpdate -= AssignedTextureMapper_RequiresMaterialUpdate;
            }

            if (TextureDataModel != null)
            {
                // Looks up an existing mapper by texture, conversion and tone-map data so that
                // lookups with equal settings share one texture; a new one is created only when
                // none exists.
                AssignedTextureMapper = documentMapper.FindTextureMap(TextureDataModel, previousTextureConversion, ops.ToToneMapData());
                if (AssignedTextureMapper == null)
                {
                    AssignedTextureMapper = documentMapper.CreateTextureMap(TextureDataModel,
                                                                            previousTextureConversion,
                                                                            ops.ToToneMapData(), //amplification multiplied later by TextureOperations.CombineTextureOperations
                                                                            transaction,
                                                                            false   //not offline
                                                                            );

                    // if the node is already mapping, we should start up these child texture nodes too
                    if (IsMapping)
                    {
                        // A newly created mapper is started only if this node has already started
                        // mapping; otherwise StartMapping starts it later.
                        AssignedTextureMapper.StartMapping();
                    }
                }

            }
            else
            {
                // Without a texture data model the document's default white texture mapper is
                // used, and its TextureDataModel is null, which BuildTextureShader checks.
                AssignedTextureMapper = documentMapper.FindOrBuildDefaultWhiteTexture(transaction);
            }

            if (IsMapping)
            {
                AssignedTextureMapper.RequiresMaterialUpdate += AssignedTextureMapper_RequiresMaterialUpdate;
            }
        }

        /// <summary>
        /// Derives the image conversion the texture mapper must apply from the lookup type and the
        /// operations. For example, an Opacity lookup with EnableTransparencyFromAlpha and
        /// EnableInversion gives ExtractAlpha | FullToneMap, while a Diffuse lookup with no tone
        /// mapping and no inversion gives None.
        /// </summary>
        private TextureMappingImageConversion DetermineTextureConversionRequirements(TextureOperations ops)
        {
            TextureMappingImageConversion conversion = TextureMappingImageConversion.None;
            // Opacity lookups take either the alpha channel alone or premultiplied alpha; other
            // lookup types start with no alpha conversion.
            if (LookupType == TextureLookupType.Opacity && ops.EnableTransparencyFromAlpha)
            {
                conversion = TextureMappingImageConversion.ExtractAlpha;
            }
            else if (LookupType == TextureLookupType.Opacity)
            {
                conversion = TextureMappingImageConversion.PremultiplyAlpha;
            }

            // Tone mapping is added as a flag, so it combines with either alpha conversion.
            if (ops.RequiresToneMapping() || ops.EnableInversion)
            {
                conversion |= TextureMappingImageConversion.FullToneMap;
            }

            return conversion;
        }

        /// <summary>
        /// Applies new material-side operations. Each of the three rebuilds pushes its own
        /// transaction; after them the conversion is rederived, and if it changed a different
        /// texture mapper is fetched and the lookup is rebuilt again so it references the new
        /// texture.
        /// </summary>
        public void UpdateMaterialTextureOperations(TextureOperations matTexOps)
        {
            MaterialOperations = matTexOps;
            // Rebuilt first because the lookup's scale, offset and amplification come from the
            // material operations.
            RebuildTextureShader();
            RebuildCoordinateTransformShader();
            RebuildParamShader();

            // since shader names have changed, may need to relink as well
            using (ITransactionApi transaction = PushTransaction())
            {
                TextureOperations combinedOps = MaterialOperations;
                if (AssignedTextureMapper.TextureDataModel != null)
                {
                    combinedOps = TextureOperations.CombineTextureOperations(AssignedTextureMapper.TextureDataModel.TextureOperations, MaterialOperations);
                }

                // Uses the operations with the amplification from both sources, so changes to
                // amplification or inversion alone can change the conversion.
                TextureMappingImageConversion newConversion = DetermineTextureConversionRequirements(combinedOps);
                if (newConversion != previousTextureConversion)
                {
                    previousTextureConversion = newConversion;
                    // The new mapper may have a different TextureName, so the lookup shader, which
                    // references it, is rebuilt afterwards.
                    BuildAssignedTextureMapper(combinedOps, transaction);
                    RebuildTextureShader();
                }

                // Keeps the link state consistent with EnableTexturing: it links only when
                // texturing is on and it is unlinked, and unlinks only in the opposite case.
                if (combinedOps.EnableTexturing && !IsLinked)
                {
                    Relink(transaction);
                }
                else if (!combinedOps.EnableTexturing && IsLinked)
                {
                    Unlink(transaction);
                }
            }
        }

        /// <summary>
        /// Updates the color that modulates the lookup; only lookups whose shader uses
        /// ParameterColor react.
        /// </summary>
        public void UpdateSourceColor(Color3F color)
        {
            // these lookups do not include a source color
            if (LookupType == TextureLookupType.BumpMap ||
                LookupType == TextureLookupType.Normal ||
                LookupType == TextureLookupType.Anisotropy)
            {
                // Bump, normal and anisotropy lookups never multiply by the parameter color, so a
                // color change has nothing to rebuild.
                return;
            }

            // change with equality operator will still do a full rebuild and
            // full network update
            if (color == ParameterColor)
            {
                return;
            }

            // The lookup shader's color_scale depends on this color when texture modulation is
            // enabled.
            ParameterColor = color;
            RebuildTextureShader();
        }

        /// <summary>
        /// Toggling displacement can change the lookup function (height map versus bump) and the
        /// parameter-read field, so both shaders are rebuilt.
        /// </summary>
        public void UpdateAllowDisplacement(bool allow)
        {
            // An unchanged value returns before any rebuild or transaction.
            if (allow == AllowDisplacement)
            {
                return;
            }

            AllowDisplacement = allow;
            RebuildTextureShader();
            RebuildParamShader();
        }

        /// <summary>
        /// Replaces the coordinate mapping; the source shader may change function (UV versus
        /// projection) and the post transform depends on the generation type.
        /// </summary>
        public void UpdateTextureCoordinateMapping(TextureCoordinateMapping tcm)
        {
            AssignedTextureCoordinateMapping = tcm;

            RebuildCoordinateSourceShader();
            RebuildCoordinateTransformShader();
        }

        /// <summary>
        /// Brings the parameter-read shader in line with the current lookup type and displacement
        /// settings. A changed field name forces deletion, a new unique name, an optional new
        /// declaration and a restored link; an unchanged name only refreshes attributes on the
        /// existing shader.
        /// </summary>
        private void RebuildParamShader()
        {
            Function textureParamReadFunction = BuildTextureParamReadShader();

            using (ITransactionApi transaction = PushTransaction())
            {
                // Captured before Unlink clears the flag so that the link can be restored after
                // the replacement.
                bool wasLinked = IsLinked;
                // Before the first declaration CurrentTextureParamFunctionDecl is null, so this
                // branch is taken.
                if (textureParamReadFunction.FunctionDecl != CurrentTextureParamFunctionDecl)
                {
                    if (textureParamShaderCreated)
                    {
                        // The material must be detached before the shader it connects to is
                        // deleted.
                        Unlink(transaction);

                        //remove and destroy previous parameter shader
                        transaction.Delete(TextureParamReadShaderName);
                        // Cleared so that a Relink in between would connect the lookup shader
                        // directly if no new parameter-read shader is declared below.
                        textureParamShaderCreated = false;
                        CurrentTextureParamFunctionDecl = null;
                    }

                    string textureNodeName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
                    // A new unique name keeps the replacement from colliding with the deleted
                    // shader within the same transaction.
                    TextureParamReadShaderName = UniqueNamer.MakeUnique("textureparamread_" + textureNodeName);

                    //create indirect texture lookup (color parameter replacement shader) 
                    if (RequiresTextureParamShader())
                    {
                        //create indirect texture lookup shader
                        CurrentTextureParamFunctionDecl = textureParamReadFunction.FunctionDecl;
                        // Declared only when the lookup type still needs it; otherwise the
                        // material links straight to the lookup shader.
                        transaction.DeclareShader(
                            TextureParamReadShaderName,
                            textureParamReadFunction
                        );
                        textureParamShaderCreated = true;

                        // Feeds the lookup output into the new shader's "s" input.
                        transaction.CreateShaderConnection(
                            TextureLookupShaderName,
                            TextureParamReadShaderName,
                            "s"
                        );
                    }

                    // Relink picks the parameter-read shader or the lookup shader according to
                    // textureParamShaderCreated as set above.
                    if (wasLinked)
                    {
                        Relink(transaction);
                    }
                }
                else
                {
                    //update parameters variables on new parameter shader
                    if (textureParamShaderCreated)
                    {
                        // Same declaration, so only attribute values are updated and all
                        // connections stay in place.
                        transaction.ModifyAttributes(TextureParamReadShaderName, textureParamReadFunction);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the lookup shader in line with the current texture, operations and lookup type.
        /// An equal declaration only updates attributes; a different one, for example switching
        /// from a bump to a normal-map lookup, declares a new uniquely named shader and rewires the
        /// "uvw" input, the "s" output and the material link.
        /// </summary>
        private void RebuildTextureShader()
        {
            Function textureLookupFunction = BuildTextureShader();

            using (ITransactionApi transaction = PushTransaction())
            {
                //check if we're just updating the shader, or rebuilding it
                //rebuilds are caused by changing texture
                if (textureLookupFunction.FunctionDecl == CurrentShaderFunctionDecl)
                {
                    // Only attribute values such as color_scale or wrap modes changed, so
                    // connections are kept.
                    transaction.ModifyShader(TextureLookupShaderName, textureLookupFunction);
                }
                else
                {
                    bool wasLinked = IsLinked;
                    // Detaches the material from the current chain end before rewiring; wasLinked
                    // decides whether it is reattached at the end.
                    Unlink(transaction);

                    //update and swap to 
                    string textureNodeName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
                    // A new name is taken instead of reusing the old one, so the new declaration
                    // never conflicts with the existing shader.
                    TextureLookupShaderName = UniqueNamer.MakeUnique("texturelookup_" + textureNodeName);
                    CurrentShaderFunctionDecl = textureLookupFunction.FunctionDecl;

                    transaction.DeclareShader(TextureLookupShaderName, textureLookupFunction);
                    transaction.CreateShaderConnection(
                        CoordinateTransformShaderName,
                        TextureLookupShaderName,
                        "uvw"
                        );

                    // Reattaches an existing parameter-read shader to the new lookup output.
                    if (textureParamShaderCreated)
                    {
                        transaction.CreateShaderConnection(
                            TextureLookupShaderName,
                            TextureParamReadShaderName,
                            "s"
                            );
                    }

                    // Called inside the outer transaction's scope; it pushes its own transaction
                    // and rebuilds the read shader when its function changes.
                    RebuildParamShader();

                    // Restores the material link to the chain end that is current after
                    // RebuildParamShader.
                    if (wasLinked)
                    {
                        Relink(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// The transform function never changes declaration, so only its matrix attribute is
        /// replaced.
        /// </summary>
        private void RebuildCoordinateTransformShader()
        {
            Function uvPostFunction = BuildCoordinateTransformShader(
                AssignedTextureCoordinateMapping,
                textureUvPostTransform,
                MaterialOperations,
                AssignedTextureMapper);

            using (ITransactionApi transaction = PushTransaction())
            {
                transaction.ModifyShader(CoordinateTransformShaderName, uvPostFunction);
            }
        }

        /// <summary>
        /// Rebuilds the coordinate source; switching between a UV source and a projection changes
        /// the declaration and requires a replacement shader.
        /// </summary>
        private void RebuildCoordinateSourceShader()
        {
            Function coordinateSourceShader = BuildCoordinateSourceShader(AssignedTextureCoordinateMapping);

            using (ITransactionApi transaction = PushTransaction())
            {
                // Same function, for example a different projection matrix with the same
                // generation type, so attributes are modified in place.
                if (coordinateSourceShader.FunctionDecl == CurrentCoordinateSourceFunctionDecl)
                {
                    transaction.ModifyShader(CoordinateSourceShaderName, coordinateSourceShader);
                }
                else
                {
                    // The connection into the transform shader is removed before the old source is
                    // deleted, then recreated from the new source below.
                    transaction.RemoveShaderConnection(CoordinateTransformShaderName, "coordinate");
                    transaction.Delete(CoordinateSourceShaderName);

                    string textureNodeName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
                    CoordinateSourceShaderName = UniqueNamer.MakeUnique("texturecoordsource_" + textureNodeName);
                    CurrentCoordinateSourceFunctionDecl = coordinateSourceShader.FunctionDecl;

                    transaction.DeclareShader(CoordinateSourceShaderName, coordinateSourceShader);
                    transaction.CreateShaderConnection(
                        CoordinateSourceShaderName,
                        CoordinateTransformShaderName,
                        "coordinate"
                        );
                }
            }
        }

        /// <summary>
        /// Builds the lookup function from the lookup type, the combined operations and the texture
        /// mapper. Color lookups use the file texture function with scale and offset, normal maps
        /// use the tangent space normal function, displacement uses the file texture as a centered
        /// height map and other bump lookups use the bump texture function; all of them get the
        /// texture reference and wrap modes.
        /// </summary>
        private Function BuildTextureShader()
        {
            // When the mapper has a texture data model, its operations are combined with the
            // material's; the default white texture uses the material operations alone.
            TextureOperations ops = MaterialOperations;
            if (AssignedTextureMapper.TextureDataModel != null)
            {
                ops = TextureOperations.CombineTextureOperations(AssignedTextureMapper.TextureDataModel.TextureOperations, MaterialOperations);
            }

            Function textureLookupFunction = new Function();

            if (LookupType == TextureLookupType.Diffuse ||
                LookupType == TextureLookupType.Specular ||
                LookupType == TextureLookupType.Opacity ||
                LookupType == TextureLookupType.Metallic ||
                LookupType == TextureLookupType.Roughness ||
                LookupType == TextureLookupType.Anisotropy ||
                LookupType == TextureLookupType.Emissive ||
                LookupType == TextureLookupType.Emissive)
            {
                //texture 2d lookup shader
                textureLookupFunction.FunctionDecl = "mdl::base::file_texture(texture_2d,color,color,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,bool)";

                // With modulation the texture color is scaled by the parameter color times
                // amplification; for example ParameterColor (1, 0.5, 0) and amplification 2 give
                // color_scale (2, 1, 0).
                if (ops.EnableTextureModulation)
                {
                    /* here is the formula:
                        * Formula: color * color_scale + color_offset, monochrome::rgb/rrr/ggg/bbb/aaa;
                        * ==> color * (ParameterColor * amplification) + 0
                        */
                    textureLookupFunction.AssignAttribute("color_scale", ParameterColor * ops.Amplification);
                    // A zero offset leaves the scaled texture color unshifted.
                    textureLookupFunction.AssignAttribute("color_offset", Color3F.Black);
                }
                else
                {
                    /* here is the formula:
                        * Formula: color * color_scale + color_offset, monochrome::rgb/rrr/ggg/bbb/aaa;
                        * ==> color * (1 * amplification) + 0
                        */

                    textureLookupFunction.AssignAttribute("color_scale", Color3F.White * ops.Amplification);
                    textureLookupFunction.AssignAttribute("color_offset", Color3F.Black);
                }

                // Anisotropy uses a different mono_source value from the other color lookups.
                if (LookupType == TextureLookupType.Anisotropy)
                {
                    textureLookupFunction.AssignAttribute("mono_source", 2);
                }
                else
                {
                    textureLookupFunction.AssignAttribute("mono_source", 3);
                }
            }
            else if (AssignedTextureMapper.DetermineIsNormalMap())
            {
                // bump texture lookup shader
                textureLookupFunction.FunctionDecl = "mdl::base::tangent_space_normal_texture(texture_2d,float,bool,bool,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,bool,float,float)";

                //negative amplification == flipped

                bool flipped = ops.Amplification < 0.0f;
                // A negative amplification is passed as a positive factor with both tangents
                // flipped; for example -2 gives factor 2 with flip_tangent_u and flip_tangent_v
                // true.
                textureLookupFunction.AssignAttribute("factor", flipped ? -ops.Amplification : ops.Amplification);
                textureLookupFunction.AssignAttribute("flip_tangent_u", flipped);
                textureLookupFunction.AssignAttribute("flip_tangent_v", flipped);
            }
            else if (AllowDisplacement)
            {
                //texture 2d lookup shader
                textureLookupFunction.FunctionDecl = "mdl::base::file_texture(texture_2d,color,color,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,bool)";

                // Displacement maps the texel value v to amplification * v - amplification / 2, so
                // mid-gray stays at zero; with amplification 4, v = 0.5 gives 0, v = 1 gives 2 and
                // v = 0 gives -2.
                Color3F scaleOffset = new Color3F(ops.Amplification, ops.Amplification, ops.Amplification);

                textureLookupFunction.AssignAttribute("color_scale", scaleOffset);

                // The offset is half the scale, negated, which centers the height range on zero.
                textureLookupFunction.AssignAttribute("color_offset", scaleOffset * -0.5f);

                textureLookupFunction.AssignAttribute("mono_source", 2);
            }
            else
            {
                // bump texture lookup shader
                textureLookupFunction.FunctionDecl = "mdl::base::file_bump_texture(texture_2d,float,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,float3,bool)";
                // A plain bump map uses the amplification directly as the bump factor, without the
                // sign handling of the normal-map branch.
                textureLookupFunction.AssignAttribute("factor", ops.Amplification);
            }

            // assign texture reference to texture lookup shader
            textureLookupFunction.AssignAttribute("texture", new Ref { Reference = AssignedTextureMapper.TextureName });
            // Only a real texture has addressing modes; the override replaces both U and V when
            // set.
            if (AssignedTextureMapper.TextureDataModel != null)
            {
                TextureAddress uaddr = overrideAddressingMode ?? AssignedTextureMapper.TextureDataModel.TextureSettings.AddressU;
                TextureAddress vaddr = overrideAddressingMode ?? AssignedTextureMapper.TextureDataModel.TextureSettings.AddressV;
                //this is the last setting we need to set because it is material vs. texture based, (i think...)
                textureLookupFunction.AssignAttribute("wrap_u", uaddr == TextureAddress.Wrap ? 1 : 0);
                // Each axis wraps only for TextureAddress.Wrap; every other mode gives 0.
                textureLookupFunction.AssignAttribute("wrap_v", vaddr == TextureAddress.Wrap ? 1 : 0);
                // Clipping follows the U addressing mode being Border.
                textureLookupFunction.AssignAttribute("clip", uaddr == TextureAddress.Border);
            }
            else
            {
                //this is the case where AssignedTextureMapper.TextureDataModel == null which means this is the default white texture
                textureLookupFunction.AssignAttribute("wrap_u", 0);
                // The default white texture gets both wrap attributes set to 0.
                textureLookupFunction.AssignAttribute("wrap_v", 0);
            }

            return textureLookupFunction;
        }

        /// <summary>
        /// Builds the coordinate transform function by multiplying the procedural post transform,
        /// the material UV matrix and the texture's own UV matrix in that order, then widening the
        /// result to the 4x4 matrix the function expects. Both optional arguments may be null and
        /// are then left out of the product.
        /// </summary>
        public static Function BuildCoordinateTransformShader(TextureCoordinateMapping assignedTextureCoordinateMapping, Matrix23 textureUvPostTransform,
            TextureOperations materialOperations = null,
            ITextureMapper assignedTextureMapper = null)
        {
            // For non-procedural mappings this is textureUvPostTransform as passed in, which is
            // Identity unless SetUvModePostTransform changed it.
            Matrix23 uvPostFunction = BuildUvPostTransform(assignedTextureCoordinateMapping, textureUvPostTransform);

            if (materialOperations != null)
            {
                uvPostFunction *= materialOperations.GetUvMatrix();
            }

            if (assignedTextureMapper?.TextureDataModel != null)
            {
                uvPostFunction *= assignedTextureMapper.TextureDataModel.TextureOperations.GetUvMatrix();
            }

            //texture transform shader
            Function textureCoordinateTransformFunction = new Function()
            {
                FunctionDecl = "mdl::base::transform_coordinate(float4x4,::base::texture_coordinate_info)",
            };
            textureCoordinateTransformFunction.AssignAttribute("transform", uvPostFunction.ToMatrix44());
            return textureCoordinateTransformFunction;
        }

        /// <summary>
        /// Replaces the fallback UV transform and updates the transform shader in the caller's
        /// transaction instead of pushing a new one; later rebuilds also pick up the stored value.
        /// </summary>
        public void SetUvModePostTransform(Matrix23 transform, ITransactionApi trans)
        {
            textureUvPostTransform = transform;

            Function uvPostFunction = BuildCoordinateTransformShader(
                AssignedTextureCoordinateMapping,
                textureUvPostTransform,
                MaterialOperations,
                AssignedTextureMapper);

            trans.ModifyShader(CoordinateTransformShaderName, uvPostFunction);


        }

        /// <summary>
        /// Returns the UV correction that goes with each procedural generation type; mappings that
        /// are not procedural and generation types that are not listed here return
        /// defaultIfNotProcedural.
        /// </summary>
        public static Matrix23 BuildUvPostTransform(TextureCoordinateMapping mapping, Matrix23 defaultIfNotProcedural)
        {
            // A null mapping counts as non-procedural.
            if (mapping == null || !(mapping is TextureCoordinateMappingProcedural))
            {
                return defaultIfNotProcedural;
            }

            switch (mapping.GetMaterialHashEnumerationType(null))
            {
                // Ortho and Boxmap share the same translation followed by a V flip.
                case TextureCoordinateGenerationEnum.Ortho:
                    return Matrix23.Translation(0.5f, -0.5f) * Matrix23.Scale(1.0f, -1.0f);
                case TextureCoordinateGenerationEnum.Boxmap:
                    return Matrix23.Translation(0.5f, -0.5f) * Matrix23.Scale(1.0f, -1.0f);
                // For Spherical the result is the translation (-1, 0.5) multiplied by the scale
                // (-0.5, 1).
                case TextureCoordinateGenerationEnum.Spherical:
                    return Matrix23.Translation(-1.0f, 0.5f) * Matrix23.Scale(-0.5f, 1.0f);
                // The legacy and current cylindrical modes use different translations and scales
                // and must stay distinct.
                case TextureCoordinateGenerationEnum.CylindricalLegacy:
                    return Matrix23.Translation(-1.0f, 0.0f) * Matrix23.Scale(-0.5f, -2.0f);
                case TextureCoordinateGenerationEnum.Cylindrical:
                    return Matrix23.Translation(-1.0f, 1.5f) * Matrix23.Scale(-0.5f, 0.5f);
                // Radial and any other unlisted type use the fallback transform, matching the UV
                // source that BuildCoordinateSourceShader builds for them.
                default:
                    return defaultIfNotProcedural;
            }
        }

        /// <summary>
        /// Builds the node that generates coordinates: a plain UV source for non-procedural
        /// mappings and for the Radial and unlisted types, otherwise a projection with a
        /// type-specific projection_type and a transform derived from the mapping's
        /// TexGenTransform.
        /// </summary>
        public static Function BuildCoordinateSourceShader(TextureCoordinateMapping mapping)
        {
            if (mapping == null || !(mapping is TextureCoordinateMappingProcedural))
            {
                return BuildUVSourceShader();
            }

            Function functionCoordSource = new Function();
            // The projection function has a different declaration from the UV source, which is why
            // RebuildCoordinateSourceShader replaces the node when a mapping switches between the
            // two.
            functionCoordSource.FunctionDecl = "mdl::base::coordinate_projection(::base::texture_coordinate_system,int,::base::projection_mode,float4x4)";

            // The cast holds because the check above returned for every mapping that is not
            // TextureCoordinateMappingProcedural.
            Matrix34 texGenTransform = ((TextureCoordinateMappingProcedural)mapping).TexGenTransform;

            // Each case appends a half scale and axis rotations to the mapping's transform; the
            // transforms are multiplied in the order written.
            switch (mapping.GetMaterialHashEnumerationType(null))
            {
                case TextureCoordinateGenerationEnum.Ortho:
                    functionCoordSource.AssignAttribute("projection_type", 5);
                    texGenTransform = texGenTransform * Matrix34.Scale(0.5f) * Matrix34.RotationX((float)Math.PI / 2.0f);
                    break;
                case TextureCoordinateGenerationEnum.Spherical:
                    functionCoordSource.AssignAttribute("projection_type", 6);
                    texGenTransform = texGenTransform * Matrix34.Scale(0.5f) * Matrix34.RotationX((float)-Math.PI / 2.0f) * Matrix34.RotationZ((float)-Math.PI / 2.0f);
                    break;
                // Radial returns a UV source and never sets a projection type.
                case TextureCoordinateGenerationEnum.Radial:
                    return BuildUVSourceShader();
                case TextureCoordinateGenerationEnum.Boxmap:
                    functionCoordSource.AssignAttribute("projection_type", 1);
                    texGenTransform = texGenTransform * Matrix34.Scale(0.5f) * Matrix34.RotationX((float)Math.PI / 2.0f);
                    break;
                case TextureCoordinateGenerationEnum.CylindricalLegacy:
                    functionCoordSource.AssignAttribute("projection_type", 8);
                    texGenTransform = texGenTransform * Matrix34.Scale(0.5f) * Matrix34.RotationX((float)-Math.PI / 2.0f) * Matrix34.RotationZ((float)-Math.PI / 2.0f);
                    break;
                // Cylindrical uses the same projection type and rotations as the legacy mode but
                // without the 0.5 scale.
                case TextureCoordinateGenerationEnum.Cylindrical:
                    functionCoordSource.AssignAttribute("projection_type", 8);
                    texGenTransform = texGenTransform * Matrix34.RotationX((float)-Math.PI / 2.0f) * Matrix34.RotationZ((float)-Math.PI / 2.0f);
                    break;
                default:
                    return BuildUVSourceShader();
            }

            // The 3x4 transform is widened to 4x4 for the projection_transform attribute.
            functionCoordSource.AssignAttribute("projection_transform", texGenTransform.ToMatrix44());

            return functionCoordSource;
        }

        /// <summary>
        /// Builds a coordinate source with no attributes assigned, so the function's defaults
        /// apply.
        /// </summary>
        public static Function BuildUVSourceShader()
        {
            Function functionUvSource = new Function()
            {
                FunctionDecl = "mdl::base::coordinate_source(::base::texture_coordinate_system,int)",
            };

            return functionUvSource;
        }

        /// <summary>
        /// Retargets the link when the material name changes and always passes the new color on to
        /// UpdateSourceColor, which has its own early returns. The parameter name is replaced only
        /// together with a material change.
        /// </summary>
        public void ResetLink(string materialName, string diffuseTextureParameter, Color3F getAttributeAsColor, ITransactionApi neuray)
        {
            // Same material: the link and parameter are kept as they are.
            if (materialName != linkedToMaterial)
            {
                Unlink(neuray);

                linkedToMaterial = materialName;
                linkedToParameter = diffuseTextureParameter;

                //need to relink since our linked to material is different

                if (MaterialOperations.EnableTexturing)
                {
                    Relink(neuray);
                }
            }

            // Runs in all cases; for bump, normal and anisotropy lookups or an unchanged color it
            // changes nothing.
            UpdateSourceColor(getAttributeAsColor);
        }

        /// <summary>
        /// Detaches the chain end from the material parameter when linked; calling it while
        /// unlinked does nothing and raises no event.
        /// </summary>
        public void Unlink(ITransactionApi neuray)
        {
            if (IsLinked)
            {
                // A bump link also switches the material's bumpenable attribute off, undoing the
                // attribute Relink sets for direct bump links.
                if (linkedToParameter == "bump")
                {
                    AttributeSet attrs = new AttributeSet();
                    attrs.AssignAttribute("bumpenable", false);
                    neuray.ModifyAttributes(linkedToMaterial, attrs);
                }

                neuray.RemoveShaderConnection(linkedToMaterial, linkedToParameter);
                IsLinked = false;
                // Raised after IsLinked is cleared, so handlers see the unlinked state.
                InvokeRequiresMaterialUpdate();
            }
        }

        /// <summary>
        /// Connects the chain end to the material parameter. For BumpMap lookups the target
        /// parameter is chosen here: "bump" when displacement is not allowed, "displace" for a
        /// non-normal-map texture with displacement, and unchanged for a normal map. Calling it
        /// while linked, or with no parameter name, connects nothing.
        /// </summary>
        public void Relink(ITransactionApi neuray)
        {
            if (IsLinked)
            {
                return;
            }

            if (LookupType == TextureLookupType.BumpMap)
            {
                if (!AllowDisplacement)
                {
                    // Overwrites any parameter given in MapTextureAssignment or ResetLink.
                    linkedToParameter = "bump";
                }
                else if (!AssignedTextureMapper.DetermineIsNormalMap())
                {
                    linkedToParameter = "displace";
                }
            }

            // A null or empty parameter leaves IsLinked false, so later calls try again.
            if (!string.IsNullOrEmpty(linkedToParameter))
            {
                // Set before the connection calls, which do not change the flag.
                IsLinked = true;

                //doing bump/displace as a direct link ==> faster since it skips the texture_return shader

                if (!textureParamShaderCreated)
                {
                    // A bump lookup linked without a parameter-read shader, for example a plain
                    // bump map, connects directly and switches bumpenable on.
                    if (LookupType == TextureLookupType.BumpMap)
                    {
                        AttributeSet attrs = new AttributeSet();
                        attrs.AssignAttribute("bumpenable", true);
                        neuray.ModifyAttributes(linkedToMaterial, attrs);
                    }

                    // Connects the lookup shader's output to the material parameter.
                    neuray.CreateShaderConnection(
                        TextureLookupShaderName,
                        linkedToMaterial,
                        linkedToParameter
                        );
                }
                else
                {
                    // A bump lookup routed through the parameter-read shader, as in displacement,
                    // switches bumpenable off.
                    if (LookupType == TextureLookupType.BumpMap)
                    {
                        AttributeSet attrs = new AttributeSet();
                        attrs.AssignAttribute("bumpenable", false);
                        neuray.ModifyAttributes(linkedToMaterial, attrs);
                    }

                    neuray.CreateShaderConnection(
                        TextureParamReadShaderName,
                        linkedToMaterial,
                        linkedToParameter
                        );
                }
            }
        }

        /// <summary>
        /// Begins reacting to texture and mapper changes. A second call returns at once, so
        /// handlers are never added twice.
        /// </summary>
        public override void StartMapping()
        {
            if (IsMapping)
            {
                //Make this safe to call multiple times, simply no-op later calls
                return;
            }

            // Dispatcher is optional; when present it verifies the call is on its thread.
            Dispatcher?.VerifyAccess();

            IsMapping = true;

            // Property changes on the texture trigger TextureNode_PropertyChanged and the rebuilds
            // in it.
            if (TextureDataModel != null)
            {
                TextureDataModel.PropertyChanged += TextureNode_PropertyChanged;
            }

            // Starts the shared mapper and forwards its update requests to RebuildTextureShader.
            if (AssignedTextureMapper != null)
            {
                AssignedTextureMapper.StartMapping();
                AssignedTextureMapper.RequiresMaterialUpdate += AssignedTextureMapper_RequiresMaterialUpdate;
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in StartMapping; the shared texture mapper itself is not
        /// stopped here.
        /// </summary>
        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            Dispatcher?.VerifyAccess();

            if (TextureDataModel != null)
            {
                TextureDataModel.PropertyChanged -= TextureNode_PropertyChanged;
            }

            // IsMapping is still true at this point, so the mapper unsubscription always runs when
            // a mapper exists.
            if (AssignedTextureMapper != null && IsMapping)
            {
                AssignedTextureMapper.RequiresMaterialUpdate -= AssignedTextureMapper_RequiresMaterialUpdate;
            }

            // Cleared last so a later StartMapping subscribes again.
            IsMapping = false;
        }

        /// <summary>
        /// Only TextureOperations and TextureSettings changes trigger work: all three shaders are
        /// rebuilt, then the link is adjusted to the combined EnableTexturing, as in
        /// UpdateMaterialTextureOperations but without rederiving the conversion or replacing the
        /// texture mapper.
        /// </summary>
        private void TextureNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TextureOperations" || e.PropertyName == "TextureSettings")
            {
                RebuildTextureShader();
                RebuildCoordinateTransformShader();
                RebuildParamShader();

                using (ITransactionApi transaction = PushTransaction())
                {
                    // Combined in the same order as in BuildTextureShader, texture operations
                    // first and material operations second.
                    TextureOperations combinedOps = MaterialOperations;
                    if (AssignedTextureMapper.TextureDataModel != null)
                    {
                        combinedOps = TextureOperations.CombineTextureOperations(AssignedTextureMapper.TextureDataModel.TextureOperations, MaterialOperations);
                    }
                    //no pre-conversions for this operation so we can just leave the 
                    //post tone mapping AssignedTextureMapper...
                    if (combinedOps.EnableTexturing && !IsLinked)
                    {
                        Relink(transaction);
                    }
                    else if (!combinedOps.EnableTexturing && IsLinked)
                    {
                        Unlink(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Stops event handling, detaches the material and deletes all four shaders by their
        /// current names in the given transaction.
        /// </summary>
        public override void Destroy(ITransactionApi neuray)
        {
            // Ceasing first keeps change events from rebuilding shaders while they are being
            // deleted.
            CeaseMapping();

            if (IsLinked)
            {
                Unlink(neuray);
            }

            // The parameter-read name is deleted even when no such shader was declared, because
            // the name is always assigned.
            textureParamShaderCreated = false;
            neuray.Delete(TextureParamReadShaderName);
            neuray.Delete(TextureLookupShaderName);
            neuray.Delete(CoordinateTransformShaderName);
            neuray.Delete(CoordinateSourceShaderName);
            CurrentShaderFunctionDecl = "";
        }

        /// <summary>
        /// The shared mapper asked for a material update, so the lookup shader is rebuilt to pick
        /// up the mapper's current texture settings.
        /// </summary>
        private void AssignedTextureMapper_RequiresMaterialUpdate(object sender, EventArgs e)
        {
            RebuildTextureShader();
        }

        /// <summary>
        /// Applies one addressing mode to both U and V of the lookup shader; the rebuild changes
        /// only attributes, since the wrap and clip settings are not part of the declaration.
        /// </summary>
        public void SetOverrideAddressingMode(TextureAddress border)
        {
            overrideAddressingMode = border;
            RebuildTextureShader();
        }
    }
}
