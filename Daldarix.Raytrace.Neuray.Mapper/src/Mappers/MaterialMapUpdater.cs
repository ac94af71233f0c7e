/*
 * Keeps one material's render-side representation in step with its data model and the part that
 * uses it. Initialize gets the material data from the context and creates one TextureLookupMapper
 * for each fixed channel whose map is set: diffuse, specular, metallic, roughness, transparency,
 * anisotropy and bump. It also creates one mapper per generic parameter texture in
 * TextureLookupMapperList, then declares the material for IStellarApi or IRprVizApi back ends.
 * StartMapping subscribes to the material, the part and the inventory part, so each property
 * change re-runs the matching update, mostly inside a pushed transaction; mappers call back
 * through RequiresMaterialUpdate. CeaseMapping removes these subscriptions, and Destroy tears down
 * every mapper and the material data. Outward changes are announced through the
 * RequiresModelUpdate, MaterialUpdated and IsDisplacedChanged events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Texture;
using Daldarix.Cloud.Common;
using Daldarix.Common.Image;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using IMaterialMapUpdater = Daldarix.Raytrace.Neuray.Mapper.Interfaces.IMaterialMapUpdater;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Links one material on one part instance to the renderer. The fixed-channel mapper properties
    /// and TextureLookupMapperList belong to this class. Every mapper it creates is hooked to
    /// TextureMapper_RequiresMaterialUpdate, and the Update methods, DoRebuildShader and Destroy
    /// unhook it before destroying it.
    /// </summary>
    public class MaterialMapUpdater : ANodeMapUpdater, IMaterialMapUpdater
    {
        #region Fields

        /// <summary>
        /// Passed to every TextureLookupMapper this class creates; it is not used in any other way
        /// here.
        /// </summary>
        private readonly IDocumentMapper documentMapper;
        /// <summary>
        /// Runs the deferred coordinate-mapping rebuild that is queued when the inventory part's
        /// MeshSettings change.
        /// </summary>
        private readonly IDelayedBatchOperator delayedBatchOperator;
        /// <summary>
        /// Source of the IMaterialMapData instance that Initialize stores in MaterialData.
        /// </summary>
        private readonly IContext context;
        /// <summary>
        /// Resolves the inventory part to its mesh asset in GetCurrentTextureCoordinateMapping.
        /// </summary>
        private readonly IAnimationAssetAccessor assetAccessor;
        /// <summary>
        /// Handed to each TextureLookupMapper on construction and not read here otherwise.
        /// </summary>
        private readonly IUserSettings userSettings;
        /// <summary>
        /// The inventory part whose PropertyChanged is currently subscribed. It is kept apart from
        /// PartDataModel.InventoryPart so the old object can still be unsubscribed after the part
        /// switches to a new one.
        /// </summary>
        private IInventoryPartDataModel hookedInventoryPart;
        /// <summary>
        /// Created in StartMapping when a part is present; its OpacityResolvedChanged event drives
        /// UpdateOpacity. CeaseMapping only unhooks it, and the next StartMapping replaces it with
        /// a new watcher.
        /// </summary>
        private PartVisibilityWatcher partVisibilityWatcher;

        /// <summary>
        /// Gets or sets the texture lookup mapper list.
        /// </summary>
        /// <value>
        /// The texture lookup mapper list.
        /// </value>
        public Dictionary<string, TextureLookupMapper> TextureLookupMapperList { get; private set; } =
            new Dictionary<string, TextureLookupMapper>();

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the collaborators only. MaterialData stays null and no mapper exists until
        /// Initialize runs, and no events are observed until StartMapping.
        /// </summary>
        public MaterialMapUpdater(ITransactor transactor, IUniqueNamer uniqueNamer,
            IDocumentMapper documentMapper, IContext context, IDelayedBatchOperator delayedBatchOperator, IAnimationAssetAccessor assetAccessor, IUserSettings userSettings)
            : base(transactor, uniqueNamer)
        {
            this.documentMapper = documentMapper;
            this.assetAccessor = assetAccessor;
            this.delayedBatchOperator = delayedBatchOperator;
            this.context = context;
            this.userSettings = userSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the material data model.
        /// </summary>
        /// <value>
        /// The material data model.
        /// </value>
        public IInventoryMaterialDataModel MaterialDataModel { get; private set; }

        /// <summary>
        /// Gets the part data model.
        /// </summary>
        /// <value>
        /// The part data model.
        /// </value>
        public IPartInstanceDataModel PartDataModel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [enable displacement].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable displacement]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableDisplacement { get; private set; }

        /// <summary>
        /// Gets the material data.
        /// </summary>
        /// <value>
        /// The material data.
        /// </value>
        public IMaterialMapData MaterialData { get; private set; }

        /// <summary>
        /// Gets the diffuse lookup mapper.
        /// </summary>
        /// <value>
        /// The diffuse lookup mapper.
        /// </value>
        public TextureLookupMapper DiffuseLookupMapper { get; private set; }

        /// <summary>
        /// Gets the specular lookup mapper.
        /// </summary>
        /// <value>
        /// The specular lookup mapper.
        /// </value>
        public TextureLookupMapper SpecularLookupMapper { get; private set; }

        /// <summary>
        /// Gets the metallic lookup mapper.
        /// </summary>
        /// <value>
        /// The metallic lookup mapper.
        /// </value>
        public TextureLookupMapper MetallicLookupMapper { get; private set; }

        /// <summary>
        /// Gets the roughness lookup mapper.
        /// </summary>
        /// <value>
        /// The roughness lookup mapper.
        /// </value>
        public TextureLookupMapper RoughnessLookupMapper { get; private set; }

        /// <summary>
        /// Gets the transparency lookup mapper.
        /// </summary>
        /// <value>
        /// The transparency lookup mapper.
        /// </value>
        public TextureLookupMapper TransparencyLookupMapper { get; private set; }

        /// <summary>
        /// Gets the aniso lookup mapper.
        /// </summary>
        /// <value>
        /// The aniso lookup mapper.
        /// </value>
        public TextureLookupMapper AnisoLookupMapper { get; private set; }

        /// <summary>
        /// Gets the bump lookup mapper.
        /// </summary>
        /// <value>
        /// The bump lookup mapper.
        /// </value>
        public TextureLookupMapper BumpLookupMapper { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is displaced.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is displaced; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisplaced => this.BumpLookupMapper != null && this.BumpLookupMapper.IsCurrentDisplacement;

        /// <summary>
        /// Gets the name of the material.
        /// </summary>
        /// <value>
        /// The name of the material.
        /// </value>
        public String MaterialName => this.MaterialData == null ? "invalidmaterial" : this.MaterialData.MaterialName;

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the specified material data model.
        /// </summary>
        /// <param name="materialDataModel">The material data model.</param>
        /// <param name="partDataModel">The part data model.</param>
        /// <param name="enableDisplacement">if set to <c>true</c> [enable displacement].</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="forIesThumb"/>
        /// <param name="forDistill"/>
        public void Initialize(IInventoryMaterialDataModel materialDataModel, IPartInstanceDataModel partDataModel, bool enableDisplacement, ITransactionApi transaction, bool forIesThumb, bool forDistill = false)
        {
            // The flags and models are stored first because the Update methods below read them
            // through the properties, not through the parameters.
            EnableDisplacement = enableDisplacement;
            this.MaterialDataModel = materialDataModel;
            this.PartDataModel = partDataModel;
            // MaterialData comes from the context, not from the arguments, and every later step in
            // this class writes through this instance.
            this.MaterialData = context.Get<IMaterialMapData>();
            if (materialDataModel?.Material is GenericMdlMaterial)
            {
                // A GenericMdlMaterial on an IRprVizApi back end is distilled synchronously before
                // its data is created. This is skipped when the call is itself part of a
                // distillation, or when DistillationManager is not initialized.
                if (this.Transactor?.Api is IRprVizApi && !forDistill && DistillationManager.Initialized)
                {
                    DistillationManager.DistillSync(materialDataModel);
                }
            }

            this.MaterialData.CreateData(materialDataModel, false, transaction, forIesThumb);
            // Corner rounding and opacity are applied only when a part exists and CreateData
            // produced a material model, since both values are read from the part.
            if (partDataModel != null && (this.MaterialData.MaterialDataModel != null))
            {
                this.MaterialData.UpdateCornerRounding(partDataModel.CornerRounding, transaction);
                // The opacity passed here is the product from CalculateCurrentOpacity, and the
                // render-transparency flag is fixed to true.
                this.MaterialData.UpdateOpacity(CalculateCurrentOpacity(), true, transaction);
            }
            if ((this.MaterialDataModel != null))
            {
                // Bump is mapped before the other channels because the check right after reads the
                // mapper it creates. The bump link is reset to the literal bump parameter with a
                // white scale only when that mapper is in displacement mode and
                // SetAllowDisplacement reports a change.
                this.UpdateBumpMap(transaction);
                if ((this.BumpLookupMapper != null) && (this.BumpLookupMapper.IsCurrentDisplacement && this.MaterialData.SetAllowDisplacement(true, transaction)))
                {
                    this.BumpLookupMapper.ResetLink(MaterialData.MaterialName, "bump", Color3F.White, transaction);
                }
                // Each channel update creates a mapper only when its map is set; diffuse and
                // specular can also use a distilled texture on RprViz transactions.
                this.UpdateDiffuseMap(transaction);
                this.UpdateSpecularMap(transaction);
                this.UpdateMetallicMap(transaction);
                this.UpdateRoughnessMap(transaction);
                this.UpdateTransparencyMap(transaction);
                this.UpdateAnisotropicMap(transaction);
                // A distillation pass skips the declaration; otherwise the material is declared
                // with create set to true, not modified.
                if (!forDistill)
                {
                    this.UpdateStellarMaterial(transaction, true);
                }

                // Generic per-parameter textures are mapped only when some exist and the
                // transaction does not resolve to RprVizTransactionApi; for that back end
                // TextureLookupMapperList is left as it is.
                if (this.MaterialDataModel.Textures.Count != 0 && !TransactionIsProRender(transaction))
                {
                    this.UpdateTextureMaps(transaction);
                }
            }

            // A GenericMdlMaterial with no distilled textures yet is queued under MaterialName for
            // later distillation. A repeated call overwrites the same key instead of adding a
            // second entry.
            if (materialDataModel?.Material is GenericMdlMaterial && !forDistill && materialDataModel != null && materialDataModel.DistTextures.Count == 0)
            {
                DistillationManager.MatsDistillQueue[MaterialName] = materialDataModel;
            }
        }

        /// <summary>
        /// Reports whether the transaction targets RprVizTransactionApi. A TransactionApiFacade is
        /// unwrapped one level through GetTransactionApi, and a null transaction yields false
        /// because neither type test matches.
        /// </summary>
        private bool TransactionIsProRender(ITransactionApi transaction)
        {
            ITransactionApi t = transaction;

            if (t is TransactionApiFacade)
            {
                return ((TransactionApiFacade)t).GetTransactionApi() is RprVizTransactionApi;
            }
            else
            {
                return t is RprVizTransactionApi;
            }
        }

        /// <summary>
        /// Handles the RequiresMaterialUpdate event of a texture lookup mapper.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void TextureMapper_RequiresMaterialUpdate(object sender, EventArgs e)
        {
            // Raised by any owned mapper. Re-runs every channel update inside one pushed
            // transaction. Each fixed-channel update keeps a mapper whose texture object is
            // unchanged, so only replaced maps are recreated there.
            if (this.MaterialData != null)
            {
                using (ITransactionApi t = PushTransaction())
                {
                    this.UpdateBumpMap(t);
                    this.UpdateDiffuseMap(t);
                    this.UpdateSpecularMap(t);
                    this.UpdateMetallicMap(t);
                    this.UpdateRoughnessMap(t);
                    this.UpdateTransparencyMap(t);
                    this.UpdateAnisotropicMap(t);

                    if (this.MaterialDataModel.Textures.Count != 0 && !TransactionIsProRender(t))
                    {
                        this.UpdateTextureMaps(t);
                    }

                    // The displacement allowance follows the bump mapper's current mode. With no
                    // bump mapper it is left untouched here, whereas the BumpMap property branch
                    // forces it off.
                    bool displacementChanged = false;
                    if (BumpLookupMapper != null)
                    {
                        displacementChanged = this.MaterialData.SetAllowDisplacement(this.BumpLookupMapper.IsCurrentDisplacement, t);
                    }

                    // RebuildShader reports whether the model itself must be rebuilt; that result,
                    // or a changed displacement allowance, raises RequiresModelUpdate. A
                    // GenericMdlMaterial is re-queued for distillation on every pass through here.
                    var needFullModelUpdate = this.MaterialData.RebuildShader(t);
                    if (MaterialDataModel?.Material is GenericMdlMaterial)
                    {
                        DistillationManager.MatsDistillQueue[MaterialName] = MaterialDataModel;
                    }
                    
                    if (needFullModelUpdate || displacementChanged)
                    {
                        this.InvokeRequiresModelUpdate();
                    }

                    // The declaration is modified, not declared again, and only after any
                    // RequiresModelUpdate listeners have run.
                    this.UpdateStellarMaterial(t, false);
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the material control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void material_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged may arrive on any thread. The handler re-enters itself through the
            // Dispatcher, so every branch below runs on the Dispatcher's thread, and the original
            // call then returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new EventHandler<PropertyChangedEventArgs>(material_PropertyChanged), sender,
                    e);
                return;
            }
            // A Material change rebuilds the shader and relinks every mapper. DoRebuildShader
            // already declares the material, so this branch returns before the shared modify step
            // at the end.
            if ((e.PropertyName == "Material"))
            {
                this.DoRebuildShader();
                return;
            }
            else if ((e.PropertyName == "DiffuseMap"))
            {
                using (ITransactionApi t = PushTransaction())
                {
                    // Each single-map branch updates only its own channel and raises
                    // MaterialUpdated while its transaction is still open.
                    this.UpdateDiffuseMap(t);
                    this.InvokeMaterialUpdated();
                }
            }
            else if (e.PropertyName == "Textures" && Transactor.Api is IIrayApi)
            {
                // Generic textures are remapped here only for an IIrayApi back end. For any other
                // back end, the name falls through the remaining tests to the final else, and
                // nothing happens.
                using (ITransactionApi t = PushTransaction())
                {
                    this.UpdateTextureMaps(t);
                    this.InvokeMaterialUpdated();
                }
            }
            else if (e.PropertyName == "SpecularMap")
            {
                using (ITransactionApi t = PushTransaction())
                {
                    this.UpdateSpecularMap(t);
                    this.InvokeMaterialUpdated();
                }
            }
            else if (e.PropertyName == "MetallicMap")
            {
                using (ITransactionApi t = PushTransaction())
                {
                    this.UpdateMetallicMap(t);
                    this.InvokeMaterialUpdated();
                }
            }
            else if (e.PropertyName == "RoughnessMap")
            {
                using (ITransactionApi t = PushTransaction())
                {
                    this.UpdateRoughnessMap(t);
                    this.InvokeMaterialUpdated();
                }
            }
            else if (e.PropertyName == "TransparencyMap")
            {
                using (ITransactionApi t = PushTransaction())
                {
                    this.UpdateTransparencyMap(t);
                    this.InvokeMaterialUpdated();
                }
            }
            else if (e.PropertyName == "BumpMap")
            {
                using (ITransactionApi t = PushTransaction())
                {
                    // The displacement allowance is recomputed from the new bump mapper, or forced
                    // off when none was created. RequiresModelUpdate is raised only when
                    // SetAllowDisplacement reports a change, while MaterialUpdated and
                    // IsDisplacedChanged are always raised.
                    this.UpdateBumpMap(t);
                    if (this.BumpLookupMapper != null)
                    {
                        if (this.MaterialData.SetAllowDisplacement(this.BumpLookupMapper.IsCurrentDisplacement, t))
                        {
                            this.InvokeRequiresModelUpdate();
                        }
                    }
                    else
                    {
                        if (this.MaterialData.SetAllowDisplacement(false, t))
                        {
                            this.InvokeRequiresModelUpdate();
                        }
                    }
                    this.InvokeMaterialUpdated();
                    this.InvokeIsDisplacedChanged();
                }
            }
            else if (e.PropertyName == "AnisotropicMap")
            {
                using (ITransactionApi t = PushTransaction())
                {
                    // Only the anisotropy mapper is updated. This branch raises no
                    // MaterialUpdated, so the modify step at the end is its only follow-up.
                    this.UpdateAnisotropicMap(t);
                }
            }
            else if (e.PropertyName == "TextureOperationsList" && Transactor.Api is IIrayApi)
            {
                // A TextureOperationsList entry with no mapper under its parameter name is skipped.
                if (TextureLookupMapperList != null && MaterialDataModel.TextureOperationsList != null)
                {
                    // This runs only for an IIrayApi back end and only updates mappers that
                    // already exist; no mapper is created or removed here.
                    foreach (var material in MaterialDataModel.TextureOperationsList)
                    {
                        if (TextureLookupMapperList.TryGetValue(material.ParameterName, out var operationsMapper))
                        {
                            operationsMapper?.UpdateMaterialTextureOperations(material);
                        }
                    }
                }
            }
            else if (e.PropertyName == "DiffuseTextureOperations")
            {
                // The per-channel operation branches forward the new operations to an existing
                // mapper without a transaction. With no mapper, the change is ignored until the
                // map itself is set.
                if (this.DiffuseLookupMapper != null)
                {
                    this.DiffuseLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.DiffuseTextureOperations);
                }
            }
            else if (e.PropertyName == "SpecularTextureOperations")
            {
                if (this.SpecularLookupMapper != null)
                {
                    this.SpecularLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.SpecularTextureOperations);
                }
            }
            else if (e.PropertyName == "MetallicTextureOperations")
            {
                if (this.MetallicLookupMapper != null)
                {
                    this.MetallicLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.MetallicTextureOperations);
                }
            }
            else if (e.PropertyName == "RoughnessTextureOperations")
            {
                if (this.RoughnessLookupMapper != null)
                {
                    this.RoughnessLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.RoughnessTextureOperations);
                }
            }
            else if (e.PropertyName == "TransparencyTextureOperations")
            {
                if (this.TransparencyLookupMapper != null)
                {
                    this.TransparencyLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.TransparencyTextureOperations);
                }
            }
            else if (e.PropertyName == "AnisotropicTextureOperations")
            {
                if (this.AnisoLookupMapper != null)
                {
                    this.AnisoLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.AnisotropicTextureOperations);
                }
            }
            else if (e.PropertyName == "BumpTextureOperations")
            {
                if (this.BumpLookupMapper != null)
                {
                    this.BumpLookupMapper.UpdateMaterialTextureOperations(this.MaterialDataModel.BumpTextureOperations);
                    // IsDisplacedChanged is raised as well, because IsDisplaced reads the bump
                    // mapper's IsCurrentDisplacement.
                    InvokeIsDisplacedChanged();
                }
            }
            else if (e.PropertyName == "BumpAsDisplacement")
            {
                if (this.BumpLookupMapper != null)
                {                    
                    // Displacement is allowed only when both the model flag and EnableDisplacement
                    // are true; for example, BumpAsDisplacement true with EnableDisplacement false
                    // gives false. The new mode then drives SetAllowDisplacement, a shader rebuild
                    // and both events, and here RequiresModelUpdate is raised without condition.
                    this.BumpLookupMapper.UpdateAllowDisplacement(MaterialDataModel.BumpAsDisplacement && EnableDisplacement);
                    using (ITransactionApi t = PushTransaction())
                    {
                        this.MaterialData.SetAllowDisplacement(BumpLookupMapper.IsCurrentDisplacement, t);
                        DoRebuildShader();
                        InvokeIsDisplacedChanged();
                        InvokeRequiresModelUpdate();
                        
                    }
                }
            }
            else if (e.PropertyName == "DistTextures" && this.Transactor.Api is IRprVizApi)
            {
                // When distilled textures change on an IRprVizApi back end, every fixed channel is
                // evaluated again so the diffuse, specular and bump distilled fallbacks are picked
                // up; then the shader is rebuilt and MaterialUpdated is raised.
                using (var t = this.PushTransaction())
                {
                    UpdateBumpMap(t);
                    UpdateDiffuseMap(t);
                    UpdateSpecularMap(t);
                    UpdateMetallicMap(t);
                    UpdateRoughnessMap(t);
                    UpdateTransparencyMap(t);
                    UpdateAnisotropicMap(t);
                    DoRebuildShader();
                    InvokeMaterialUpdated();
                }
            }
            else
            {
                // Unlisted property names, and listed ones whose back-end test failed, end here
                // without touching the declaration.
                return;
            }
            // Every handled branch except Material ends by modifying the declaration; the null
            // transaction makes UpdateStellarMaterial push its own.
            UpdateStellarMaterial(null, false);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the part control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void part_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "CornerRounding"))
            {
                // Corner rounding is forwarded in its own transaction, and that transaction is
                // pushed even when MaterialData is null.
                using (ITransactionApi t = PushTransaction())
                {
                    if (this.MaterialData != null)
                    {
                        this.MaterialData.UpdateCornerRounding(this.PartDataModel.CornerRounding, t);
                    }
                }
            }
            else if ((((e.PropertyName == "InventoryPart")
                        && (this.IsMapping == true))))
            {
                // Switching inventory parts moves the subscription: the old part is unhooked
                // before the new one is hooked, so at most one inventory part is observed. This is
                // skipped while not mapping, because StartMapping reads the current inventory part
                // itself.
                if ((this.hookedInventoryPart != null))
                {
                    this.hookedInventoryPart.PropertyChanged -=
                         new PropertyChangedEventHandler(this.inventoryPart_PropertyChanged);
                }
                this.hookedInventoryPart = this.PartDataModel.InventoryPart;
                if ((this.hookedInventoryPart != null))
                {
                    this.hookedInventoryPart.PropertyChanged +=
                         new PropertyChangedEventHandler(this.inventoryPart_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the inventoryPart control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void inventoryPart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "MeshSettings"))
            {
                // A MeshSettings change triggers only the coordinate-mapping rebuild. It is
                // deferred through the batch operator under a key made from
                // MaterialData.MaterialName plus a fixed suffix.
                this.delayedBatchOperator.Invoke(this.MaterialData.MaterialName + "_rebuildcoordinatemapping", this.DoRebuildCoordinateMapping);
            }
        }

        /// <summary>
        /// Handles the OpacityResolvedChanged event of the part visibility watcher.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="eventArgs">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void PartVisibilityWatcherOnOpacityResolvedChanged(object sender, EventArgs eventArgs)
        {
            // Recomputes and pushes the opacity each time the watcher reports a change.
            UpdateOpacity();
        }

        /// <summary>
        /// Pushes the current opacity in its own transaction and does nothing but that push when
        /// MaterialData is null. With a transparency mapper, the render-transparency flag is true
        /// only when Transactor.Api is an RprVizApi; without one, the flag is always true.
        /// </summary>
        private void UpdateOpacity()
        {
            using (ITransactionApi t = PushTransaction())
            {
                if (this.MaterialData != null)
                {
                    if (TransparencyLookupMapper != null)
                    {
                        var renderTransparency = ((Transactor.Api as RprVizApi) != null);

                        MaterialData.UpdateOpacity(CalculateCurrentOpacity(), renderTransparency, t);

                        // Resetting after UpdateOpacity attaches the texture again, using the
                        // color the shader graph now holds for the transparency parameter as its
                        // scale.
                        TransparencyLookupMapper.ResetLink(MaterialData.MaterialName, MaterialData.CurrentMaterialImpl.transparencyTextureParameter,
                            MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(MaterialData.CurrentMaterialImpl.transparencyTextureParameter), t);
                    }
                    else
                    {
                        MaterialData.UpdateOpacity(CalculateCurrentOpacity(), true, t);
                    }
                }
            }
        }

        /// <summary>
        /// Does the rebuild coordinate mapping.
        /// </summary>
        private void DoRebuildCoordinateMapping()
        {
            // The mapping is fetched once and handed to every mapper, generic and fixed alike. It
            // is null when the part has no inventory part or no mesh asset, and null is passed on
            // as it is.
            TextureCoordinateMapping mapping = this.GetCurrentTextureCoordinateMapping();

            if (TextureLookupMapperList.Count > 0)
            {
                foreach (KeyValuePair<string, TextureLookupMapper> kvp in TextureLookupMapperList)
                {
                    kvp.Value.UpdateTextureCoordinateMapping(mapping);
                }
            }

            if (this.DiffuseLookupMapper != null)
            {
                this.DiffuseLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
            if (this.SpecularLookupMapper != null)
            {
                this.SpecularLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
            if (this.BumpLookupMapper != null)
            {
                this.BumpLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
            if (this.TransparencyLookupMapper != null)
            {
                this.TransparencyLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
            if (this.AnisoLookupMapper != null)
            {
                this.AnisoLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
            if (this.MetallicLookupMapper != null)
            {
                this.MetallicLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
            if (this.RoughnessLookupMapper != null)
            {
                this.RoughnessLookupMapper.UpdateTextureCoordinateMapping(mapping);
            }
        }

        /// <summary>
        /// Does the rebuild shader.
        /// </summary>
        private void DoRebuildShader()
        {
            // Rebuilds the shader in its own transaction and relinks each mapper. Parameter names
            // and base colors are read again from CurrentMaterialImpl and its shader graph after
            // the rebuild.
            if ((this.MaterialData == null))
            {
                return;
            }
            using (ITransactionApi t = this.PushTransaction())
            {
                bool changed = this.MaterialData.RebuildShader(t);
                // With no CurrentMaterialImpl, no channel or generic mapper is relinked, but the
                // bump handling, opacity and declaration below still run.
                if (this.MaterialData.CurrentMaterialImpl != null)
                {
                    if ((this.DiffuseLookupMapper != null))
                    {
                        this.DiffuseLookupMapper.ResetLink(MaterialData.MaterialName, this.MaterialData.CurrentMaterialImpl.diffuseTextureParameter,
                            this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.diffuseTextureParameter), t);
                    }
                    if ((this.SpecularLookupMapper != null))
                    {
                        this.SpecularLookupMapper.ResetLink(MaterialData.MaterialName, this.MaterialData.CurrentMaterialImpl.specularTextureParameter,
                            this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.specularTextureParameter), t);
                    }

                    if ((this.MetallicLookupMapper != null))
                    {
                        this.MetallicLookupMapper.ResetLink(MaterialData.MaterialName, this.MaterialData.CurrentMaterialImpl.metallicTextureParameter,
                            this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.metallicTextureParameter), t);
                    }

                    if ((this.RoughnessLookupMapper != null))
                    {
                        this.RoughnessLookupMapper.ResetLink(MaterialData.MaterialName, this.MaterialData.CurrentMaterialImpl.roughnessTextureParameter,
                            this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.roughnessTextureParameter), t);
                    }
                    if ((this.TransparencyLookupMapper != null))
                    {
                        this.TransparencyLookupMapper.ResetLink(MaterialData.MaterialName, this.MaterialData.CurrentMaterialImpl.transparencyTextureParameter,
                            this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.transparencyTextureParameter), t);
                    }
                    if ((this.AnisoLookupMapper != null))
                    {
                        this.AnisoLookupMapper.ResetLink(MaterialData.MaterialName, this.MaterialData.CurrentMaterialImpl.anisoTextureParameter,
                            this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.anisoTextureParameter), t);
                    }

                    // Generic mappers are relinked only for a GenericMdlMaterial. The scale comes
                    // from the first parameter whose name equals the mapper's operations
                    // ParameterName: a Color3F is used as it is, other values go through
                    // GetColorScaleFromParameter, and a missing parameter leaves white. For
                    // example, a float value of 0.3 gives Color3F(0.3).
                    foreach (var kvp in TextureLookupMapperList)
                    {
                        if (MaterialDataModel.Material is GenericMdlMaterial material)
                        {
                            string matParam = kvp.Value.MaterialOperations.ParameterName;
                            MaterialParameterItem matParamItem = null;
                            foreach (var param in material.MaterialParameterItemList)
                            {
                                if (param.ParameterName.Equals(matParam))
                                {
                                    matParamItem = param;
                                    break;
                                }
                            }

                            Color3F colorScale = Color3F.White;
                            if (matParamItem != null)
                            {
                                if (matParamItem.ParameterValue is Color3F col3F)
                                {
                                    colorScale = col3F;
                                }
                                else
                                {
                                    colorScale = GetColorScaleFromParameter(matParamItem.ParameterValue);
                                }
                            }
                            kvp.Value.ResetLink(MaterialData.MaterialName, matParam, colorScale, t);
                        }
                    }
                }

                // Bump is kept only when the material exists and its CanUseBumpMap returns true: a
                // missing mapper is created, and an existing one is relinked to the literal bump
                // parameter. Otherwise the mapper is unhooked, unlinked, destroyed and cleared, so
                // IsDisplaced turns false.
                if ((this.MaterialData.MaterialDataModel.Material != null) && (this.MaterialData.MaterialDataModel.Material.CanUseBumpMap()))
                {
                    if (this.BumpLookupMapper == null)
                    {
                        this.UpdateBumpMap(t);
                    }
                    else
                    {
                        this.BumpLookupMapper.ResetLink(MaterialData.MaterialName, "bump", Color3F.White, t);
                    }

                    // In displacement mode, the mapper's allowance is refreshed from
                    // BumpAsDisplacement and EnableDisplacement before IsDisplacedChanged is
                    // raised.
                    if ((this.BumpLookupMapper != null) && (this.BumpLookupMapper.IsCurrentDisplacement))
                    {
                        this.BumpLookupMapper.UpdateAllowDisplacement(MaterialDataModel.BumpAsDisplacement && EnableDisplacement);
                        this.InvokeIsDisplacedChanged();
                    }
                }
                else
                {
                    if (this.BumpLookupMapper != null)
                    {
                        this.BumpLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                        this.BumpLookupMapper.Unlink(t);
                        this.BumpLookupMapper.Destroy(t);
                    }

                    this.BumpLookupMapper = null;
                }

                // UpdateOpacity pushes a transaction of its own while t is still open.
                this.UpdateOpacity();

                // The material is declared with create set to true. RequiresModelUpdate follows
                // only if RebuildShader reported a change, and MaterialUpdated only for an
                // IRprVizApi back end.
                this.UpdateStellarMaterial(t, true);
                if (changed)
                {
                    this.InvokeRequiresModelUpdate();
                }
                if (Transactor.Api is IRprVizApi)
                    this.InvokeMaterialUpdated();
            }

            // The GenericMdlMaterial is re-queued for distillation after the transaction has been
            // disposed.
            if (MaterialDataModel?.Material is GenericMdlMaterial)
            {
                DistillationManager.MatsDistillQueue[MaterialName] = MaterialDataModel;
            }
        }
        /// <summary>
        /// Turns a scalar parameter into a uniform color scale. Float and int are used as they are,
        /// double is narrowed to float, and bool becomes 1 or 0. Anything else, null included,
        /// gives white. For example, 2.5 as a double gives Color3F(2.5f).
        /// </summary>
        private Color3F GetColorScaleFromParameter(object parameterValue)
        {
            switch (parameterValue)
            {
                case float paramVal:
                    return new Color3F(paramVal);
                case int paramVal:
                    return new Color3F(paramVal);
                case double paramVal:
                    return new Color3F(Convert.ToSingle(paramVal));
                case bool paramVal:
                    return new Color3F(paramVal ? (byte)1 : (byte)0);
                default:
                    return Color3F.White;
            }
        }

        /// <summary>
        /// Starts the mapping.
        /// </summary>
        public override void StartMapping()
        {
            // A second call while mapping does nothing, so handlers are never subscribed twice
            // through this method.
            if (this.IsMapping)
            {
                return;
            }

            this.IsMapping = true;

            if ((this.MaterialDataModel != null))
            {
                this.MaterialDataModel.PropertyChanged +=
                     new PropertyChangedEventHandler(this.material_PropertyChanged);
            }
            if ((this.PartDataModel != null))
            {
                this.PartDataModel.PropertyChanged +=
                     new PropertyChangedEventHandler(this.part_PropertyChanged);

                // A new watcher is created on every start with a part. The one from an earlier
                // start was unhooked in CeaseMapping and is simply replaced.
                partVisibilityWatcher = new PartVisibilityWatcher(PartDataModel);
                partVisibilityWatcher.OpacityResolvedChanged += PartVisibilityWatcherOnOpacityResolvedChanged;

                // The inventory part is captured now so the same object can be unsubscribed later,
                // even after the part switches. Without a part, hookedInventoryPart is still null
                // from construction or CeaseMapping, so nothing is hooked.
                this.hookedInventoryPart = this.PartDataModel.InventoryPart;
            }
            if ((this.hookedInventoryPart != null))
            {
                this.hookedInventoryPart.PropertyChanged +=
                    new PropertyChangedEventHandler(this.inventoryPart_PropertyChanged);
            }
        }
        /// <summary>
        /// Ceases the mapping.
        /// </summary>
        public override void CeaseMapping()
        {
            // Mirrors StartMapping: it returns when not mapping; otherwise it removes each
            // subscription StartMapping added and forgets the hooked inventory part. Mappers and
            // MaterialData stay alive, so mapping can be started again.
            if ((this.IsMapping != true))
            {
                return;
            }

            this.IsMapping = false;

            if ((this.MaterialDataModel != null))
            {
                this.MaterialDataModel.PropertyChanged -=
                     new PropertyChangedEventHandler(this.material_PropertyChanged);
            }
            if ((this.PartDataModel != null))
            {
                this.PartDataModel.PropertyChanged -= new PropertyChangedEventHandler(this.part_PropertyChanged);
            }
            if (partVisibilityWatcher != null)
            {
                partVisibilityWatcher.OpacityResolvedChanged -= PartVisibilityWatcherOnOpacityResolvedChanged;
            }

            if (this.hookedInventoryPart != null)
            {
                this.hookedInventoryPart.PropertyChanged -= this.inventoryPart_PropertyChanged;
            }

            this.hookedInventoryPart = null;
        }

        /// <summary>
        /// Destroys the specified trans.
        /// </summary>
        /// <param name="trans">The trans.</param>
        public override void Destroy(ITransactionApi trans)
        {
            // Event handling stops first, so no property handler recreates mappers while they are
            // being destroyed. Each mapper is unhooked before its Destroy, so events it raises
            // during teardown no longer reach this class.
            this.CeaseMapping();
            if ((this.DiffuseLookupMapper != null))
            {
                this.DiffuseLookupMapper.RequiresMaterialUpdate -=
                     this.TextureMapper_RequiresMaterialUpdate;
                this.DiffuseLookupMapper.Destroy(trans);
            }
            if ((TextureLookupMapperList.Count > 0))
            {
                foreach (var kvp in TextureLookupMapperList)
                {
                    kvp.Value.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                    kvp.Value.Destroy(trans);
                }
            }
            if ((this.SpecularLookupMapper != null))
            {
                this.SpecularLookupMapper.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                this.SpecularLookupMapper.Destroy(trans);
            }
            if ((this.MetallicLookupMapper != null))
            {
                this.MetallicLookupMapper.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                this.MetallicLookupMapper.Destroy(trans);
            }

            if ((this.RoughnessLookupMapper != null))
            {
                this.RoughnessLookupMapper.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                this.RoughnessLookupMapper.Destroy(trans);
            }
            if ((this.TransparencyLookupMapper != null))
            {
                this.TransparencyLookupMapper.RequiresMaterialUpdate -=
                     this.TextureMapper_RequiresMaterialUpdate;
                this.TransparencyLookupMapper.Destroy(trans);
            }
            if ((this.AnisoLookupMapper != null))
            {
                this.AnisoLookupMapper.RequiresMaterialUpdate -=
                     this.TextureMapper_RequiresMaterialUpdate;
                this.AnisoLookupMapper.Destroy(trans);
            }
            if ((this.BumpLookupMapper != null))
            {
                this.BumpLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                this.BumpLookupMapper.Destroy(trans);
            }

            // MaterialData is destroyed after every mapper. MaterialName still resolves from it
            // for the queue removal below, because MaterialData is cleared last.
            this.MaterialData?.Destroy(trans);

            if (MaterialDataModel?.Material is GenericMdlMaterial)
            {
                DistillationManager.MatsDistillQueue.TryRemove(MaterialName, out _);
            }

            // Once these references are cleared, every Update method returns early on the null
            // MaterialData, and MaterialName yields invalidmaterial.
            this.TextureLookupMapperList.Clear();

            this.DiffuseLookupMapper = null;
            this.SpecularLookupMapper = null;
            this.MetallicLookupMapper = null;
            this.RoughnessLookupMapper = null;
            this.TransparencyLookupMapper = null;
            this.AnisoLookupMapper = null;
            this.BumpLookupMapper = null;

            this.MaterialData = null;
        }

        /// <summary>
        /// Updates the diffuse map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateDiffuseMap(ITransactionApi transaction)
        {
            // Needs a model, material data and a CurrentMaterialImpl, because the parameter name
            // and base color come from that implementation and its shader graph.
            if ((this.MaterialDataModel == null) || (this.MaterialData == null || this.MaterialData.CurrentMaterialImpl == null))
            {
                return;
            }
            // An existing mapper is kept only if it holds the very same texture object (reference
            // equality, not equal content). Any other mapper is unhooked, destroyed and cleared
            // before a replacement is considered.
            if ((this.DiffuseLookupMapper != null))
            {
                if ((ReferenceEquals(DiffuseLookupMapper.TextureDataModel, MaterialDataModel.DiffuseMap)))
                {
                    return;
                }

                this.DiffuseLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                DiffuseLookupMapper.Destroy(transaction);
                DiffuseLookupMapper = null;
            }

            InventoryTextureDataModel texture;
            // With no diffuse map, an RprVizApi back end and an RprViz transaction, a distilled
            // Diffuse texture, if present, is wrapped in a new active InventoryTextureDataModel.
            // Its name is the material name plus a suffix, made unique by UniqueNamer; the ASCII
            // round trip turns each non-ASCII character into a question mark.
            if (MaterialDataModel.DiffuseMap == null && this.Transactor.Api is RprVizApi && TransactionIsProRender(transaction))
            {
                if (MaterialDataModel.DistTextures.ContainsKey(TextureLookupType.Diffuse))
                {
                    ITextureWrapper textureWrapper = MaterialDataModel.DistTextures[TextureLookupType.Diffuse];
                    var name = this.UniqueNamer.MakeUnique(System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(MaterialDataModel.Name + "_texDiffuse")));
                    texture = new InventoryTextureDataModel()
                    {
                        Active = true,
                        Name = name,
                        Guid = textureWrapper.Guid,
                        ProxyImage = textureWrapper.AssetImage,
                    };
                }
                else
                {
                    return;
                }
            }
            else if (MaterialDataModel.DiffuseMap != null)
            {
                // A map whose type is not InventoryTextureDataModel casts to null, and then no
                // mapper is created.
                texture = MaterialDataModel.DiffuseMap as InventoryTextureDataModel;
            }
            else
            {
                return;
            }
            if ((texture != null))
            {

                // The new mapper is hooked before mapping so its later change requests reach
                // TextureMapper_RequiresMaterialUpdate. The last flag allows displacement only
                // when BumpAsDisplacement and EnableDisplacement are both true.
                this.DiffuseLookupMapper = new TextureLookupMapper(Transactor, this.UniqueNamer, this.documentMapper, this.userSettings);
                this.DiffuseLookupMapper.RequiresMaterialUpdate += this.TextureMapper_RequiresMaterialUpdate;
                this.DiffuseLookupMapper.MapTextureAssignment(texture, this.GetCurrentTextureCoordinateMapping(),
                    this.MaterialDataModel.DiffuseTextureOperations, TextureLookupType.Diffuse, this.MaterialName, this.MaterialData.CurrentMaterialImpl.diffuseTextureParameter,
                    this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.diffuseTextureParameter), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                this.DiffuseLookupMapper.StartMapping();
            }
        }

        /// <summary>
        /// Updates the texture maps.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateTextureMaps(ITransactionApi transaction)
        {          
            // Applies only to a GenericMdlMaterial with a current implementation. The first pass
            // drops mappers whose texture no longer appears in Textures as an
            // InventoryTextureDataModel with the same Guid; the second builds a mapper for each
            // texture a parameter references.
            if (!(MaterialDataModel.Material is GenericMdlMaterial material) || 
                this.MaterialData?.CurrentMaterialImpl == null)
            {
                return;
            }

            // The dictionary is listed again on every pass, and i is stepped back after a removal,
            // so the entry now at index i is not skipped. For example, with A, B and C where B is
            // stale and the new listing is A, C: at i=1 B is removed, i drops to 0, the loop
            // raises it to 1, and C is checked there.
            for (var i = 0; i < TextureLookupMapperList.Count; i++)
            {
                var lookupMapper = TextureLookupMapperList.ToList()[i];

                var isStillUpToDate = MaterialDataModel.Textures.FirstOrDefault(x => x.Guid.Equals(lookupMapper.Value.TextureDataModel.Guid)) is InventoryTextureDataModel;
                if (!isStillUpToDate)
                {
                    lookupMapper.Value.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                    lookupMapper.Value.Destroy(transaction);
                    TextureLookupMapperList.Remove(lookupMapper.Key);
                    i--;
                }
            }
            // Each texture gets a fresh mapper, stored under the name of the parameter it
            // modulates. If that name already has an entry, that entry is unhooked and destroyed
            // first. A texture that no parameter references gets no mapper.
            foreach (var textureDataModel in MaterialDataModel.Textures)
            {
                // A parameter is matched first by TextureReferenceGuid, then by a
                // SimpleTextureInfo value whose RefInventoryTextureGuid equals the texture's Guid.
                // In both searches the first match wins.
                var modulatedParameterItem =
                    material.MaterialParameterItemList.FirstOrDefault(item =>
                        item.TextureReferenceGuid.Equals(textureDataModel.Guid));

                if (modulatedParameterItem == null)
                {
                    foreach (var parameterItem in material.MaterialParameterItemList)
                    {
                        if (parameterItem.ParameterValue is SimpleTextureInfo simpleTextureInfo)
                        {
                            var guid = simpleTextureInfo.RefInventoryTextureGuid;
                            if (guid.Equals(textureDataModel.Guid))
                            {
                                modulatedParameterItem = parameterItem;
                                break;
                            }
                        }
                    }
                }

                if (modulatedParameterItem == null)
                {
                    continue;
                }

                if (TextureLookupMapperList.TryGetValue(modulatedParameterItem.ParameterName, out var oldTextureLookupMapper) && oldTextureLookupMapper != null)
                {
                    oldTextureLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                    oldTextureLookupMapper.Destroy(transaction);
                }

                var newTextureLookupMapper = new TextureLookupMapper(Transactor, UniqueNamer, documentMapper, userSettings);
                newTextureLookupMapper.RequiresMaterialUpdate += TextureMapper_RequiresMaterialUpdate;

                // Operations come from TextureOperationsList by parameter name and fall back to
                // the diffuse channel's operations.
                var textureOperations =
                    MaterialDataModel.TextureOperationsList.FirstOrDefault(x => x.ParameterName == modulatedParameterItem.ParameterName) ??
                    MaterialDataModel.DiffuseTextureOperations;

                // The value type picks the lookup type and scale. SimpleTextureInfo maps as
                // diffuse with white and also passes the shader graph. Float and int map as
                // opacity scaled by the value; for example, 0.4 gives Color3F(0.4). Float3 and
                // SimpleFunction map as diffuse with white, and Color3F maps as diffuse scaled by
                // that color. For any other type no assignment is mapped, yet the mapper is still
                // started and stored.
                switch (modulatedParameterItem?.ParameterValue)
                {
                    case SimpleTextureInfo _:
                        newTextureLookupMapper.MapTextureAssignment(textureDataModel, GetCurrentTextureCoordinateMapping(),
                            textureOperations, TextureLookupType.Diffuse, MaterialName, modulatedParameterItem.ParameterName,
                            Color3F.White, MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction, MaterialData.CurrentMaterialImpl.shaderGraph);

                        break;
                    case float _:
                        newTextureLookupMapper.MapTextureAssignment(textureDataModel, GetCurrentTextureCoordinateMapping(),
                            textureOperations, TextureLookupType.Opacity, MaterialName, modulatedParameterItem.ParameterName,
                            new Color3F((float)modulatedParameterItem.ParameterValue), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                        break;
                    case int _:
                        newTextureLookupMapper.MapTextureAssignment(textureDataModel, GetCurrentTextureCoordinateMapping(),
                            textureOperations, TextureLookupType.Opacity, MaterialName, modulatedParameterItem.ParameterName,
                            new Color3F(Convert.ToSingle(modulatedParameterItem.ParameterValue)), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                        break;
                    case Float3 _:
                        newTextureLookupMapper.MapTextureAssignment(textureDataModel, GetCurrentTextureCoordinateMapping(),
                            textureOperations, TextureLookupType.Diffuse, MaterialName, modulatedParameterItem.ParameterName,
                            Color3F.White, MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                        break;
                    case SimpleFunction _:
                        newTextureLookupMapper.MapTextureAssignment(textureDataModel, GetCurrentTextureCoordinateMapping(),
                            textureOperations, TextureLookupType.Diffuse, MaterialName, modulatedParameterItem.ParameterName,
                            Color3F.White, MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                        break;
                    case Color3F colorScale:
                        newTextureLookupMapper.MapTextureAssignment(textureDataModel, GetCurrentTextureCoordinateMapping(),
                            textureOperations, TextureLookupType.Diffuse, MaterialName, modulatedParameterItem.ParameterName,
                            colorScale, MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                        break;
                }

                newTextureLookupMapper.StartMapping();

                // Storing under the parameter name replaces the entry whose old mapper was
                // destroyed above. When two textures reference one parameter, only the later
                // texture's mapper remains.
                TextureLookupMapperList[modulatedParameterItem.ParameterName] = newTextureLookupMapper;
            }

        }

        /// <summary>
        /// Updates the specular map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateSpecularMap(ITransactionApi transaction)
        {
            // Same flow as UpdateDiffuseMap for the specular channel, including the
            // reference-equality check and the distilled fallback on RprViz transactions.
            if ((this.MaterialDataModel == null) || (this.MaterialData == null || this.MaterialData.CurrentMaterialImpl == null))
            {
                return;
            }
            if ((this.SpecularLookupMapper != null))
            {
                if ((ReferenceEquals(this.SpecularLookupMapper.TextureDataModel, this.MaterialDataModel.SpecularMap)))
                {
                    return;
                }

                this.SpecularLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                this.SpecularLookupMapper.Destroy(transaction);
                this.SpecularLookupMapper = null;
            }

            InventoryTextureDataModel texture;
            if (MaterialDataModel.SpecularMap == null && this.Transactor.Api is RprVizApi && TransactionIsProRender(transaction))
            {
                if (MaterialDataModel.DistTextures.ContainsKey(TextureLookupType.Specular))
                {
                    ITextureWrapper textureWrapper = MaterialDataModel.DistTextures[TextureLookupType.Specular];
                    var name = this.UniqueNamer.MakeUnique(System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(MaterialDataModel.Name + "_texSpec")));
                    texture = new InventoryTextureDataModel()
                    {
                        Active = true,
                        Name = name,
                        Guid = textureWrapper.Guid,
                        ProxyImage = textureWrapper.AssetImage,
                    };
                }
                else
                {
                    return;
                }
            }
            else if (MaterialDataModel.SpecularMap != null)
            {
                // A specular map whose type is not InventoryTextureDataModel yields null, so no
                // mapper is built.
                texture = MaterialDataModel.SpecularMap as InventoryTextureDataModel;
            }
            else
            {
                return;
            }
            if ((texture != null))
            {

                this.SpecularLookupMapper = new TextureLookupMapper(this.Transactor, this.UniqueNamer, this.documentMapper, this.userSettings);
                this.SpecularLookupMapper.RequiresMaterialUpdate += this.TextureMapper_RequiresMaterialUpdate;
                this.SpecularLookupMapper.MapTextureAssignment(texture, this.GetCurrentTextureCoordinateMapping(),
                    this.MaterialDataModel.SpecularTextureOperations, TextureLookupType.Specular, this.MaterialName, this.MaterialData.CurrentMaterialImpl.specularTextureParameter,
                    this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.specularTextureParameter), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                this.SpecularLookupMapper.StartMapping();
            }
        }

        /// <summary>
        /// Updates the metallic map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateMetallicMap(ITransactionApi transaction)
        {

            // Like the other channel updates, but with no distilled fallback. The map is passed to
            // the mapper as it is, with no type cast, and a null map leaves the channel unmapped.
            if (MaterialDataModel == null || MaterialData == null || MaterialData.CurrentMaterialImpl == null)
            {
                return;
            }

            if (MetallicLookupMapper != null)
            {
                if (ReferenceEquals(MetallicLookupMapper.TextureDataModel, MaterialDataModel.MetallicMap))
                {
                    return;
                }

                MetallicLookupMapper.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                MetallicLookupMapper.Destroy(transaction);
                MetallicLookupMapper = null;
            }

            if (MaterialDataModel.MetallicMap == null)
            {
                return;
            }

            MetallicLookupMapper = new TextureLookupMapper(Transactor, UniqueNamer, documentMapper, userSettings);
            MetallicLookupMapper.RequiresMaterialUpdate += TextureMapper_RequiresMaterialUpdate;
            MetallicLookupMapper.MapTextureAssignment(MaterialDataModel.MetallicMap, GetCurrentTextureCoordinateMapping(),
                MaterialDataModel.MetallicTextureOperations, TextureLookupType.Metallic, MaterialName,
                MaterialData.CurrentMaterialImpl.metallicTextureParameter,
                MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(
                    MaterialData.CurrentMaterialImpl.metallicTextureParameter), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
            MetallicLookupMapper.StartMapping();
        }

        /// <summary>
        /// Updates the roughness map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateRoughnessMap(ITransactionApi transaction)
        {

            // Same steps as UpdateMetallicMap, applied to the roughness map, its operations and
            // the roughness implementation parameter.
            if (MaterialDataModel == null || MaterialData == null || MaterialData.CurrentMaterialImpl == null)
            {
                return;
            }

            if (RoughnessLookupMapper != null)
            {
                if (ReferenceEquals(RoughnessLookupMapper.TextureDataModel, MaterialDataModel.RoughnessMap))
                {
                    return;
                }

                RoughnessLookupMapper.RequiresMaterialUpdate -= TextureMapper_RequiresMaterialUpdate;
                RoughnessLookupMapper.Destroy(transaction);
                RoughnessLookupMapper = null;
            }

            if (MaterialDataModel.RoughnessMap == null)
            {
                return;
            }

            RoughnessLookupMapper = new TextureLookupMapper(Transactor, UniqueNamer, documentMapper, userSettings);
            RoughnessLookupMapper.RequiresMaterialUpdate += TextureMapper_RequiresMaterialUpdate;
            RoughnessLookupMapper.MapTextureAssignment(MaterialDataModel.RoughnessMap, GetCurrentTextureCoordinateMapping(),
                MaterialDataModel.RoughnessTextureOperations, TextureLookupType.Roughness, MaterialName,
                MaterialData.CurrentMaterialImpl.roughnessTextureParameter,
                MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(
                    MaterialData.CurrentMaterialImpl.roughnessTextureParameter), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
            RoughnessLookupMapper.StartMapping();
        }

        /// <summary>
        /// Updates the transparency map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateTransparencyMap(ITransactionApi transaction)
        {
            // Without a transparency map, the opacity is pushed directly with the
            // render-transparency flag set to true, so part and model opacity still apply when no
            // texture drives the channel.
            if ((this.MaterialDataModel == null) || (this.MaterialData == null || this.MaterialData.CurrentMaterialImpl == null))
            {
                return;
            }
            if ((this.TransparencyLookupMapper != null))
            {
                if ((ReferenceEquals(this.TransparencyLookupMapper.TextureDataModel,
                        this.MaterialDataModel.TransparencyMap)))
                {
                    return;
                }

                this.TransparencyLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                this.TransparencyLookupMapper.Destroy(transaction);
                this.TransparencyLookupMapper = null;
            }

            if ((this.MaterialDataModel.TransparencyMap == null))
            {
                this.MaterialData.UpdateOpacity(CalculateCurrentOpacity(), true, transaction);
                return;
            }

            // With a map, the mapper is built as an Opacity lookup on the transparency
            // implementation parameter.
            this.TransparencyLookupMapper = new TextureLookupMapper(Transactor, this.UniqueNamer, this.documentMapper, this.userSettings);
            this.TransparencyLookupMapper.RequiresMaterialUpdate += this.TextureMapper_RequiresMaterialUpdate;
            this.TransparencyLookupMapper.MapTextureAssignment(this.MaterialDataModel.TransparencyMap, this.GetCurrentTextureCoordinateMapping(),
                this.MaterialDataModel.TransparencyTextureOperations, TextureLookupType.Opacity,
                this.MaterialName, this.MaterialData.CurrentMaterialImpl.transparencyTextureParameter,
                this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(this.MaterialData.CurrentMaterialImpl.transparencyTextureParameter), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
            this.TransparencyLookupMapper.StartMapping();
        }

        /// <summary>
        /// Updates the bump map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateBumpMap(ITransactionApi transaction)
        {
            // Unlike the other channels, this does not require CurrentMaterialImpl, because it
            // links to the literal bump parameter with a white scale and reads nothing from the
            // shader graph.
            if ((this.MaterialDataModel == null) || (this.MaterialData == null))
            {
                return;
            }
            if ((this.BumpLookupMapper != null))
            {
                if ((ReferenceEquals(this.BumpLookupMapper.TextureDataModel, this.MaterialDataModel.BumpMap)))
                {
                    return;
                }

                this.BumpLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                this.BumpLookupMapper.Destroy(transaction);
                this.BumpLookupMapper = null;
            }

            InventoryTextureDataModel texture;
            // The distilled fallback mirrors the diffuse one, using the Bump entry. Otherwise a
            // set bump map is used only if DoesMaterialAllowBumpMapping accepts the material; a
            // rejected material leaves the channel unmapped unless a mapper survived the check
            // above.
            if (MaterialDataModel.BumpMap == null && this.Transactor.Api is RprVizApi && TransactionIsProRender(transaction))
            {
                if (MaterialDataModel.DistTextures.ContainsKey(TextureLookupType.Bump))
                {
                    ITextureWrapper textureWrapper = MaterialDataModel.DistTextures[TextureLookupType.Bump];
                    var name = this.UniqueNamer.MakeUnique(System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(MaterialDataModel.Name + "_texSpec")));
                    texture = new InventoryTextureDataModel()
                    {
                        Active = true,
                        Name = name,
                        Guid = textureWrapper.Guid,
                        ProxyImage = textureWrapper.AssetImage,
                    };
                }
                else
                {
                    return;
                }
            }
            else if (MaterialDataModel.BumpMap != null && (DoesMaterialAllowBumpMapping(MaterialDataModel.Material)))
            {
                texture = MaterialDataModel.BumpMap as InventoryTextureDataModel;
            }
            else
            {
                return;
            }
            if ((texture != null))
            {
                // IsDisplaced, the displacement allowance and the declaration's bump flags are all
                // derived later from this mapper's IsCurrentDisplacement.
                this.BumpLookupMapper = new TextureLookupMapper(Transactor, this.UniqueNamer, this.documentMapper, this.userSettings);
                this.BumpLookupMapper.RequiresMaterialUpdate += this.TextureMapper_RequiresMaterialUpdate;
                this.BumpLookupMapper.MapTextureAssignment(texture, this.GetCurrentTextureCoordinateMapping(),
                    this.MaterialDataModel.BumpTextureOperations,TextureLookupType.BumpMap, this.MaterialName, "bump", Color3F.White, MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
                this.BumpLookupMapper.StartMapping();
            }
        }

        /// <summary>
        /// Calls CanUseBumpMap on mat directly, so mat must not be null. A Look2Material also needs
        /// its reflection to be inactive or distorted by bump; for example, ReflectionIsActive true
        /// with ReflectionDistortedByBump false gives false. Any other material that can use bump
        /// maps is allowed.
        /// </summary>
        private bool DoesMaterialAllowBumpMapping(UserMaterial mat)
        {
            if (!mat.CanUseBumpMap())
            {
                return false;
            }

            if (mat is Look2Material look2)
            {
                return !look2.ReflectionIsActive || look2.ReflectionDistortedByBump;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Updates the anisotropic map.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        private void UpdateAnisotropicMap(ITransactionApi transaction)
        {
            // Same pattern as UpdateMetallicMap for the anisotropy channel: there is no distilled
            // fallback, and a null map leaves the channel unmapped.
            if ((this.MaterialDataModel == null) || (this.MaterialData == null || this.MaterialData.CurrentMaterialImpl == null))
            {
                return;
            }
            if ((this.AnisoLookupMapper != null))
            {
                if ((ReferenceEquals(this.AnisoLookupMapper.TextureDataModel,
                        this.MaterialDataModel.AnisotropicMap)))
                {
                    return;
                }

                this.AnisoLookupMapper.RequiresMaterialUpdate -= this.TextureMapper_RequiresMaterialUpdate;
                this.AnisoLookupMapper.Destroy(transaction);
                this.AnisoLookupMapper = null;
            }

            if ((this.MaterialDataModel.AnisotropicMap == null))
            {
                return;
            }

            this.AnisoLookupMapper = new TextureLookupMapper(Transactor, this.UniqueNamer, this.documentMapper, this.userSettings);
            this.AnisoLookupMapper.RequiresMaterialUpdate +=
                 this.TextureMapper_RequiresMaterialUpdate;
            this.AnisoLookupMapper.MapTextureAssignment(this.MaterialDataModel.AnisotropicMap, this.GetCurrentTextureCoordinateMapping(),
                this.MaterialDataModel.AnisotropicTextureOperations, TextureLookupType.Anisotropy,
                this.MaterialName, this.MaterialData.CurrentMaterialImpl.anisoTextureParameter,
                this.MaterialData.CurrentMaterialImpl.shaderGraph.GetAttributeAsColor(
                    this.MaterialData.CurrentMaterialImpl.anisoTextureParameter), MaterialDataModel.BumpAsDisplacement && EnableDisplacement, transaction);
            this.AnisoLookupMapper.StartMapping();
        }

        /// <summary>
        /// Gets the current state of the texture coordinate mapping.
        /// </summary>
        /// <returns></returns>
        private TextureCoordinateMapping GetCurrentTextureCoordinateMapping()
        {
            // Returns null when there is no part or inventory part, or when the asset accessor
            // does not yield an IMeshWrapper. Otherwise it returns the channel the mesh holds for
            // diffuse surface texture coordinates.
            if ((this.PartDataModel == null) || (this.PartDataModel.InventoryPart == null))
            {
                return null;
            }

            IMeshWrapper meshWrapper = this.assetAccessor.GetAsset(PartDataModel.InventoryPart) as IMeshWrapper;
            if ((meshWrapper == null))
            {
                return null;
            }

            return meshWrapper.TextureCoordinateMappingSet.GetChannel(meshWrapper.TextureCoordinateMappingSet.GetChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel));
        }

        /// <summary>
        /// Multiplies the part's resolved opacity by its model's opacity, each defaulting to 1 when
        /// absent. For example, 0.5 and 0.8 give 0.4; no part gives 1; a part without a model gives
        /// just its resolved opacity.
        /// </summary>
        private float CalculateCurrentOpacity()
        {
            float modelOpacity = PartDataModel?.OpacityResolved ?? 1;
            return modelOpacity * (PartDataModel?.Model?.Opacity ?? 1);
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [requires model update].
        /// </summary>
        public event EventHandler RequiresModelUpdate;
        /// <summary>
        /// Invokes the requires model update.
        /// </summary>
        private void InvokeRequiresModelUpdate()
        {
            // Raised when a shader rebuild or a displacement change calls for a model update, and
            // always after a BumpAsDisplacement change.
            this.RequiresModelUpdate?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when [material updated].
        /// </summary>
        public event EventHandler MaterialUpdated;
        private void InvokeMaterialUpdated()
        {
            // Raised after channel updates and rebuilds; DoRebuildShader raises it only for an
            // IRprVizApi back end.
            this.MaterialUpdated?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler IsDisplacedChanged;
        private void InvokeIsDisplacedChanged()
        {
            // Raised after bump map, bump operation, BumpAsDisplacement or displacement-mode
            // changes, each of which may change what IsDisplaced returns.
            this.IsDisplacedChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Describes the material and its mapped texture channels to the back end under
        /// MaterialName.
        /// </summary>
        private void UpdateStellarMaterial(ITransactionApi transaction, bool create)
        {
            //Iray Stellar will use this Material Declaration to declare reusable "shaders".
            //This shader creation will make it possible for us to selectively color geometry on mouse over and click,
            //without having to redeclare dozens of materials to turn a single part yellow.
            //This concept will also allow us to change the texture coordinate mapping right on the shader, so we can map
            //an object onto a cube and see it in a "T" shape or back to rectangular shape without making any deep changes
            //to the shader or model graph.
            if (!(this.Transactor.Api is IStellarApi) && !(this.Transactor.Api is IRprVizApi) || MaterialData == null)
            {
                // Reached when the back end is neither IStellarApi nor IRprVizApi, or when
                // MaterialData is null; && binds tighter than || in the guard.
                return;
            }
            // A null transaction makes the method push one and call itself with it, so the work
            // below always has a transaction.
            if (transaction == null)
            {
                using (ITransactionApi t = PushTransaction())
                {
                    UpdateStellarMaterial(t, create);
                }
            }
            else
            {
                // Without a model material, a matte material with diffuse color (1, 0.5, 0.5) is
                // declared instead.
                UserMaterial material = MaterialData.MaterialDataModel?.Material ?? new MatteMaterial()
                {
                    DiffuseColor = new Color3F(1, 0.5f, 0.5f)
                };

                // Channels with no mapper are filtered out below, so each channel key appears at
                // most once and only mapped channels are described.
                var textureMappers = new List<Tuple<TextureChannel, TextureLookupMapper>>()
                {
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Diffuse, DiffuseLookupMapper),
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Specular, SpecularLookupMapper),
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Alpha, TransparencyLookupMapper),
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Bump, BumpLookupMapper),
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Anisotropy, AnisoLookupMapper),
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Metallic, MetallicLookupMapper),
                    new Tuple<TextureChannel, TextureLookupMapper>(TextureChannel.Roughness, RoughnessLookupMapper)
                };

                // IsHeightMap and IsDisplacement are set only for the bump channel: a height map
                // when the assigned texture is not a normal map, and displacement when the mapper
                // is in displacement mode.
                var textures = textureMappers
                    .Where(x => x.Item2 != null)
                    .ToDictionary(
                        i => i.Item1,
                        i => new TextureData
                        {
                            Operations = i.Item2.MaterialOperations,
                            Settings = i.Item2.AssignedTextureMapper.TextureDataModel.TextureSettings,
                            Texture = i.Item2.ImageName,
                            IsHeightMap = i.Item1 == TextureChannel.Bump && !i.Item2.AssignedTextureMapper.DetermineIsNormalMap(),
                            IsDisplacement = i.Item1 == TextureChannel.Bump && i.Item2.IsCurrentDisplacement,
                        });

                // create selects DeclareMaterial, used by Initialize and DoRebuildShader, or
                // ModifyMaterial, used by the property and mapper handlers, under the same
                // MaterialName.
                if (create)
                {
                    transaction.DeclareMaterial(MaterialName, new Common.Interfaces.Raytrace.Data.Material
                    {
                        UserMaterial = material,
                        Textures = textures
                    });
                }
                else
                {
                    transaction.ModifyMaterial(MaterialName, new Common.Interfaces.Raytrace.Data.Material
                    {
                        UserMaterial = material,
                        Textures = textures
                    });
                }
            }
        }
    }
}
