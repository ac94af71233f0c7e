/*
 * Declares how dropped content is applied: data model lists, materials, animations, textures,
 * decals, cameras, and material or camera files, either onto a target model or into the inventory.
 * It also declares handlers shaped for WPF's DragEnter, DragOver, DragLeave and Drop events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.DataModel.Clipboard
{

    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IDragDropTargetManager
    {
        bool DropDataModelList(IContext sourceViewContext, IList<IBaseDataModel> dataModelList);

        // Handling a drop for several types of data.
        bool DropMaterial(IContext sourceViewContext, IInventoryMaterialDataModel inventoryMaterial, IBaseDataModel targetDataModel);
        bool DropAnimation(IContext viewContext, IAnimationDataModel documentLayerAnimation, IAnimatableDataModel targetDataModel, IAnimatableDataModel sourceDataModel);
        bool DropTexture(IContext sourceViewContext, IInventoryTextureDataModel inventoryTexture, IBaseDataModel targetDataModel);
        /// <summary>
        /// Unlike the other drop methods, decals are placed by a pick point within a draw control
        /// and report through a progress state instead of taking a view context.
        /// </summary>
        bool DropDecal(IDrawControl drawControl, Point pickpoint, IDecalDataModel decal, IProgressState progressState);
        bool DropCamera(IContext sourceViewContext, ICameraDataModel cameraDataModel);
        /// <summary>
        /// The overloads differ by source and target. A local path with a target returns success,
        /// the web-file forms return nothing, and the path-only form without a target returns the
        /// resulting inventory material.
        /// </summary>
        bool DropMaterialFile(IBaseDataModel targetDataModel, string materialFilePath);
        void DropMaterialFile(IBaseDataModel targetDataModel, IWebFileViewModel materialFile);
        void DropMaterialFiles(IContext sourceViewContext, IBaseDataModel targetDataModel, IEnumerable<IWebFileViewModel> materialFiles);
        IInventoryMaterialDataModel DropMaterialFile(string materialFilePathBeingDragged);
        void DropMaterialFile(IWebFileViewModel materialFilePathBeingDragged);
        void DropMaterialFiles(IEnumerable<IWebFileViewModel> materialFilePathsBeingDragged);

        bool DropCameraFile(IContext sourceViewContext, string cameraFilePath);
        void DropCameraFile(IContext sourceViewContext, IWebFileViewModel cameraFile);

        void DeleteMaterial(IInventoryMaterialDataModel material);

        void HandleDragEnter(Object sender, DragEventArgs eventArgs);
        void HandleDragOver(Object sender, DragEventArgs eventArgs);
        void HandleDragLeave(Object sender, DragEventArgs eventArgs);
        void HandleDrop(Object sender, DragEventArgs eventArgs);
    }

}
