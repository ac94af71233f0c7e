using System.Collections.Generic;

namespace Daldarix.Common.DataModel.DataModels
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Contains a set of data models used by the render engine.
    /// </summary>
    [Serializable]
    public class DataModelSet
    {
        /// <summary>
        /// Every collection starts empty rather than null, so consumers can enumerate them without
        /// checks. Nothing stops a caller from setting one back to null through its public setter.
        /// </summary>
        public DataModelSet()
        {
            this.InventoryMaterials = new List<InventoryMaterialDataModel>();
            this.InventoryTextures = new List<InventoryTextureDataModel>();
            this.InventoryParts = new List<InventoryPartDataModel>();
            this.ModelInstances = new List<ModelInstanceDataModel>();
            // Keyed by animation set name. Adding a second set with the same name through Add
            // throws, while the indexer replaces the existing list.
            this.AnimationSetNameToAnimationsDictionary = new Dictionary<string, List<IAnimationDataModel>>();
            this.Decals = new List<DecalDataModel>();
            this.Cameras = new List<CameraDataModel>();
            this.Scenes = new List<SceneDataModel>();
            // Null means no camera is switched to once loading finishes.
            this.CameraToActivate = null;
        }

        #region Properties

        /// <summary>
        /// Inventory materials.
        /// </summary>
        public List<InventoryMaterialDataModel> InventoryMaterials { get; set; }

        /// <summary>
        /// Inventory textures.
        /// </summary>
        public List<InventoryTextureDataModel> InventoryTextures { get; set; }

        /// <summary>
        /// Inventory parts.
        /// </summary>
        public List<InventoryPartDataModel> InventoryParts { get; set; }

        /// <summary>
        /// Models in the scene.
        /// </summary>
        public List<ModelInstanceDataModel> ModelInstances { get; set; }

        /// <summary>
        /// A dictionary mapping the string name of the AnimationSet to a List of implementations of the IAnimationDataModel.
        /// </summary>
        public Dictionary<string, List<IAnimationDataModel>> AnimationSetNameToAnimationsDictionary { get; set; }

        /// <summary>
        /// Decals in the scene.
        /// </summary>
        public List<DecalDataModel> Decals { get; set; }

        /// <summary>
        /// Cameras in the scene.
        /// </summary>
        public List<CameraDataModel> Cameras { get; set; }

        /// <summary>
        /// The Camera to activate, once all objects have been loaded.
        /// </summary>
        public CameraDataModel CameraToActivate { get; set; }

        /// <summary>
        /// Scenes in the scene.
        /// </summary>
        public List<SceneDataModel> Scenes { get; set; }

        #endregion
    }
}
