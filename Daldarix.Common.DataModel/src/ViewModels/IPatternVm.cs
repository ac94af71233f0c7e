namespace Daldarix.Common.DataModel.ViewModels {
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IPatternVm : IPartParentViewModel {
        /// <summary>
        /// An untyped list of formation choices for the UI; FormationType holds the current one.
        /// </summary>
        IList FormationTypes { get; }
        FormationType FormationType { get; }

        /// <summary>
        /// The models that can be used as the source of the pattern.
        /// </summary>
        IList<IBaseDataModelViewModel> ModelsAvailable { get; }
        IBaseDataModelViewModel SelectedModelForPattern { get; }
        IPatternDataVm PatternDataVm { get; }
        bool IsCustomPattern { get; }

        bool IsVisibleEnabled { get; }
        bool IsEnabled { get; }
        bool ShowInEnvironmentOnly { get; }

        // Returns true of an item contains all PartViewModels that have parents
        // This allows the patternViewModel to validate the drop data.
        bool CanExecuteDrop(IList draggedItems);

        /// <summary>
        /// Call this only after CanExecuteDrop has accepted the same items.
        /// </summary>
        void ExecuteDrop(IList draggedItems);
    }
}
