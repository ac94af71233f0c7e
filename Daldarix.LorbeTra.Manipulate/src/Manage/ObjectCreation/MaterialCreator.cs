/*
 * Creates new inventory materials with an auto-assigned name and adds them to the project
 * inventory's Materials list. The kind of material depends on a flag on the main window view
 * model. When the flag is set, the material is a plain matte one. Otherwise it is a predefined
 * DsPbr material of the default type, with its definition defaults copied into its parameters and
 * tiling linked. Creating a material from a file path throws NotImplementedException.
 */
using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.CommonResources;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class MaterialCreator : StagedNodeCreator<IInventoryMaterialDataModel>
    {
        private readonly IDocumentBaseContext _documentContext;
        private readonly IDataProvider dataProvider;
        public MaterialCreator(
            IDocumentBaseContext documentContext,
            IObjectNameManager objectNameManager,
            IProjectSelection projectSelection,
            IProjectCurrents projectCurrents,
            IDataProvider dataProvider)
            : base(objectNameManager, projectSelection, projectCurrents) {
            _documentContext = documentContext;
            this.dataProvider = dataProvider;
        }

        protected override void AddToDocument(IInventoryMaterialDataModel node, IChanger changer)
        {
            changer.AddReference(dataProvider.Project.Inventory, "Materials", node);
        }

        protected override IInventoryMaterialDataModel CreateInternal()
        {
            var appearance = new InventoryMaterialDataModel { Name = AutoLabel(typeof(InventoryMaterialDataModel), CommonResource.C_Appearance), };

            UserMaterial material;
            // The view model is fetched from the document context on every creation, so the
            // current value of the flag is used each time.
            var mainWindowViewModel = _documentContext.Get<IMainWindowViewModel>();
            if (mainWindowViewModel.UseOldAppearanceSystem) {
                material = new MatteMaterial();
            } else {
                var materialId = DsPbrMaterialDefinitionParser.DefaultMaterialId;
                material = new DsPbrMaterial() { IsPredefined = true, MaterialSubType = materialId, MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(materialId) };
                ((DsPbrMaterial)material).CopyDefaultsToMaterialParameters(null);
                appearance.LinkTiling = true;
            }
            appearance.Material = material;

            return appearance;
        }

        protected override IInventoryMaterialDataModel CreateInternalWithPath(string pathIn) {
            // Path-based creation is not supported for materials, so callers must not use the path
            // entry point here.
            throw new NotImplementedException($"CreateInternalWithPath not implemented for {nameof(IInventoryMaterialDataModel)}");
        }
    }
}
