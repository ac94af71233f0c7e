/*
 * Creates texture inventory entries from an image file the user picks in a dialog. CreateInternal
 * builds the node from the chosen file, and the staged base then adds it to the project's texture
 * inventory through the changer and selects it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class TextureCreator : StagedNodeCreator<IInventoryTextureDataModel>
    {
        private readonly IFileDialogManager fileDialogManager;
        private readonly IDataProvider dataProvider;

        public TextureCreator(IObjectNameManager objectNameManager,
            IProjectSelection projectSelection, IProjectCurrents projectCurrents,
            IFileDialogManager fileDialogManager,IDataProvider dataProvider) : base(objectNameManager, projectSelection, projectCurrents)
        {
            this.fileDialogManager = fileDialogManager;
            this.dataProvider = dataProvider;
        }

        protected override void AddToDocument(IInventoryTextureDataModel node, IChanger changer)
        {
            // Appends the texture to the inventory's Textures property through the changer rather
            // than inserting it at a chosen position.
            changer.AddReference(dataProvider.Project.Inventory, "Textures", node);
        }

        protected override IInventoryTextureDataModel CreateInternal()
        {
            // Any dialog result other than OK, such as a cancel, returns null, and the base then
            // adds and selects nothing.
            if (fileDialogManager.OpenTextureFileDialog.ShowDialog(fileDialogManager.Win32Window) != DialogResult.OK)
                return null;
            // Remembers the folder of the chosen file so that the next open starts in that folder.
            fileDialogManager.OpenTextureFileDialog.InitialDirectory =
                Path.GetDirectoryName(fileDialogManager.OpenTextureFileDialog.FileName);
            InventoryTextureDataModel node = new InventoryTextureDataModel();
            node.Name = AutoLabel(typeof(InventoryTextureDataModel), "Texture");
            // The image handle points at the chosen file through a Uri built from the dialog's
            // file name.
            node.AssetHandle = new UriImageHandle {Uri = new Uri(fileDialogManager.OpenTextureFileDialog.FileName)};
            // The extension check ignores case, so both scene.hdr and SCENE.HDR switch on RGBE
            // expansion; for other extensions the flag is not set here.
            if (Path.GetExtension(fileDialogManager.OpenTextureFileDialog.FileName).ToLowerInvariant().Equals(".hdr")) 
                node.TextureOperations.EnableRGBEExpansion = true;

            return node;
        }

        protected override IInventoryTextureDataModel CreateInternalWithPath(string pathIn)
        {
            throw new NotImplementedException("CreateInternalWithPath not implemented for IInventoryTextureDataModel");
        }
    }
}
