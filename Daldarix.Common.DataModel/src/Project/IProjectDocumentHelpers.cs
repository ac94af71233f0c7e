/*
 * Declares the document helper operations: finding inventory textures by file name or URI,
 * building textures (optionally without adding them to the inventory, from pixel data or from a
 * video frame node), loading MDL modules the legacy way, and deleting unused inventory items.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Finds or builds inventory textures and cleans up unused inventory items of the document.
    /// </summary>
    public interface IProjectDocumentHelpers
    {
        /// <summary>
        /// The four overloads differ in whether the source is a file name or a URI and in whether a
        /// texture usage is given.
        /// </summary>
        IInventoryTextureDataModel FindOrBuildTexture(String filename, bool wrapped);
        IInventoryTextureDataModel FindOrBuildTexture(Uri uri, bool wrapped);
        IInventoryTextureDataModel FindOrBuildTexture(String filename, bool wrpped, TextureUsage textureUsage);
        IInventoryTextureDataModel FindOrBuildTexture(Uri uri, bool wrapped, TextureUsage textureUsage);
        /// <summary>
        /// Usage defaults to Color when omitted.
        /// </summary>
        IInventoryTextureDataModel BuildTextureWithoutAddingToInvent(String filename, bool wrapped, TextureUsage textureUsage = TextureUsage.Color);
        IInventoryTextureDataModel BuildTexturefromPixelDataModel(object asset, string name, bool saveTexture);
        IInventoryTextureDataModel BuildVideoFrameTexture(InventoryTextureNode textureNodeData);
        void LoadMdlModuleLegacy(string MdlStorePath, IProjectDataModel project);
        IInventoryTextureDataModel FindTexture(String filename, TextureUsage textureUsage);
        IInventoryTextureDataModel FindTexture(Uri uri, TextureUsage textureUsage);
        /// <summary>
        /// Textures in the exceptions list are spared; null means none are.
        /// </summary>
        void DeleteAllUnusedMaterialsAndTextures(List<IInventoryTextureDataModel> exceptions = null);
        void DeleteAllUnusedTextures(List<IInventoryTextureDataModel> exceptions = null);
    }
}
