/*
 * Adds drop-target state (a data model, its material and that material's texture set) and a list
 * of nodes to ignore to the project strategy.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IViewportProjectDrawingStrategy : IProjectDrawingStrategy
    {
        IBaseDataModel DropTarget { get; set; }
        UserMaterial DropTargetMaterial { get; set; }
        TextureSet DropTargetMaterialTextureSet { get; set; }
        List<IBaseDataModel> IgnoreNodes { get; set; }
        /// <summary>
        /// The new modifier hides the getter-only base member, so code holding an
        /// IProjectDrawingStrategy reference still sees only the getter.
        /// </summary>
        new bool ForceHideEnvironment { get; set; }
    }
}
