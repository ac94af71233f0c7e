/*
 * Builds decal data models from a texture file, chosen in a dialog or given as a path, and adds
 * them to the current model set's decals. CreateInternal shows the texture dialog and hands the
 * chosen file to CreateInternalWithPath. That method finds or builds the inventory texture, names
 * the decal after the file, scales the projection by the texture's aspect ratio and marks an
 * embedded alpha mask when the texture has transparency. AddToDocument gives the decal the next
 * sort index and adds it through the changer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class DecalCreator : StagedNodeCreator<IDecalDataModel>
    {
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IAssetAccessor assetAccessor;
        private readonly IDecalHelpers decalHelpers;
        /// <summary>
        /// Read each time a decal is built, so it must be set before creation; it picks bump or
        /// color texture usage and the BumpMapDecal flag.
        /// </summary>
        private bool bumpMode;

        public DecalCreator(IObjectNameManager objectNameManager,
                            IProjectSelection projectSelection,
                            IFileDialogManager fileDialogManager,
                            IProjectDocumentHelpers projectDocumentHelpers,
                            IProjectCurrents projectCurrents,
                            IAssetAccessor assetAccessor,
                            IDecalHelpers decalHelpers)
            : base(objectNameManager, projectSelection, projectCurrents)
        {
            this.fileDialogManager = fileDialogManager;
            this.assetAccessor = assetAccessor;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.decalHelpers = decalHelpers;
        }

        public bool BumpMode
        {
            get { return bumpMode; }
            set { bumpMode = value; }
        }

        protected override IDecalDataModel CreateInternal()
        {
            OpenFileDialog openFileDialog = fileDialogManager.OpenTextureFileDialog;
            if (openFileDialog.ShowDialog(fileDialogManager.Win32Window) != DialogResult.OK)
            {
                // A cancelled dialog yields null and no decal is built.
                return null;
            }

            // The next texture dialog opens in the folder of the file just chosen.
            openFileDialog.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileName);

            return CreateInternalWithPath(openFileDialog.FileName);
        }
        protected override IDecalDataModel CreateInternalWithPath(string pathIn)
        {
            TextureUsage usage = bumpMode ? TextureUsage.Bump : TextureUsage.Color;
            var inventoryTexture = projectDocumentHelpers.FindOrBuildTexture(pathIn, true, usage);

            // GetFileNameWithoutExtension returns null for a null path, so the fallback keeps the
            // unescape call below from receiving null.
            var decalName = Path.GetFileNameWithoutExtension(pathIn) ?? string.Empty;
            // The name is unescaped, then a second extension is stripped, e.g.
            // "C:\tex\my%20logo.tga.png" gives "my%20logo.tga", then "my logo.tga", then "my
            // logo".
            decalName = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(decalName));

            var result = new DecalDataModel
            {
                Name = decalName,
                Texture = inventoryTexture,
                BumpMapDecal = bumpMode,
                LockDecalAspectRatio = true
            };

            // The projection is only reshaped when the asset is a TextureWrapper; otherwise the
            // decal keeps the projection it was constructed with.
            var textureWrapper = assetAccessor.GetAsset(inventoryTexture) as TextureWrapper;
            if (textureWrapper != null)
            {
                var aspectRatio = textureWrapper.AspectRatio;
                // Only the third axis is scaled, by the reciprocal of the ratio, e.g. an aspect
                // ratio of 2 gives a Z axis of length 0.5 while X and Y stay unit length.
                result.LocalSpaceProjection = new Matrix34(
                    Float3.XAxis,
                    Float3.YAxis,
                    Float3.ZAxis / aspectRatio,
                    Float3.Origin);
            }

            // Transparency is checked against the chosen file path, and only a positive result
            // changes the mask type.
            if (result.Texture.HasTransparency(pathIn))
            {
                result.DecalImageMaskType = Daldarix.Common.Base.Types.DecalMaskType.EmbeddedAlphaMask;
            }

            return result;
        }

        protected override void AddToDocument(IDecalDataModel dataModel, IChanger changer)
        {
            // The new decal's sort index is the current decal count, e.g. with 3 decals it gets 3
            // and sorts after them; the cast requires the concrete DecalDataModel type.
            var sortIndex = projectCurrents.CurrentModelSet.Decals.Count();
            ((DecalDataModel)dataModel).SortIndex = sortIndex;
            changer.AddReference(projectCurrents.CurrentModelSet, "Decals", dataModel);
        }
    }
}
