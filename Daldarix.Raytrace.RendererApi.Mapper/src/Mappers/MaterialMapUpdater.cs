/*
 * Keeps one inventory material in the renderer in step with its data model: a shader graph held by
 * an IMaterialMapData, plus one TextureLookupMapper per textured channel described by the static
 * Channels table. Initialize has to run first; it gets the material data from the context, applies
 * the part's corner rounding and opacity, then builds the lookups. StartMapping hooks the
 * material, the part, the part's resolved opacity and the inventory part; each handler opens a
 * transaction that can rebuild the shader, refresh the lookups and relink them. Relinking has to
 * follow any shader rebuild, because the graph may have been redeclared under a new MaterialName.
 * Destroy stops mapping before it tears down the lookups and the material data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Maps an inventory material into the renderer: its material data (the shader graph) and one texture
    /// lookup per textured channel, linked to the channel's parameter. Changes of the material, its maps and
    /// texture operations, and of the part's corner rounding and opacity reach the renderer while mapping.
    /// </summary>
    public class MaterialMapUpdater : ANodeMapUpdater, IMaterialMapUpdater
    {
        /// <summary>
        /// A texture channel of the material: its map, its operations, the kind of lookup, the material
        /// parameter it links to, the key of its distilled texture, and the properties that change it.
        /// </summary>
        private class Channel
        {
            /// <summary>
            /// Reads the channel's own map; when this gives null, ChannelTexture falls back to a
            /// distilled texture.
            /// </summary>
            public Func<IInventoryMaterialDataModel, IInventoryTextureDataModel> Map;
            /// <summary>
            /// May return null, in which case UpdateTextureMaps passes an empty TextureOperations
            /// instead.
            /// </summary>
            public Func<IInventoryMaterialDataModel, TextureOperations> Operations;
            public TextureLookupType LookupType;
            /// <summary>
            /// Picks the parameter name from the current implementation; a null or empty name means
            /// the channel gets no lookup, even if it has a texture.
            /// </summary>
            public Func<MaterialImplInfo, string> Parameter;
            /// <summary>
            /// Key into the material's DistTextures; left null for the metallic channel, so that
            /// channel never uses a distilled texture.
            /// </summary>
            public TextureLookupType? Distilled;
            /// <summary>
            /// Compared with PropertyChangedEventArgs.PropertyName in Material_PropertyChanged, so
            /// it must match the data model's property name exactly.
            /// </summary>
            public string MapProperty;
            public string OperationsProperty;
            /// <summary>
            /// Set only on the bump channel; BumpLookupMapper finds its lookup by this flag, and
            /// only this lookup can be made a displacement.
            /// </summary>
            public bool IsBump;
        }

        /// <summary>
        /// Static, so every updater uses the same Channel instances as its dictionary keys,
        /// compared by reference; lookups are created in this order.
        /// </summary>
        private static readonly Channel[] Channels =
        {
            new Channel { Map = m => m.DiffuseMap, Operations = m => m.DiffuseTextureOperations, LookupType = TextureLookupType.Diffuse, Parameter = i => i.DiffuseTextureParameter, Distilled = TextureLookupType.DiffuseLookup, MapProperty = "DiffuseMap", OperationsProperty = "DiffuseTextureOperations" },
            new Channel { Map = m => m.SpecularMap, Operations = m => m.SpecularTextureOperations, LookupType = TextureLookupType.Specular, Parameter = i => i.SpecularTextureParameter, Distilled = TextureLookupType.SpecularLookup, MapProperty = "SpecularMap", OperationsProperty = "SpecularTextureOperations" },
            new Channel { Map = m => m.MetallicMap, Operations = m => m.MetallicTextureOperations, LookupType = TextureLookupType.Metalness, Parameter = i => i.MetallicTextureParameter, MapProperty = "MetallicMap", OperationsProperty = "MetallicTextureOperations" },
            new Channel { Map = m => m.RoughnessMap, Operations = m => m.RoughnessTextureOperations, LookupType = TextureLookupType.Roughness, Parameter = i => i.RoughnessTextureParameter, Distilled = TextureLookupType.RoughLookup, MapProperty = "RoughnessMap", OperationsProperty = "RoughnessTextureOperations" },
            new Channel { Map = m => m.TransparencyMap, Operations = m => m.TransparencyTextureOperations, LookupType = TextureLookupType.Opacity, Parameter = i => i.TransparencyTextureParameter, Distilled = TextureLookupType.AlphaLookup, MapProperty = "TransparencyMap", OperationsProperty = "TransparencyTextureOperations" },
            new Channel { Map = m => m.AnisotropicMap, Operations = m => m.AnisotropicTextureOperations, LookupType = TextureLookupType.Anisotropy, Parameter = i => i.AnisoTextureParameter, Distilled = TextureLookupType.AnisotropyLookup, MapProperty = "AnisotropicMap", OperationsProperty = "AnisotropicTextureOperations" },
            new Channel { Map = m => m.BumpMap, Operations = m => m.BumpTextureOperations, LookupType = TextureLookupType.BumpMap, Parameter = i => i.BumpTextureParameter, Distilled = TextureLookupType.BumpLookup, MapProperty = "BumpMap", OperationsProperty = "BumpTextureOperations", IsBump = true },
        };

        private readonly IDocumentMapper documentMapper;
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly IContext context;
        /// <summary>
        /// Source of the part's mesh for texture coordinates; without it the lookups get a null
        /// mapping.
        /// </summary>
        private readonly IAnimationAssetAccessor assetAccessor;
        private readonly IUserSettings userSettings;
        /// <summary>
        /// At most one lookup per channel, and only for channels that have a texture and a
        /// non-empty parameter.
        /// </summary>
        private readonly Dictionary<Channel, TextureLookupMapper> lookupMappers = new Dictionary<Channel, TextureLookupMapper>();
        /// <summary>
        /// The inventory part actually subscribed to, kept apart from PartDataModel.InventoryPart
        /// so that the unsubscribe hits the same instance after the part's inventory part is
        /// replaced.
        /// </summary>
        private IInventoryPartDataModel hookedInventoryPart;
        /// <summary>
        /// Exists only while mapping: created in StartMapping and disposed in CeaseMapping.
        /// </summary>
        private PartVisibilityWatcher partVisibilityWatcher;
        private ICameraDataModel camera;
        private bool forIesThumb;

        public MaterialMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer, IDocumentMapper documentMapper, IContext context,
            IDelayedBatchOperator delayedBatchOperator, IAnimationAssetAccessor assetAccessor, IUserSettings userSettings)
            : base(transactor, uniqueNamer)
        {
            this.documentMapper = documentMapper;
            this.context = context;
            this.delayedBatchOperator = delayedBatchOperator;
            this.assetAccessor = assetAccessor;
            this.userSettings = userSettings;
        }

        /// <summary>
        /// Raised when the shader was redeclared under a new name or the displacement changed, so
        /// geometry that refers to the material must be refreshed.
        /// </summary>
        public event EventHandler RequiresModelUpdate;

        public event EventHandler MaterialUpdated;

        /// <summary>
        /// Raised after map and BumpAsDisplacement changes even when IsDisplaced ends up the same.
        /// </summary>
        public event EventHandler IsDisplacedChanged;

        public IInventoryMaterialDataModel MaterialDataModel { get; private set; }

        public IPartInstanceDataModel PartDataModel { get; private set; }

        public bool EnableDisplacement { get; private set; }

        public IMaterialMapData MaterialData { get; private set; }

        /// <summary>
        /// Before Initialize and after Destroy the fallback name is returned, and anything keyed by
        /// it (such as the distill queue) uses that fallback.
        /// </summary>
        public string MaterialName => MaterialData == null ? "invalidmaterial" : MaterialData.MaterialName;

        /// <summary>
        /// Whether the texture lookups share their textures through the document mapper; a temporary material
        /// (the distiller's) loads its own.
        /// </summary>
        public bool CacheTextures { get; set; } = true;

        public bool IsDisplaced => BumpLookupMapper != null && BumpLookupMapper.IsCurrentDisplacement;

        /// <summary>
        /// Searches at most seven entries and returns null when there is no bump lookup.
        /// </summary>
        private TextureLookupMapper BumpLookupMapper => lookupMappers.Where(l => l.Key.IsBump).Select(l => l.Value).FirstOrDefault();

        /// <summary>
        /// Must run before StartMapping, which subscribes only to the models stored here.
        /// </summary>
        public void Initialize(IInventoryMaterialDataModel materialDataModel, IPartInstanceDataModel partDataModel, bool enableDisplacement, ITransactionApi transaction,
            bool forIesThumb = false, bool isDistiller = false, ICameraDataModel camera = null)
        {
            EnableDisplacement = enableDisplacement;
            MaterialDataModel = materialDataModel;
            PartDataModel = partDataModel;
            this.camera = camera;
            this.forIesThumb = forIesThumb;

            // A generic MDL material is distilled first where the renderer cannot render MDL, unless this is
            // itself the distiller's material.
            if (materialDataModel?.Material is GenericMdlMaterial && !isDistiller && DistillationManager.Initialized && !Transactor.Api.Details.MaterialsSupportMDL)
            {
                // Runs synchronously, so distilled textures can already be present when the
                // lookups are built below.
                DistillationManager.DistillSync(materialDataModel);
            }

            MaterialData = context.Get<IMaterialMapData>();
            // Declares the shader graph in the given transaction under a unique material name.
            MaterialData.CreateData(partDataModel, materialDataModel, enableDisplacement, transaction, forIesThumb, camera);
            // Corner rounding and opacity need a part, so a material mapped without a part keeps
            // the defaults of its graph.
            if (partDataModel != null && MaterialData.MaterialDataModel != null)
            {
                MaterialData.UpdateCornerRounding(partDataModel.CornerRounding, transaction);
                // The true flag sends the opacity to the renderer at once instead of only into the
                // local graph.
                MaterialData.UpdateOpacity(CalculateCurrentOpacity(), true, transaction);
            }

            if (MaterialDataModel != null)
            {
                UpdateTextureMaps(transaction);
                // Only when the bump lookup turned out to be a displacement; SetAllowDisplacement
                // returns true only if the shader was redeclared under a new name, which is why
                // the lookups then relink.
                if (BumpLookupMapper != null && BumpLookupMapper.IsCurrentDisplacement && MaterialData.SetAllowDisplacement(true, transaction))
                {
                    RelinkTextureMaps(transaction);
                }
            }

            // Generic MDL materials without distilled textures wait in the distiller's queue.
            if (materialDataModel?.Material is GenericMdlMaterial && !isDistiller && materialDataModel.DistTextures.Count == 0)
            {
                // Keyed by material name; Destroy removes the same key.
                DistillationManager.MatsDistillQueue[MaterialName] = materialDataModel;
            }
        }

        /// <summary>
        /// Calling it twice subscribes once.
        /// </summary>
        public override void StartMapping()
        {
            if (IsMapping)
            {
                return;
            }

            // Set before subscribing, so lookups created by handlers from here on are started in
            // UpdateTextureMaps.
            IsMapping = true;

            if (MaterialDataModel != null)
            {
                MaterialDataModel.PropertyChanged += Material_PropertyChanged;
            }

            if (PartDataModel != null)
            {
                PartDataModel.PropertyChanged += Part_PropertyChanged;
                partVisibilityWatcher = new PartVisibilityWatcher(PartDataModel);
                partVisibilityWatcher.OpacityResolvedChanged += PartVisibilityWatcher_OpacityResolvedChanged;
                // Captured here so that CeaseMapping unsubscribes from this exact instance.
                hookedInventoryPart = PartDataModel.InventoryPart;
            }

            if (hookedInventoryPart != null)
            {
                hookedInventoryPart.PropertyChanged += InventoryPart_PropertyChanged;
            }

            // Lookups built by Initialize before mapping started are started here.
            foreach (var lookup in lookupMappers.Values)
            {
                lookup.StartMapping();
            }
        }

        public override void CeaseMapping()
        {
            if (!IsMapping)
            {
                return;
            }

            // Cleared first, so Part_PropertyChanged no longer rehooks inventory parts and new
            // lookups are not started.
            IsMapping = false;

            if (MaterialDataModel != null)
            {
                MaterialDataModel.PropertyChanged -= Material_PropertyChanged;
            }

            if (PartDataModel != null)
            {
                PartDataModel.PropertyChanged -= Part_PropertyChanged;
            }

            if (partVisibilityWatcher != null)
            {
                partVisibilityWatcher.OpacityResolvedChanged -= PartVisibilityWatcher_OpacityResolvedChanged;
                // Disposed rather than kept, since StartMapping creates a fresh watcher.
                partVisibilityWatcher.Dispose();
                partVisibilityWatcher = null;
            }

            if (hookedInventoryPart != null)
            {
                hookedInventoryPart.PropertyChanged -= InventoryPart_PropertyChanged;
            }

            // The next StartMapping reads the part's inventory part again.
            hookedInventoryPart = null;

            foreach (var lookup in lookupMappers.Values)
            {
                lookup.CeaseMapping();
            }
        }

        /// <summary>
        /// Stops the events first, so no handler runs against half destroyed lookups.
        /// </summary>
        public override void Destroy(ITransactionApi trans)
        {
            // Ceasing first also stops every lookup before it is destroyed.
            CeaseMapping();
            foreach (var lookup in lookupMappers.Values)
            {
                // Unhooked before Destroy, so a lookup cannot trigger a rebuild of the material
                // while it is being torn down.
                lookup.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                lookup.Destroy(trans);
            }

            // Once cleared, BumpLookupMapper is null and IsDisplaced is false.
            lookupMappers.Clear();
            MaterialData?.Destroy(trans);

            if (MaterialDataModel?.Material is GenericMdlMaterial)
            {
                // Runs before MaterialData is set to null, because after that MaterialName yields
                // the fallback and the queue entry would not be found.
                DistillationManager.MatsDistillQueue.TryRemove(MaterialName, out _);
            }

            // Handlers that check MaterialData now return early, and MaterialName yields the
            // fallback.
            MaterialData = null;
        }

        private void Material_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes raised off the dispatcher thread are handed to it, so the renderer is changed from one
            // thread.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                // Invoke blocks until the handler has run on the dispatcher thread; the return
                // keeps it from running a second time here.
                Dispatcher.Invoke(new EventHandler<PropertyChangedEventArgs>(Material_PropertyChanged), sender, e);
                return;
            }

            // Events that arrive after Destroy are ignored.
            if (MaterialData == null)
            {
                return;
            }

            if (e.PropertyName == nameof(IInventoryMaterialDataModel.Material))
            {
                // A replaced material object needs a full shader rebuild, not only new lookups.
                DoRebuildShader();
            }
            else if (Channels.Any(c => c.MapProperty == e.PropertyName) ||
                     (e.PropertyName == nameof(IInventoryMaterialDataModel.DistTextures) && Transactor.Api.Details.MaterialsUpdateDistTextures))
            {
                // Handles a changed map, or new distilled textures where the renderer takes them;
                // the lookups are refreshed and displacement follows the bump lookup.
                using (ITransactionApi t = PushTransaction())
                {
                    UpdateTextureMaps(t);
                    // True only when the shader was redeclared under a new name, so the lookups
                    // must relink and the model must update.
                    if (MaterialData.SetAllowDisplacement(IsDisplaced, t))
                    {
                        RelinkTextureMaps(t);
                        InvokeRequiresModelUpdate();
                    }
                }

                // Raised whether or not any lookup actually changed.
                InvokeMaterialUpdated();
                InvokeIsDisplacedChanged();
            }
            else if (Channels.Any(c => c.OperationsProperty == e.PropertyName))
            {
                // A change of texture operations only updates the existing lookup; a channel
                // without a lookup ignores it.
                var channel = Channels.First(c => c.OperationsProperty == e.PropertyName);
                TextureLookupMapper lookup;
                if (lookupMappers.TryGetValue(channel, out lookup))
                {
                    lookup.UpdateMaterialTextureOperations(channel.Operations(MaterialDataModel));
                }
            }
            else if (e.PropertyName == nameof(IInventoryMaterialDataModel.BumpAsDisplacement))
            {
                // The bump lookup is switched first, so IsDisplaced already reflects the new
                // setting when it is passed to SetAllowDisplacement.
                BumpLookupMapper?.UpdateAllowDisplacement(MaterialDataModel.BumpAsDisplacement && EnableDisplacement);
                using (ITransactionApi t = PushTransaction())
                {
                    // The result is not used, because DoRebuildShader below relinks the lookups
                    // and the model update is raised anyway.
                    MaterialData.SetAllowDisplacement(IsDisplaced, t);
                }

                DoRebuildShader();
                InvokeIsDisplacedChanged();
                InvokeRequiresModelUpdate();
            }
        }

        private void Part_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPartInstanceDataModel.CornerRounding))
            {
                using (ITransactionApi t = PushTransaction())
                {
                    // UpdateCornerRounding skips the renderer when the value is unchanged or the
                    // material type takes no rounding.
                    MaterialData?.UpdateCornerRounding(PartDataModel.CornerRounding, t);
                }
            }
            else if (e.PropertyName == nameof(IPartInstanceDataModel.InventoryPart) && IsMapping)
            {
                // Only while mapping; otherwise the next StartMapping picks up the new inventory
                // part.
                if (hookedInventoryPart != null)
                {
                    hookedInventoryPart.PropertyChanged -= InventoryPart_PropertyChanged;
                }

                hookedInventoryPart = PartDataModel.InventoryPart;
                if (hookedInventoryPart != null)
                {
                    hookedInventoryPart.PropertyChanged += InventoryPart_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A burst of mesh changes of one material rebuilds its texture coordinate mapping once.
        /// </summary>
        private void InventoryPart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The batch key includes the material name, e.g.
            // "Oak_material_rebuildcoordinatemapping", so each material's burst of mesh changes is
            // merged on its own.
            if (e.PropertyName == "MeshSettings" && MaterialData != null)
            {
                delayedBatchOperator.Invoke(MaterialData.MaterialName + "_rebuildcoordinatemapping", DoRebuildCoordinateMapping);
            }
        }

        private void PartVisibilityWatcher_OpacityResolvedChanged(object sender, EventArgs eventArgs)
        {
            using (ITransactionApi t = PushTransaction())
            {
                if (MaterialData != null)
                {
                    // Sends the product of part and model opacity to the renderer at once.
                    MaterialData.UpdateOpacity(CalculateCurrentOpacity(), true, t);
                }
            }
        }

        /// <summary>
        /// A texture lookup that changed refreshes every map and rebuilds the shader; a full model update is
        /// asked for only when the shader was redeclared or the displacement changed.
        /// </summary>
        private void TextureMapper_RequiresMaterialUpdate(object sender, EventArgs e)
        {
            if (MaterialData == null)
            {
                return;
            }

            using (ITransactionApi t = PushTransaction())
            {
                // The lookups are refreshed before the rebuild, and then relinked afterwards to
                // the graph and name the rebuild produced.
                UpdateTextureMaps(t);
                var displacementChanged = MaterialData.SetAllowDisplacement(IsDisplaced, t);
                // True when the graph was redeclared under a new name.
                var needFullModelUpdate = MaterialData.RebuildShader(t);
                RelinkTextureMaps(t);
                if (MaterialDataModel?.Material is GenericMdlMaterial)
                {
                    // Requeued so the distiller handles the changed material again.
                    DistillationManager.MatsDistillQueue[MaterialName] = MaterialDataModel;
                }

                if (needFullModelUpdate || displacementChanged)
                {
                    // The model is updated once for either cause.
                    InvokeRequiresModelUpdate();
                }
            }
        }

        private void DoRebuildCoordinateMapping()
        {
            // Worked out once for all lookups; null when there is no part or mesh.
            var mapping = GetCurrentTextureCoordinateMapping();
            foreach (var lookup in lookupMappers.Values)
            {
                lookup.UpdateTextureCoordinateMapping(mapping);
            }
        }

        /// <summary>
        /// Rebuilds the shader from the material as it is now (a changed colour, say) and links the lookups to
        /// the rebuilt graph; a redeclared graph asks for a full model update.
        /// </summary>
        private void DoRebuildShader()
        {
            if (MaterialData == null)
            {
                return;
            }

            using (ITransactionApi t = PushTransaction())
            {
                // Rebuilt first, so UpdateTextureMaps reads the parameters of the new
                // implementation.
                bool changed = MaterialData.RebuildShader(t);
                UpdateTextureMaps(t);
                RelinkTextureMaps(t);
                // Applies the current part opacity to the rebuilt graph and the renderer.
                MaterialData.UpdateOpacity(CalculateCurrentOpacity(), true, t);
                if (changed)
                {
                    InvokeRequiresModelUpdate();
                }
            }

            InvokeMaterialUpdated();
            if (MaterialDataModel?.Material is GenericMdlMaterial)
            {
                // Requeued after the rebuild so the distiller sees the current material.
                DistillationManager.MatsDistillQueue[MaterialName] = MaterialDataModel;
            }
        }

        /// <summary>
        /// Brings the lookups in line with the material's maps: a channel whose texture changed gets a new
        /// lookup, a channel without texture (or whose material takes no bump) loses its lookup.
        /// </summary>
        private void UpdateTextureMaps(ITransactionApi transaction)
        {
            // Nothing to map without a material or before the material data has built an
            // implementation.
            if (MaterialDataModel == null || MaterialData?.CurrentMaterialImpl == null)
            {
                return;
            }

            var impl = MaterialData.CurrentMaterialImpl;
            foreach (var channel in Channels)
            {
                var texture = ChannelTexture(channel);
                var parameter = channel.Parameter(impl);
                TextureLookupMapper lookup;
                if (lookupMappers.TryGetValue(channel, out lookup))
                {
                    // A lookup is kept only for the very same texture instance and a parameter
                    // that still exists; a distilled texture is a new object on each call, so its
                    // lookup is rebuilt every time.
                    if (texture != null && ReferenceEquals(lookup.TextureDataModel, texture) && !string.IsNullOrEmpty(parameter))
                    {
                        continue;
                    }

                    // Unhooked and destroyed before removal, so the old lookup raises no more
                    // updates.
                    lookup.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                    lookup.Destroy(transaction);
                    lookupMappers.Remove(channel);
                }

                // Channels without a texture or parameter stay without a lookup.
                if (texture == null || string.IsNullOrEmpty(parameter))
                {
                    continue;
                }

                lookup = new TextureLookupMapper(CacheTextures, context, Transactor, UniqueNamer, documentMapper);
                lookup.RequiresMaterialUpdate += TextureMapper_RequiresMaterialUpdate;
                // The parameter's current colour comes from the graph; displacement is allowed
                // only on the bump channel when BumpAsDisplacement and EnableDisplacement are both
                // set.
                lookup.MapTextureAssignment(texture, GetCurrentTextureCoordinateMapping(), channel.Operations(MaterialDataModel) ?? new TextureOperations(),
                    channel.LookupType, MaterialName, parameter, impl.BumpTextureParameter, impl.DisplacementTextureParameter, impl.BumpEnableParameter,
                    impl.shaderGraph.GetAttributeAsColor(parameter), channel.IsBump && MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                lookupMappers[channel] = lookup;
                // Started only while mapping; otherwise StartMapping starts it later.
                if (IsMapping)
                {
                    lookup.StartMapping();
                }
            }
        }

        /// <summary>
        /// Links every lookup to the current material under its channel's parameter, scaled by that
        /// parameter's colour.
        /// </summary>
        private void RelinkTextureMaps(ITransactionApi transaction)
        {
            var impl = MaterialData?.CurrentMaterialImpl;
            if (impl == null)
            {
                return;
            }

            // No lookup is recreated; each one only changes the material name and parameters it
            // links to, which is needed after the graph was redeclared.
            foreach (var lookup in lookupMappers)
            {
                var parameter = lookup.Key.Parameter(impl);
                lookup.Value.ResetLink(MaterialName, parameter, impl.BumpTextureParameter, impl.DisplacementTextureParameter, impl.BumpEnableParameter,
                    impl.shaderGraph.GetAttributeAsColor(parameter), transaction);
            }
        }

        /// <summary>
        /// The channel's map; without one, the distilled texture where the renderer takes distilled textures.
        /// A bump map only where the material takes one.
        /// </summary>
        private IInventoryTextureDataModel ChannelTexture(Channel channel)
        {
            var texture = channel.Map(MaterialDataModel);
            if (texture != null)
            {
                // A bump map is dropped when the material does not accept one, and no distilled
                // fallback is tried.
                return !channel.IsBump || DoesMaterialAllowBumpMapping(MaterialDataModel.Material) ? texture : null;
            }

            TextureWrapper distilled;
            // Only where the renderer takes distilled textures and the channel has a distilled
            // key; metallic has none.
            if (channel.Distilled.HasValue && Transactor.Api.Details.MaterialsUpdateDistTextures &&
                MaterialDataModel.DistTextures.TryGetValue(channel.Distilled.Value, out distilled))
            {
                // A temporary model wrapping the distilled texture, e.g. named "Oak_texDiffuse"
                // for material "Oak" before MakeUnique makes it unique.
                return new InventoryTextureDataModel
                {
                    Active = true,
                    Name = UniqueNamer.MakeUnique(MaterialDataModel.Name + "_tex" + channel.LookupType),
                    Guid = distilled.Guid,
                    ProxyImage = distilled.AssetImage,
                };
            }

            return null;
        }

        /// <summary>
        /// Look2 materials allow bump only if reflection is off or distorted by bump.
        /// </summary>
        private static bool DoesMaterialAllowBumpMapping(UserMaterial mat)
        {
            // A missing material or one that cannot use bump maps takes no bump.
            if (mat == null || !mat.CanUseBumpMap())
            {
                return false;
            }

            // For example, a Look2 material with active reflection that bump does not distort
            // gives false; every other kind of material gives true.
            return !(mat is Look2Material look2) || !look2.ReflectionIsActive || look2.ReflectionDistortedByBump;
        }

        /// <summary>
        /// The texture coordinates of the part's mesh; null without a part or mesh.
        /// </summary>
        private TextureCoordinateMapping GetCurrentTextureCoordinateMapping()
        {
            if (PartDataModel?.InventoryPart == null)
            {
                return null;
            }

            // Without an asset accessor, or when the asset is not a mesh wrapper, the result is
            // null.
            var meshWrapper = assetAccessor?.GetAsset(PartDataModel.InventoryPart) as IMeshWrapper;
            if (meshWrapper == null)
            {
                return null;
            }

            // Only the diffuse surface channel of the mesh is used, for every texture lookup.
            return meshWrapper.TextureCoordinateMappingSet.GetChannel(meshWrapper.TextureCoordinateMappingSet.GetChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel));
        }

        /// <summary>
        /// The resolved part opacity times the model opacity; a missing value counts as 1.
        /// </summary>
        private float CalculateCurrentOpacity()
        {
            // For example, part opacity 0.5 and model opacity 0.8 give 0.4; with no part the
            // result is 1.
            float partOpacity = PartDataModel?.OpacityResolved ?? 1;
            return partOpacity * (PartDataModel?.Model?.Opacity ?? 1);
        }

        /// <summary>
        /// Without subscribers nothing is raised.
        /// </summary>
        private void InvokeRequiresModelUpdate() => RequiresModelUpdate?.Invoke(this, EventArgs.Empty);

        private void InvokeMaterialUpdated() => MaterialUpdated?.Invoke(this, EventArgs.Empty);

        private void InvokeIsDisplacedChanged() => IsDisplacedChanged?.Invoke(this, EventArgs.Empty);
    }
}
