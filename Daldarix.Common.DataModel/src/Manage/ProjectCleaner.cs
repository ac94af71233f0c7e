using System;
using System.IO;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Base.General;
using System.Collections.Generic;

namespace Daldarix.Common.DataModel.Manage
{
    public static class ProjectCleaner
    {
        /// <summary>
        /// Part and Texture nodes have no references from any document or window
        /// Remove those from the project (inventory), and remove cached thumbnail (project data store) and asset
        /// </summary>
        /// <param name="animatedTextures">List of textures to keep even if there is no reference to this on a part.</param>
        public static int RemoveUnreferencedInventoryNodesAndAssets(IUndoRedoDataProvider undoRedoDataProvider, IUndoRedoChanger undoRedoChanger, List<IInventoryTextureDataModel> animatedTextures = null)
        {
            // Computed once before any removal. Later removals do not update it, so a texture used
            // only by a part removed in this call is not collected until a later run.
            var linkBacks = undoRedoDataProvider.Project.ComputeAllLinkBackReferences();
            var toRemove = new List<IInventoryPartDataModel>();
            foreach (var part in undoRedoDataProvider.Project.Inventory.Parts)
            {
                // A part with no link-back entry has no referrer anywhere in the project and is
                // removed.
                if (!linkBacks.ContainsKey(part))
                {
                    toRemove.Add(part);
                }
            }
            
            var texturesToRemove = new List<IInventoryTextureDataModel>();
            // Don't remove any textures that are being used by the scene
            foreach (var texture in undoRedoDataProvider.Project.Inventory.Textures)
            {
                if (!linkBacks.ContainsKey(texture))
                {
                    // A texture is also kept when any referenced node shares its Guid, so a
                    // different instance with the same identity still protects it.
                    if(linkBacks.Keys.Count(s => s.Guid == texture.Guid) == 0)
                        texturesToRemove.Add(texture);
                }
            }

            foreach (var part in toRemove)
            {
                // The removal goes through the undo changer so it can be undone, but the
                // thumbnail, wrapper and asset flushes below are not part of the undo.
                undoRedoChanger.RemoveReference(undoRedoDataProvider.Project.Inventory, "Parts", part);
                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(part))
                {
                    undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(part);
                }
                if (undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(part))
                {
                    undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.Flush(part);
                }
                // A part without an asset handle has nothing in the asset store to flush.
                if ( (part.AssetHandle != null) && undoRedoDataProvider.ProjectDataStore.AssetStore.ContainsKey(part.AssetHandle ))
                {
                    undoRedoDataProvider.ProjectDataStore.AssetStore.Flush(part.AssetHandle );
                }
            }
            foreach (var texture in texturesToRemove)
            {
                // Keep the texture if it is needed for the animation, even if there is no reference on a part.
                if (animatedTextures == null || !animatedTextures.Contains(texture))
                {
                    undoRedoChanger.RemoveReference(undoRedoDataProvider.Project.Inventory, "Textures", texture);
                    if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(texture))
                    {
                        undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(texture);
                    }
                    if (undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(texture))
                    {
                        undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.Flush(texture);
                    }
                    if ((texture.AssetHandle != null) && undoRedoDataProvider.ProjectDataStore.AssetStore.ContainsKey(texture.AssetHandle))
                    {
                        undoRedoDataProvider.ProjectDataStore.AssetStore.Flush(texture.AssetHandle);
                    }
                }
            }
            // The count includes textures kept because they are animated, so it can exceed the
            // number of nodes actually removed.
            return toRemove.Count + texturesToRemove.Count;
        }

        /// <summary>
        /// Remove unreferenced nodes and asset handles from project data store.
        /// </summary>
        public static void RemoveUnreferencedItemsFromDataStore(IProjectPackageDataStore projectDataStore, IProjectDataModel projectDataModel)
        {
            // Only handles still reached by traversing the project are kept; every other asset is
            // flushed. The sequence is lazy and is enumerated inside FlushAllExcept.
            IEnumerable<Daldarix.Common.Interfaces.Asset.IAssetHandle> keepAssetHandleList = projectDataModel.Traverse().Where(baseModel => baseModel is IAssetHandleDataModel && ((IAssetHandleDataModel)baseModel).AssetHandle != null)
                .Select(baseModel => ((IAssetHandleDataModel)baseModel).AssetHandle);
            projectDataStore.AssetStore.FlushAllExcept(keepAssetHandleList);
            RemoveUnreferencedItemsFromAssetWrapperDataStore(projectDataStore, projectDataModel);
            // Thumbnails are keyed by node, so any node no longer in the traversal loses its
            // cached thumbnail.
            projectDataStore.ThumbnailStore.FlushAllExcept(projectDataModel.Traverse());
        }

        public static void RemoveUnreferencedItemsFromAssetWrapperDataStore(IProjectPackageDataStore projectDataStore, IProjectDataModel projectDataModel)
        {
            IEnumerable<IAssetHandleDataModel> keepAssetWrapperList = projectDataModel.Traverse().Where(baseModel => baseModel is IAssetHandleDataModel && ((IAssetHandleDataModel)baseModel).AssetHandle != null)
                .Select(baseModel => (IAssetHandleDataModel)baseModel);
            projectDataStore.AssetWrapperStore.FlushAllExcept(keepAssetWrapperList);
        }

        /// <summary>
        /// Remove all parts from inventory, don't delete cached thumbnail (project data store) nor asset
        /// This is the method to use when caching parts in the modeling tool, because we need to keep those
        /// </summary>
        public static void RemoveModels(IProjectDataModel project , IUndoRedoChanger undoRedoChanger)
        {
            // ToList takes a snapshot, because RemoveReference changes the Parts list while the
            // loop runs.
            foreach (var part in project.Inventory.Parts.ToList())
            {
                undoRedoChanger.RemoveReference(project.Inventory, "Parts", part);
            }
        }

        /// <summary>
        /// Remove all models from the model sets of all worlds, don't delete cached thumbnail (project data store) nor asset
        /// This is the method to use when caching parts in the modeling tool, because we need to keep those
        /// </summary>
        public static void RemoveModels(IProjectDataModel project, IProjectPackageDataStore store)
        {
            // The store parameter is not used. Each model set is cast to the concrete
            // ModelSetDataModel, so any other implementation throws InvalidCastException.
            foreach (var world in project.Worlds)
            {
                foreach (var ms in world.ModelSets)
                {
                    ((ModelSetDataModel)ms).ClearModels();
                }
            }
        }

        /// <summary>
        /// Remove all unused video asset files. During loading, this will cause
        /// replacement textures to appear in place of the movies. In most cases this is ok
        /// because those parts will be deleted shortly. But in the bracket gallery during 
        /// cloud, we remove all unused videos after loading so that the parts no longer
        /// plug in all their maps.
        /// </summary>
        public static void RemoveUnusedVideos(string directoryPath, List<string> videoInUse)
        {
            // If bracket gallery doesn't exists - there is nothing to remove
            if (directoryPath == null || !Directory.Exists(directoryPath))
            {
                // A null or missing directory is not an error, and nothing is deleted.
                return;
            }

            // Directory.GetFiles returns full paths, so videoInUse must hold full paths in the
            // same form for Contains to match.
            foreach (var file in Directory.GetFiles(directoryPath))
            {
                if (!videoInUse.Contains(file))
                {
                    // if the bracket is currently open in the application, it's marked with read only
                    if (!FileHelpers.IsFileLocked(file))
                    {
                        // The read-only attribute is cleared first, because File.Delete fails on
                        // read-only files.
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                }
            }
        }
    }
}
