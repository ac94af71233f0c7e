/*
 * Builds and maintains a chain of renderer shader nodes that feeds one texture into one material
 * parameter. A coordinate source node (plain UV or a projection) feeds a coordinate transform node
 * through its "coordinate" input. The transform feeds a texture lookup node through "uvw". An
 * optional param-read node takes the lookup's "s" and extracts its tint or mono output.
 * MapTextureAssignment must run first: it stores the link targets, names the nodes, obtains a
 * texture mapper and declares the nodes. The update methods and event handlers then rebuild single
 * nodes and keep the material connection in step with EnableTexturing. StartMapping and
 * CeaseMapping add and remove the event subscriptions, and Destroy deletes the four nodes.
 */
using System;
using System.ComponentModel;
using LANLETRA.ProRender;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Common.Project.Nodes;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.Stellar.Adapter;
using Color3F = Daldarix.Common.Base.Types.Color3F;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
  /// <summary>
  /// The node names and the Current*FunctionDecl strings are shared by all build and rebuild
  /// methods. When a rebuilt function has the same declaration, the node is modified in place. When
  /// the declaration differs, the node is deleted and declared again under a new unique name, and
  /// its connections are rebuilt.
  /// </summary>
  public class TextureLookupMapper : ANodeMapper
  {
    /// <summary>
    /// When true, texture mappers are found, created and registered through documentMapper. When
    /// false, each assignment takes its own mapper from _context and maps the texture itself.
    /// </summary>
    private readonly bool _cacheTextures;
    private readonly IContext _context;
    private readonly IDocumentMapper documentMapper;
    /// <summary>
    /// When set, BuildTextureShader sets wrap_u and wrap_v to 3 after all other addressing, so it
    /// overrides the texture settings and overrideAddressingMode.
    /// </summary>
    private bool _isForEmissiveDecal;
    /// <summary>
    /// True while a param-read node has been declared. Relink uses it to choose which node to
    /// connect to the material, and RebuildParamShader uses it to decide whether an old node must
    /// be deleted.
    /// </summary>
    private bool textureParamShaderCreated;
    /// <summary>
    /// Used as the UV transform for non-procedural mappings, because procedural mappings take their
    /// transform from the renderer. Starts as identity and is replaced by SetUvModePostTransform.
    /// </summary>
    private Matrix23 textureUvPostTransform = Matrix23.Identity;
    /// <summary>
    /// When set, this one value replaces both AddressU and AddressV when BuildTextureShader
    /// computes the wrap and clip attributes.
    /// </summary>
    private TextureAddress? overrideAddressingMode;
    /// <summary>
    /// This and the tone-map data below record what the current mapper was built with.
    /// UpdateMaterialTextureOperations swaps the mapper only when one of them changes.
    /// </summary>
    private TextureMappingImageConversion previousTextureConversion;
    private TextureMappingImageConversionToneMappingData _previousConversionToneMappingData;
    private string linkedToMaterial;
    private string linkedToParameter;
    /// <summary>
    /// Link target used for BumpMap lookups when displacement is not allowed. Unlink compares it
    /// with linkedToParameter to decide whether to switch bump off.
    /// </summary>
    private string _linkedToBumpParameter;
    /// <summary>
    /// Link target used for BumpMap lookups when displacement is allowed. The literal value
    /// "displacement" selects the displacement functions and the height-map conversion.
    /// </summary>
    private string _linkedToDisplacementParameter;
    /// <summary>
    /// Name of a boolean material attribute that Relink and Unlink set. An empty or null value
    /// skips those writes.
    /// </summary>
    private string _bumpEnableParameter;
    /// <summary>
    /// Member of texture_return chosen by the last BuildTextureParamReadShader call, either "tint"
    /// or "mono".
    /// </summary>
    private string resultParameter;

    public TextureLookupMapper(bool cacheTextures, IContext context, ITransactor transactor, IUniqueNamer uniqueNamer, IDocumentMapper documentMapper)
      : base(transactor, uniqueNamer)
    {
      _cacheTextures = cacheTextures;
      _context = context;
      this.documentMapper = documentMapper;
    }

    /// <summary>
    /// Starts as default operations; MapTextureAssignment and UpdateMaterialTextureOperations
    /// replace it.
    /// </summary>
    public TextureOperations MaterialOperations { get; private set; } = new TextureOperations();
    public IInventoryTextureDataModel TextureDataModel { get; private set; }
    public Color3F ParameterColor { get; private set; }
    public TextureCoordinateMapping AssignedTextureCoordinateMapping { get; private set; }
    public ITextureMapper AssignedTextureMapper { get; private set; }
    public ITextureMapper DiffuseLinkedTextureMapper { get; private set; }
    public TextureLookupType LookupType { get; private set; }
    public bool AllowDisplacement { get; private set; }
    public bool IsCurrentDisplacement => AllowDisplacement;
    public string TextureParamReadShaderName { get; private set; }
    /// <summary>
    /// Null until a mapper has been assigned.
    /// </summary>
    public string ImageName => AssignedTextureMapper != null ? AssignedTextureMapper.ImageName : null;
    public string TextureLookupShaderName { get; private set; }
    public string CoordinateTransformShaderName { get; private set; }
    public string CoordinateSourceShaderName { get; private set; }
    /// <summary>
    /// Declaration of the param-read node last declared. RebuildParamShader compares new functions
    /// against it, and it is null after that node is deleted.
    /// </summary>
    public string CurrentTextureParamFunctionDecl { get; private set; }
    public string CurrentShaderFunctionDecl { get; private set; }
    public string CurrentCoordinateSourceFunctionDecl { get; private set; }
    /// <summary>
    /// Relink and Unlink return early based on this flag, so a connection is never created twice or
    /// removed when absent. External writes change that behaviour.
    /// </summary>
    public bool IsLinked { get; set; }
    /// <summary>
    /// Must be the first call. It stores every link target, names the four nodes and resolves the
    /// combined operations into a conversion. It then obtains the mapper and declares the source
    /// and transform nodes. It then either points a supplied shader graph at the texture, or
    /// declares the lookup node (and the param-read node if needed) and links when texturing is
    /// enabled.
    /// </summary>
    public void MapTextureAssignment(IInventoryTextureDataModel texture, TextureCoordinateMapping tcm, TextureOperations texOps, TextureLookupType lookupType, string linkMaterial, string linkParameter, string bumpParameter, string displacementParameter, string bumpEnableParameter, Color3F paramColor, bool allowDisplacement, ITransactionApi transaction, ShaderGraph shaderGraph = null, ITextureMapper diffuseLinkedTextureMapper = null, bool isForEmissiveDecal = false)
    {
      // Mapping must run on the dispatcher's thread when a dispatcher exists.
      if (Dispatcher != null)
        Dispatcher.VerifyAccess();
      DiffuseLinkedTextureMapper = diffuseLinkedTextureMapper;
      _isForEmissiveDecal = isForEmissiveDecal;
      // Cleared so the Relink at the end always connects the new nodes, whatever state was left
      // from an earlier assignment.
      IsLinked = false;
      linkedToMaterial = linkMaterial;
      linkedToParameter = linkParameter;
      _linkedToBumpParameter = bumpParameter;
      _linkedToDisplacementParameter = displacementParameter;
      _bumpEnableParameter = bumpEnableParameter;
      ParameterColor = paramColor;
      LookupType = lookupType;
      TextureDataModel = texture;
      AssignedTextureCoordinateMapping = tcm;
      MaterialOperations = texOps;
      AllowDisplacement = allowDisplacement;
      string str = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
      TextureParamReadShaderName = UniqueNamer.MakeUnique("textureparamread_" + str);
      TextureLookupShaderName = UniqueNamer.MakeUnique("texturelookup_" + str);
      CoordinateTransformShaderName = UniqueNamer.MakeUnique("texturecoordtrans_" + str);
      CoordinateSourceShaderName = UniqueNamer.MakeUnique("texturecoordsource_" + str);
      TextureOperations ops = MaterialOperations;
      if (TextureDataModel != null)
        ops = TextureOperations.CombineTextureOperations(MaterialOperations, TextureDataModel.TextureOperations);
      // Both values are stored before the mapper is built, because BuildAssignedTextureMapper
      // reads previousTextureConversion.
      previousTextureConversion = DetermineTextureConversionRequirements(ops);
      _previousConversionToneMappingData = ops.ToToneMapData();
      // Applied after the tone-map data was captured, so only the operations passed to the mapper
      // see amplification 1 for SpecularSheenPower textures.
      if (texture != null && texture.TextureUsage == TextureUsage.SpecularSheenPower)
        ops.Amplification = 1f;
      BuildAssignedTextureMapper(ops, transaction);
      // Copies the assigned texture's U and V addressing onto the mapper's data model, which
      // BuildTextureShader reads for wrap and clip.
      if (AssignedTextureMapper.TextureDataModel != null && texture != null)
      {
        AssignedTextureMapper.TextureDataModel.TextureSettings.AddressU = texture.TextureSettings.AddressU;
        AssignedTextureMapper.TextureDataModel.TextureSettings.AddressV = texture.TextureSettings.AddressV;
      }
      Function coordinateSourceShader = BuildCoordinateSourceShader(AssignedTextureCoordinateMapping, Transactor.Api.Details.ProjectorTransforms);
      CurrentCoordinateSourceFunctionDecl = coordinateSourceShader.FunctionDecl;
      transaction.DeclareShader(CoordinateSourceShaderName, coordinateSourceShader);
      // Reads the renderer's UV transforms, the material and texture UV matrices, and
      // textureUvPostTransform, which is still identity on a first call.
      Function transformShader = BuildCoordinateTransformShader(AssignedTextureCoordinateMapping, textureUvPostTransform, Transactor.Api.Details.UVTextureTransforms, MaterialOperations, AssignedTextureMapper);
      transaction.DeclareShader(CoordinateTransformShaderName, transformShader);
      transaction.CreateShaderConnection(CoordinateSourceShaderName, CoordinateTransformShaderName, "coordinate", "");
      // With a shader graph, the linked parameter just references the mapper's texture and the
      // graph is written back. No lookup node is declared and Relink is not called, so IsLinked
      // stays false.
      if (shaderGraph != null)
      {
        shaderGraph.AssignAttribute(linkedToParameter, new Ref()
        {
          Reference = AssignedTextureMapper.TextureName
        });
        transaction.ModifyShaderGraph(linkedToMaterial, shaderGraph);
      }
      else
      {
        // The lookup node takes its coordinates from the transform node's output on "uvw".
        Function textureShader = BuildTextureShader();
        CurrentShaderFunctionDecl = textureShader.FunctionDecl;
        transaction.DeclareShader(TextureLookupShaderName, textureShader);
        transaction.CreateShaderConnection(CoordinateTransformShaderName, TextureLookupShaderName, "uvw", "");
        // The param-read node is chained after the lookup, so the material is later linked to it
        // instead of the lookup.
        if (RequiresTextureParamShader())
        {
          Function textureParamShader = BuildTextureParamReadShader();
          CurrentTextureParamFunctionDecl = textureParamShader.FunctionDecl;
          transaction.DeclareShader(TextureParamReadShaderName, textureParamShader);
          textureParamShaderCreated = true;
          transaction.CreateShaderConnection(TextureLookupShaderName, TextureParamReadShaderName, "s", "");
        }
        // With texturing disabled, the nodes exist but stay unconnected until an update enables
        // texturing.
        if (!MaterialOperations.EnableTexturing)
          return;
        Relink(transaction);
      }
    }

    /// <summary>
    /// True for every lookup type except BumpMap and Normal. For those two it is true only when
    /// displacement is allowed and the displacement target is not "displacement". For example,
    /// BumpMap with AllowDisplacement linked to "height" gives true, and BumpMap linked to
    /// "displacement" gives false.
    /// </summary>
    private bool RequiresTextureParamShader()
    {
      if (LookupType != TextureLookupType.BumpMap && LookupType != TextureLookupType.Normal)
        return true;
      if (AllowDisplacement && _linkedToDisplacementParameter != "displacement")
        return true;
      return false;
    }

    /// <summary>
    /// Builds a texture_return accessor that defaults to "tint". BumpMap routed to a
    /// non-"displacement" displacement target uses "mono", and so do the five scalar lookup types
    /// listed. Normal and the remaining types keep "tint".
    /// </summary>
    private Function BuildTextureParamReadShader()
    {
      this.resultParameter = "tint";
      switch (LookupType)
      {
        case TextureLookupType.BumpMap:
          if (AllowDisplacement && _linkedToDisplacementParameter != "displacement")
            this.resultParameter = "mono";
          break;
        case TextureLookupType.Opacity:
        case TextureLookupType.IsLandVariance:
        case TextureLookupType.Specular:
        case TextureLookupType.GroundTerrainBrightness:
        case TextureLookupType.SurfaceTerrainRoughness:
          this.resultParameter = "mono";
          break;
      }
      return new Function()
      {
        FunctionDecl = ("mdl::base::texture_return." + this.resultParameter + "(::base::texture_return)")
      };
    }

    /// <summary>
    /// Releases the previous mapper's event hook and cache registration, then picks a new mapper.
    /// With a texture it uses a cached or newly mapped one. Without a texture it uses a full-white
    /// texture sized like the diffuse mapper, or else a default white texture.
    /// </summary>
    private void BuildAssignedTextureMapper(TextureOperations ops, ITransactionApi transaction)
    {
      // Hooks only exist while mapping, so they are removed only then.
      if (AssignedTextureMapper != null && IsMapping)
      {
        AssignedTextureMapper.RequiresMaterialUpdate -= AssignedTextureMapper_RequiresMaterialUpdate;
        if (_cacheTextures)
          documentMapper.UnRegisterMap(transaction, this, AssignedTextureMapper);
      }
      if (TextureDataModel != null)
      {
        // Cached mappers are keyed by data model, conversion flags and tone-map data, so differing
        // operations yield separate mappers.
        if (_cacheTextures)
          AssignedTextureMapper = documentMapper.FindTextureMap(TextureDataModel, previousTextureConversion, ops.ToToneMapData());
        else
          AssignedTextureMapper = null;
        if (AssignedTextureMapper == null)
        {
          if (_cacheTextures)
          {
            // The last float argument is 1 when the conversion asks for a height map and 0
            // otherwise. The same rule is used in the uncached path.
            AssignedTextureMapper = documentMapper.CreateTextureMap(TextureDataModel, previousTextureConversion, ops.ToToneMapData(), transaction, previousTextureConversion.HasFlag(TextureMappingImageConversion.ConvertToHeightMap) ? 1f : 0.0f, false);
          }
          else
          {
            IAnimationDataProvider animationDataProvider = _context.Get<IAnimationDataProvider>();
            AssignedTextureMapper = _context.Get<ITextureMapper>();
            // The texture is first mapped from the animation to the document, falling back to
            // itself. The reverse mapping of that result is passed alongside it.
            IInventoryTextureDataModel textureToMap = animationDataProvider.GetMappedDataModelAnimationToDocument(TextureDataModel) ?? TextureDataModel;
            IInventoryTextureDataModel mapDocumentToAnimation = animationDataProvider.GetMappedDataModelDocumentToAnimation(textureToMap);
            AssignedTextureMapper.MapTexture(textureToMap, mapDocumentToAnimation, previousTextureConversion, ops.ToToneMapData(), transaction, previousTextureConversion.HasFlag(TextureMappingImageConversion.ConvertToHeightMap) ? 1f : 0.0f, false);
          }
          // Only mappers created here are started; a mapper found in the cache is not started by
          // this method.
          if (IsMapping)
            AssignedTextureMapper.StartMapping();
        }
      }
      else if (DiffuseLinkedTextureMapper != null)
      {
        if (_cacheTextures)
        {
          AssignedTextureMapper = documentMapper.FindOrBuildDefaultFullWhiteTexture(this, transaction, DiffuseLinkedTextureMapper.Resolution);
        }
        else
        {
          AssignedTextureMapper = _context.Get<ITextureMapper>();
          AssignedTextureMapper.MapDefaultFullWhiteTexture(transaction, DiffuseLinkedTextureMapper.Resolution);
        }
      }
      else if (_cacheTextures)
      {
        AssignedTextureMapper = documentMapper.FindOrBuildDefaultWhiteTexture(this, transaction);
      }
      else
      {
        AssignedTextureMapper = _context.Get<ITextureMapper>();
        AssignedTextureMapper.MapDefaultWhiteTexture(transaction);
      }
      // Outside mapping, StartMapping adds the hook and registration later.
      if (!IsMapping)
        return;
      AssignedTextureMapper.RequiresMaterialUpdate += AssignedTextureMapper_RequiresMaterialUpdate;
      documentMapper.RegisterMapper(this, AssignedTextureMapper);
    }

    /// <summary>
    /// Combines conversion flags. Opacity uses ConvertAlphaToMono when transparency comes from
    /// alpha, and Flip otherwise. Tone mapping or inversion adds HasToneMapping. BumpMap with
    /// displacement into "displacement" adds ConvertToHeightMap. For example, Opacity with alpha
    /// transparency and inversion gives ConvertAlphaToMono | HasToneMapping.
    /// </summary>
    private TextureMappingImageConversion DetermineTextureConversionRequirements(TextureOperations ops)
    {
      TextureMappingImageConversion mappingImageConversion = TextureMappingImageConversion.None;
      if (LookupType == TextureLookupType.Opacity && ops.EnableTransparencyFromAlpha)
        mappingImageConversion = TextureMappingImageConversion.ConvertAlphaToMono;
      else if (LookupType == TextureLookupType.Opacity)
        mappingImageConversion = TextureMappingImageConversion.Flip;
      if (ops.RequiresToneMapping() || ops.EnableInversion)
        mappingImageConversion |= TextureMappingImageConversion.HasToneMapping;
      if (LookupType == TextureLookupType.BumpMap && AllowDisplacement && _linkedToDisplacementParameter == "displacement")
        mappingImageConversion |= TextureMappingImageConversion.ConvertToHeightMap;
      return mappingImageConversion;
    }

    /// <summary>
    /// Rebuilds the lookup, transform and param-read nodes from the new operations first. It then
    /// replaces the mapper only if the conversion flags or tone-map data changed, and rebuilds the
    /// lookup again to use the new texture. Finally it links or unlinks to match EnableTexturing of
    /// the combined operations.
    /// </summary>
    public void UpdateMaterialTextureOperations(TextureOperations matTexOps)
    {
      MaterialOperations = matTexOps;
      RebuildTextureShader(true);
      RebuildCoordinateTransformShader();
      RebuildParamShader(true);
      using (ITransactionApi transaction = PushTransaction())
      {
        TextureOperations ops = MaterialOperations;
        if (AssignedTextureMapper.TextureDataModel != null)
          ops = TextureOperations.CombineTextureOperations(AssignedTextureMapper.TextureDataModel.TextureOperations, MaterialOperations);
        TextureMappingImageConversion mappingImageConversion = DetermineTextureConversionRequirements(ops);
        // A changed flag set or unequal tone-map data both count as a change. The new values are
        // stored before the rebuild reads previousTextureConversion.
        if (mappingImageConversion != previousTextureConversion || !ops.ToToneMapData().Equals(_previousConversionToneMappingData))
        {
          previousTextureConversion = mappingImageConversion;
          _previousConversionToneMappingData = ops.ToToneMapData();
          BuildAssignedTextureMapper(ops, transaction);
          RebuildTextureShader();
        }
        if (ops.EnableTexturing && !IsLinked)
          Relink(transaction);
        else if (!ops.EnableTexturing && IsLinked)
          Unlink(transaction);
      }
    }

    /// <summary>
    /// Returns early for BumpMap, Normal and IsLandVariance, and for an unchanged color. Otherwise
    /// it rebuilds the lookup, whose color_scale includes ParameterColor when modulation is enabled
    /// or the target is "cutoutOpacity".
    /// </summary>
    public void UpdateSourceColor(Color3F color)
    {
      if (LookupType == TextureLookupType.BumpMap || LookupType == TextureLookupType.Normal || LookupType == TextureLookupType.IsLandVariance || color == ParameterColor)
        return;
      ParameterColor = color;
      RebuildTextureShader();
    }

    /// <summary>
    /// Displacement changes both the lookup function chosen and whether a param-read node is
    /// needed, so both nodes are rebuilt.
    /// </summary>
    public void UpdateAllowDisplacement(bool allow)
    {
      if (allow == AllowDisplacement)
        return;
      AllowDisplacement = allow;
      RebuildTextureShader();
      RebuildParamShader();
    }

    /// <summary>
    /// The source node depends on the mapping type and TexGenTransform, and the transform node
    /// depends on the mapping's UV post transform.
    /// </summary>
    public void UpdateTextureCoordinateMapping(TextureCoordinateMapping tcm)
    {
      AssignedTextureCoordinateMapping = tcm;
      RebuildCoordinateSourceShader();
      RebuildCoordinateTransformShader();
    }

    /// <summary>
    /// A changed declaration removes any existing param-read node, takes a new name, declares a
    /// node if one is still required and optionally relinks. An unchanged declaration just updates
    /// the attributes of an existing node.
    /// </summary>
    private void RebuildParamShader(bool reLink = true)
    {
      Function function = new Function();
      if (RequiresTextureParamShader())
        function = BuildTextureParamReadShader();
      using (ITransactionApi transaction = PushTransaction())
      {
        if (function.FunctionDecl != CurrentTextureParamFunctionDecl)
        {
          if (textureParamShaderCreated)
          {
            // The material may be connected to this node, so it is unlinked before the node is
            // deleted.
            Unlink(transaction);
            transaction.Delete(TextureParamReadShaderName);
            textureParamShaderCreated = false;
            CurrentTextureParamFunctionDecl = null;
          }
          string _uniqueName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
          // A new unique name is taken even when no node is declared afterwards.
          TextureParamReadShaderName = UniqueNamer.MakeUnique("textureparamread_" + _uniqueName);
          if (RequiresTextureParamShader())
          {
            CurrentTextureParamFunctionDecl = function.FunctionDecl;
            transaction.DeclareShader(TextureParamReadShaderName, function);
            textureParamShaderCreated = true;
            transaction.CreateShaderConnection(TextureLookupShaderName, TextureParamReadShaderName, "s", "");
          }
          // With reLink false, the caller is responsible for connecting the material.
          if (!reLink)
            return;
          Relink(transaction);
        }
        else
        {
          if (!textureParamShaderCreated)
            return;
          transaction.ModifyAttributes(TextureParamReadShaderName, function);
        }
      }
    }

    /// <summary>
    /// An unchanged declaration updates the lookup in place. Otherwise the lookup is unlinked,
    /// deleted, renamed, declared again and reconnected from the transform. The param-read step is
    /// then rebuilt against the new lookup, and the material is relinked unless reLink is false.
    /// </summary>
    private void RebuildTextureShader(bool reLink = true)
    {
      Function function = BuildTextureShader();
      using (ITransactionApi transaction = PushTransaction())
      {
        if (function.FunctionDecl == CurrentShaderFunctionDecl)
        {
          transaction.ModifyShader(TextureLookupShaderName, function);
        }
        else
        {
          Unlink(transaction);
          transaction.Delete(TextureLookupShaderName);
          string _uniqueName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
          TextureLookupShaderName = UniqueNamer.MakeUnique("texturelookup_" + _uniqueName);
          CurrentShaderFunctionDecl = function.FunctionDecl;
          transaction.DeclareShader(TextureLookupShaderName, function);
          transaction.CreateShaderConnection(CoordinateTransformShaderName, TextureLookupShaderName, "uvw", "");
          // Passes reLink through, so with false neither step reconnects the material.
          RebuildParamShader(reLink);
          if (!reLink)
            return;
          Relink(transaction);
        }
      }
    }

    /// <summary>
    /// Only attributes change here, so the transform keeps its name and connections.
    /// </summary>
    private void RebuildCoordinateTransformShader()
    {
      Function function = BuildCoordinateTransformShader(AssignedTextureCoordinateMapping, textureUvPostTransform, Transactor.Api.Details.UVTextureTransforms, MaterialOperations, AssignedTextureMapper);
      using (ITransactionApi transaction = PushTransaction())
        transaction.ModifyShader(CoordinateTransformShaderName, function);
    }

    /// <summary>
    /// Switching between a UV source and a projection changes the declaration, so the node must be
    /// replaced. A change within the same kind only modifies attributes.
    /// </summary>
    private void RebuildCoordinateSourceShader()
    {
      Function function = BuildCoordinateSourceShader(AssignedTextureCoordinateMapping, Transactor.Api.Details.ProjectorTransforms);
      using (ITransactionApi transaction = PushTransaction())
      {
        if (function.FunctionDecl == CurrentCoordinateSourceFunctionDecl)
        {
          transaction.ModifyShader(CoordinateSourceShaderName, function);
        }
        else
        {
          // The transform's "coordinate" input is detached before its source node is deleted.
          transaction.RemoveShaderConnection(CoordinateTransformShaderName, "coordinate");
          transaction.Delete(CoordinateSourceShaderName);
          string _uniqueName = TextureDataModel != null ? TextureDataModel.Name : "whitetexture";
          CoordinateSourceShaderName = UniqueNamer.MakeUnique("texturecoordsource_" + _uniqueName);
          CurrentCoordinateSourceFunctionDecl = function.FunctionDecl;
          transaction.DeclareShader(CoordinateSourceShaderName, function);
          transaction.CreateShaderConnection(CoordinateSourceShaderName, CoordinateTransformShaderName, "coordinate", "");
        }
      }
    }

    /// <summary>
    /// Chooses one of five lookup functions. Color and scalar lookup types use file_texture.
    /// Allowing displacement gives a vector or scalar displacement texture for the "displacement"
    /// target, and a centred file_texture for other targets. Normal maps use
    /// tangent_space_normal_texture, and anything else uses file_bump_texture. The texture
    /// reference and addressing are then assigned to the result.
    /// </summary>
    private Function BuildTextureShader()
    {
      TextureOperations ops = MaterialOperations;
      if (AssignedTextureMapper.TextureDataModel != null)
        ops = TextureOperations.CombineTextureOperations(AssignedTextureMapper.TextureDataModel.TextureOperations, MaterialOperations);
      Function lookupFunction = new Function();
      if (LookupType == TextureLookupType.Diffuse || LookupType == TextureLookupType.Emissive || (LookupType == TextureLookupType.Opacity || LookupType == TextureLookupType.Specular) || (LookupType == TextureLookupType.GroundTerrainBrightness || LookupType == TextureLookupType.IsLandVariance || LookupType == TextureLookupType.SurfaceTerrainRoughness) || LookupType == TextureLookupType.Anisotropy)
      {
        lookupFunction.FunctionDecl = "mdl::base::file_texture(texture_2d,color,color,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,bool,float,int2,::tex::wrap_mode,float)";
        // For example, ParameterColor (0.5,0.5,0.5), gain (1,1,1) and amplification 2 give
        // color_scale (1,1,1) when modulating. Without modulation, color_scale is (2,2,2).
        if (ops.EnableTextureModulation || this.linkedToParameter == "cutoutOpacity")
        {
          lookupFunction.AssignAttribute("color_scale", ParameterColor * new Color3F(ops.ColorGain.X, ops.ColorGain.Y, ops.ColorGain.Z) * ops.Amplification);
          lookupFunction.AssignAttribute("color_offset", Color3F.Black);
        }
        else
        {
          lookupFunction.AssignAttribute("color_scale", new Color3F(ops.ColorGain.X, ops.ColorGain.Y, ops.ColorGain.Z) * ops.Amplification);
          lookupFunction.AssignAttribute("color_offset", Color3F.Black);
        }
        // IsLandVariance uses a different mono_source value from the other color and scalar types.
        if (LookupType == TextureLookupType.IsLandVariance)
          lookupFunction.AssignAttribute("mono_source", 2);
        else
          lookupFunction.AssignAttribute("mono_source", 3);
      }
      else if (AllowDisplacement)
      {
        // For example, amplification 1 on a non-HDR texture gives 0.1. A vector map doubles this
        // to 0.2, and doubles it again to 0.4 because it is not HDR, while an HDR vector map gets
        // 2.
        float heightAmplitude = ops.Amplification;
        if (!AssignedTextureMapper.IsHDR)
          heightAmplitude *= 0.1f;
        if (_linkedToDisplacementParameter == "displacement")
        {
          if (AssignedTextureMapper.DetermineIsVectorMap())
          {
            lookupFunction.FunctionDecl = "mdl::utils::displacement_utils::tangent_space_vector_displacement_texture(texture_2d,float,float,bool,bool,::utils::displacement_utils::vector_displacement_channel_order,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode)";
            lookupFunction.AssignAttribute("flip_tangent_v", true);
            heightAmplitude *= 2f;
            if (!AssignedTextureMapper.IsHDR)
              heightAmplitude *= 2f;
          }
          else
          {
            lookupFunction.FunctionDecl = "mdl::utils::displacement_utils::tangent_space_displacement_texture(texture_2d,float,float,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode)";
            lookupFunction.AssignAttribute("displacement_source", 2);
            // The offset is minus half the factor. For example, height amplitude 0.1 gives factor
            // 0.1 and offset -0.05.
            lookupFunction.AssignAttribute("offset", -heightAmplitude * 0.5f);
          }
          lookupFunction.AssignAttribute("factor", heightAmplitude);
        }
        else
        {
          // For displacement targets other than "displacement", a file_texture is used with scale
          // equal to the amplitude and offset minus half of it.
          lookupFunction.FunctionDecl = "mdl::base::file_texture(texture_2d,color,color,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,bool,float,int2,::tex::wrap_mode,float)";
          Color3F color = new Color3F(heightAmplitude);
          lookupFunction.AssignAttribute("color_offset", -color * 0.5f);
          lookupFunction.AssignAttribute("color_scale", color);
          lookupFunction.AssignAttribute("mono_source", 2);
        }
      }
      else if (AssignedTextureMapper.DetermineIsNormalMap())
      {
        lookupFunction.FunctionDecl = "mdl::base::tangent_space_normal_texture(texture_2d,float,bool,bool,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,bool,float,float,float,int2,::tex::wrap_mode,float)";
        // A negative amplification is applied as its absolute value, and both tangent flips are
        // inverted. For example, -2 with renderer flips (true,false) gives factor 2,
        // flip_tangent_u false and flip_tangent_v true.
        bool isAmplificationNegative = ops.Amplification < 0f;
        lookupFunction.AssignAttribute("factor", isAmplificationNegative ? -ops.Amplification : ops.Amplification);
        bool flipTangentU = isAmplificationNegative ^ Transactor.Api.Details.TexturesNormalFlipUV.Item1;
        bool flipTangentV = isAmplificationNegative ^ Transactor.Api.Details.TexturesNormalFlipUV.Item2;
        lookupFunction.AssignAttribute("flip_tangent_u", flipTangentU);
        lookupFunction.AssignAttribute("flip_tangent_v", flipTangentV);
      }
      else
      {
        lookupFunction.FunctionDecl = "mdl::base::file_bump_texture(texture_2d,float,::base::mono_mode,::base::texture_coordinate_info,float2,float2,::tex::wrap_mode,::tex::wrap_mode,float3,bool,bool,float,int2,::tex::wrap_mode,float)";
        lookupFunction.AssignAttribute("factor", ops.Amplification);
      }
      lookupFunction.AssignAttribute("texture", new Ref()
      {
        Reference = AssignedTextureMapper.TextureName
      });
      // A wrap flag is 1 only for Wrap addressing and 0 otherwise. clip follows only the U
      // addressing being Border, and is not set for displacement into "displacement".
      if (AssignedTextureMapper.TextureDataModel != null)
      {
        TextureAddress addressU = overrideAddressingMode ?? AssignedTextureMapper.TextureDataModel.TextureSettings.AddressU;
        TextureAddress addressV = overrideAddressingMode ?? AssignedTextureMapper.TextureDataModel.TextureSettings.AddressV;
        lookupFunction.AssignAttribute("wrap_u", addressU == TextureAddress.Wrap ? 1 : 0);
        lookupFunction.AssignAttribute("wrap_v", addressV == TextureAddress.Wrap ? 1 : 0);
        if (!AllowDisplacement || _linkedToDisplacementParameter != "displacement")
          lookupFunction.AssignAttribute("clip", addressU == TextureAddress.Border);
      }
      else
      {
        lookupFunction.AssignAttribute("wrap_u", 0);
        lookupFunction.AssignAttribute("wrap_v", 0);
      }
      if (_isForEmissiveDecal)
      {
        lookupFunction.AssignAttribute("wrap_u", 3);
        lookupFunction.AssignAttribute("wrap_v", 3);
      }
      return lookupFunction;
    }

    /// <summary>
    /// Composes the UV post transform, then the material's UV matrix, then the texture's own UV
    /// matrix, and emits the result as a 4x4 transform_coordinate matrix. Null material operations
    /// or a mapper without a data model skip the matching factor.
    /// </summary>
    public static Function BuildCoordinateTransformShader(TextureCoordinateMapping assignedTextureCoordinateMapping, Matrix23 textureUvPostTransform, RendererUVTextureTransforms transforms, TextureOperations materialOperations = null, ITextureMapper assignedTextureMapper = null)
    {
      Matrix23 uvTransform = BuildUvPostTransform(assignedTextureCoordinateMapping, textureUvPostTransform, transforms);
      if (materialOperations != null)
        uvTransform *= materialOperations.GetUvMatrix();
      if (assignedTextureMapper?.TextureDataModel != null)
        uvTransform *= assignedTextureMapper.TextureDataModel.TextureOperations.GetUvMatrix();
      Function function = new Function()
      {
        FunctionDecl = "mdl::base::transform_coordinate(float4x4,::base::texture_coordinate_info)"
      };
      function.AssignAttribute("transform", uvTransform.ToMatrix44());
      return function;
    }

    /// <summary>
    /// Applies immediately through the caller's transaction. Procedural mappings still take their
    /// transform from the renderer, so for them the stored value has no effect.
    /// </summary>
    public void SetUvModePostTransform(Matrix23 transform, ITransactionApi trans)
    {
      textureUvPostTransform = transform;
      Function transformShader = BuildCoordinateTransformShader(AssignedTextureCoordinateMapping, textureUvPostTransform, Transactor.Api.Details.UVTextureTransforms, MaterialOperations, AssignedTextureMapper);
      trans.ModifyShader(CoordinateTransformShaderName, transformShader);
    }

    /// <summary>
    /// Returns the renderer transform for the Ortho, Boxmap, Spherical, CylindricalLegacy and
    /// Cylindrical procedural types. Null, non-procedural mappings and any other type, including
    /// Radial, return the supplied default.
    /// </summary>
    public static Matrix23 BuildUvPostTransform(TextureCoordinateMapping mapping, Matrix23 defaultIfNotProcedural, RendererUVTextureTransforms transforms)
    {
      if (mapping == null || !(mapping is TextureCoordinateMappingProcedural))
        return defaultIfNotProcedural;
      switch (mapping.GetMaterialHashEnumerationType((IMesh) null))
      {
        case TextureCoordinateGenerationEnum.Ortho:
          return transforms.OrthoTransform;
        case TextureCoordinateGenerationEnum.Boxmap:
          return transforms.BoxTransform;
        case TextureCoordinateGenerationEnum.Spherical:
          return transforms.SphericalTransform;
        case TextureCoordinateGenerationEnum.CylindricalLegacy:
          return transforms.CylindricalLegacyTransform;
        case TextureCoordinateGenerationEnum.Cylindrical:
          return transforms.CylindricalTransform;
        default:
          return defaultIfNotProcedural;
      }
    }

    /// <summary>
    /// For procedural mappings, builds a coordinate_projection whose matrix is the mapping's
    /// TexGenTransform times the renderer transform for that projection type. Cylindrical and
    /// CylindricalLegacy share projection_type 8 but use different matrices. Null, non-procedural
    /// mappings and unlisted types fall back to a plain UV source.
    /// </summary>
    public static Function BuildCoordinateSourceShader(TextureCoordinateMapping mapping, RendererProjectorTransforms transforms)
    {
      if (mapping == null || !(mapping is TextureCoordinateMappingProcedural))
        return BuildUVSourceShader();
      Function function = new Function();
      function.FunctionDecl = "mdl::base::coordinate_projection(::base::texture_coordinate_system,int,::base::projection_mode,float4x4)";
      Matrix34 projectionMatrix = ((TextureCoordinateMappingProcedural) mapping).TexGenTransform;
      switch (mapping.GetMaterialHashEnumerationType((IMesh) null))
      {
        case TextureCoordinateGenerationEnum.Ortho:
          function.AssignAttribute("projection_type", 5);
          projectionMatrix *= transforms.OrthoTransform;
          break;
        case TextureCoordinateGenerationEnum.Spherical:
          function.AssignAttribute("projection_type", 6);
          projectionMatrix *= transforms.SphericalTransform;
          break;
        case TextureCoordinateGenerationEnum.Radial:
          function.AssignAttribute("projection_type", 9);
          projectionMatrix *= transforms.RadialTransform;
          break;
        case TextureCoordinateGenerationEnum.Boxmap:
          function.AssignAttribute("projection_type", 1);
          projectionMatrix *= transforms.BoxTransform;
          break;
        case TextureCoordinateGenerationEnum.CylindricalLegacy:
          function.AssignAttribute("projection_type", 8);
          projectionMatrix *= transforms.CylindricalLegacyTransform;
          break;
        case TextureCoordinateGenerationEnum.Cylindrical:
          function.AssignAttribute("projection_type", 8);
          projectionMatrix *= transforms.CylindricalTransform;
          break;
        default:
          return BuildUVSourceShader();
      }
      function.AssignAttribute("projection_transform", projectionMatrix.ToMatrix44());
      return function;
    }

    /// <summary>
    /// Assigns no attributes.
    /// </summary>
    public static Function BuildUVSourceShader()
    {
      return new Function()
      {
        FunctionDecl = "mdl::base::coordinate_source(::base::texture_coordinate_system,int)"
      };
    }

    /// <summary>
    /// Re-targets the link only when the material changes or nothing is linked. The lookup is
    /// rebuilt without relinking so it matches the new target first, then linked if texturing is
    /// enabled. The source color is updated in every case.
    /// </summary>
    public void ResetLink(string materialName, string diffuseTextureParameter, string linkedToBumpParameter, string linkedToDisplacementParameter, string bumpEnableParameter, Color3F getAttributeAsColor, ITransactionApi trans)
    {
      if (materialName != linkedToMaterial || !IsLinked)
      {
        Unlink(trans);
        linkedToMaterial = materialName;
        linkedToParameter = diffuseTextureParameter;
        _linkedToBumpParameter = linkedToBumpParameter;
        _linkedToDisplacementParameter = linkedToDisplacementParameter;
        _bumpEnableParameter = bumpEnableParameter;
        RebuildTextureShader(false);
        if (MaterialOperations.EnableTexturing)
          Relink(trans);
      }
      UpdateSourceColor(getAttributeAsColor);
    }

    /// <summary>
    /// When the linked parameter is the bump parameter, the lookup is not Normal and an enable
    /// attribute exists, bump is switched off on the material. The connection is then removed and
    /// listeners are told the material changed.
    /// </summary>
    public void Unlink(ITransactionApi trans)
    {
      if (!IsLinked)
        return;
      if (linkedToParameter == _linkedToBumpParameter && LookupType != TextureLookupType.Normal && !string.IsNullOrEmpty(_bumpEnableParameter))
      {
        AttributeSet attributes = new AttributeSet();
        attributes.AssignAttribute(_bumpEnableParameter, false);
        trans.ModifyAttributes(linkedToMaterial, attributes);
      }
      trans.RemoveShaderConnection(linkedToMaterial, linkedToParameter);
      IsLinked = false;
      InvokeRequiresMaterialUpdate();
    }

    /// <summary>
    /// For BumpMap, the target is the bump parameter, or the displacement parameter when
    /// displacement is allowed. An empty target returns without marking the link. The param-read
    /// node is connected when it exists, and otherwise the lookup node. For BumpMap, the enable
    /// attribute is set to true for a direct lookup connection and false through param-read.
    /// </summary>
    public void Relink(ITransactionApi trans)
    {
      if (IsLinked)
        return;
      if (LookupType == TextureLookupType.BumpMap)
      {
        if (!AllowDisplacement)
          linkedToParameter = _linkedToBumpParameter;
        else
          linkedToParameter = _linkedToDisplacementParameter;
      }
      if (string.IsNullOrEmpty(linkedToParameter))
        return;
      IsLinked = true;
      if (!textureParamShaderCreated)
      {
        if (LookupType == TextureLookupType.BumpMap && !string.IsNullOrEmpty(_bumpEnableParameter))
        {
          AttributeSet attributes = new AttributeSet();
          attributes.AssignAttribute(_bumpEnableParameter, true);
          trans.ModifyAttributes(linkedToMaterial, attributes);
        }
        trans.CreateShaderConnection(TextureLookupShaderName, linkedToMaterial, linkedToParameter, "");
      }
      else
      {
        if (LookupType == TextureLookupType.BumpMap && !string.IsNullOrEmpty(_bumpEnableParameter))
        {
          AttributeSet attributes = new AttributeSet();
          attributes.AssignAttribute(_bumpEnableParameter, false);
          trans.ModifyAttributes(linkedToMaterial, attributes);
        }
        trans.CreateShaderConnection(TextureParamReadShaderName, linkedToMaterial, linkedToParameter, "");
      }
    }

    /// <summary>
    /// Repeated calls do nothing. It watches the texture's property changes and the mapper's update
    /// event, and registers with documentMapper only when caching.
    /// </summary>
    public override void StartMapping()
    {
      if (IsMapping)
        return;
      if (Dispatcher != null)
        Dispatcher.VerifyAccess();
      IsMapping = true;
      if (TextureDataModel != null)
        TextureDataModel.PropertyChanged += TextureNode_PropertyChanged;
      if (AssignedTextureMapper == null)
        return;
      AssignedTextureMapper.StartMapping();
      AssignedTextureMapper.RequiresMaterialUpdate += AssignedTextureMapper_RequiresMaterialUpdate;
      if (!_cacheTextures)
        return;
      documentMapper.RegisterMapper(this, AssignedTextureMapper);
    }

    /// <summary>
    /// Reverses StartMapping. Unregistering from the cache runs in its own transaction.
    /// </summary>
    public override void CeaseMapping()
    {
      if (!IsMapping)
        return;
      if (Dispatcher != null)
        Dispatcher.VerifyAccess();
      if (TextureDataModel != null)
        TextureDataModel.PropertyChanged -= TextureNode_PropertyChanged;
      if (AssignedTextureMapper != null && IsMapping)
      {
        AssignedTextureMapper.RequiresMaterialUpdate -= AssignedTextureMapper_RequiresMaterialUpdate;
        if (_cacheTextures)
        {
          using (ITransactionApi transaction = PushTransaction())
            documentMapper.UnRegisterMap(transaction, this, AssignedTextureMapper);
        }
      }
      IsMapping = false;
    }

    /// <summary>
    /// Only TextureOperations and TextureSettings changes matter. The lookup, transform and
    /// param-read nodes are rebuilt, the link state follows EnableTexturing of the combined
    /// operations, and listeners are notified.
    /// </summary>
    private void TextureNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(e.PropertyName == "TextureOperations") && !(e.PropertyName == "TextureSettings"))
        return;
      RebuildTextureShader();
      RebuildCoordinateTransformShader();
      RebuildParamShader();
      using (ITransactionApi transaction = PushTransaction())
      {
        TextureOperations ops = MaterialOperations;
        if (AssignedTextureMapper.TextureDataModel != null)
          ops = TextureOperations.CombineTextureOperations(AssignedTextureMapper.TextureDataModel.TextureOperations, MaterialOperations);
        if (ops.EnableTexturing && !IsLinked)
          Relink(transaction);
        else if (!ops.EnableTexturing && IsLinked)
          Unlink(transaction);
      }
      InvokeRequiresMaterialUpdate();
    }

    /// <summary>
    /// Stops mapping and unlinks, then deletes all four node names, including the param-read name
    /// when no such node was declared.
    /// </summary>
    public override void Destroy(ITransactionApi trans)
    {
      CeaseMapping();
      if (IsLinked)
        Unlink(trans);
      textureParamShaderCreated = false;
      trans.Delete(TextureParamReadShaderName);
      trans.Delete(TextureLookupShaderName);
      trans.Delete(CoordinateTransformShaderName);
      trans.Delete(CoordinateSourceShaderName);
      CurrentShaderFunctionDecl = "";
    }

    /// <summary>
    /// A change in the mapper can change what the lookup references, so the lookup is rebuilt
    /// before listeners are notified.
    /// </summary>
    private void AssignedTextureMapper_RequiresMaterialUpdate(object sender, EventArgs e)
    {
      RebuildTextureShader();
      InvokeRequiresMaterialUpdate();
    }

    public event EventHandler RequiresMaterialUpdate;

    private void InvokeRequiresMaterialUpdate()
    {
      // The handler is copied first, so an unsubscribe between the null check and the call cannot
      // null it.
      EventHandler requiresMaterialUpdate = RequiresMaterialUpdate;
      if (requiresMaterialUpdate == null)
        return;
      requiresMaterialUpdate(this, EventArgs.Empty);
    }

    /// <summary>
    /// Sets one addressing mode for both U and V and rebuilds the lookup; this method cannot clear
    /// the override.
    /// </summary>
    public void SetOverrideAddressingMode(TextureAddress border)
    {
      overrideAddressingMode = border;
      RebuildTextureShader();
    }
  }
}
