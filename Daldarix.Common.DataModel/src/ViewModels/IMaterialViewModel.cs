namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// Kept out of renaming so the UI can bind to it by name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMaterialViewModel : IBaseDataModelViewModel {
        // Whether or not texture tiling should be linked between all texture channels.
        bool LinkTiling { get; set; }

        /// Whether or not bump maps should be displaced.
        bool BumpAsDisplacement { get; set; }

        /// <summary>
        /// This property is more or less just a conveinence redirect hook to the Model property IsTextured.
        /// </summary>
        bool IsTextured { get; }

        /// <summary>
        /// This property is used in the UI to determine what Texture Tab is selected (this is mainly used when a Multi Select replaces the Selection Collection).
        /// </summary>
        int CurrentTextureTabIndex { get; set; }

        /// <summary>
        /// This property is used to determine of the material is enabled taken into account
        /// the model and this particular material.
        /// </summary>
        bool IsMaterialEnabled { get; }
    }
}
