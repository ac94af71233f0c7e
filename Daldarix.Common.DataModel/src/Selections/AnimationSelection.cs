/*
 * Keeps an animation-side copy of the shared project selection and writes changes back to it.
 * SetSelection maps each animation model to its document model, drops unmapped ones and assigns
 * the result to the project selection. In the other direction, each project SelectionChanged after
 * OnBuiltUp rebuilds the local set by mapping document models back to animation models and raises
 * this class's own SelectionChanged. The extension methods use only SetSelection and enumeration.
 */
namespace Daldarix.Common.DataModel.Selections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.Interfaces.Selection;

    using JetBrains.Annotations;

    using Microsoft.Practices.ObjectBuilder;

    public class AnimationSelection : IAnimationSelections, IBuilderAware
    {
        [NotNull]
        private readonly IAnimationDataProvider animationDataProvider;

        [NotNull]
        private readonly IProjectSelection projectSelection;

        /// <summary>
        /// CopySelections swaps in a new set rather than clearing this one, so a set read earlier
        /// from Selection keeps its old contents.
        /// </summary>
        private HashSet<IBaseDataModel> selection = new HashSet<IBaseDataModel>();

        public AnimationSelection([NotNull] IAnimationDataProvider animationDataProvider, [NotNull] IProjectSelection projectSelection)
        {
            this.animationDataProvider = animationDataProvider;
            this.projectSelection = projectSelection;
        }

        #region IAnimationSelections Members

        public event System.EventHandler<SelectionEventArgs<IBaseDataModel>> SelectionChanged;

        public HashSet<IBaseDataModel> Selection
        {
            get
            {
                return this.selection;
            }
        }

        /// <summary>
        /// The local set is not touched here; it changes only when the project selection reports
        /// the change and CopySelections runs.
        /// </summary>
        public void SetSelection(IEnumerable<IBaseDataModel> selectionItems)
        {
            // An empty input clears the project selection outright; Count() enumerates the
            // sequence, which the else branch enumerates again.
            if (selectionItems.Count() == 0)
            {
                projectSelection.Selection = new List<IBaseDataModel>();
            }
            else
            {
                // Unmapped animation models come back null and are filtered out, so three inputs
                // with one unmapped select two document models.
                projectSelection.Selection =
                    selectionItems.Select(x => this.animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>(x))
                        .Where(x => x != null)
                        .ToList();
            }
        }

        public void SetSelection(IBaseDataModel selectionItem)
        {
            IBaseDataModel mappedSelectedItem = this.animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>(selectionItem);
            // An unmapped item leaves the project selection as it was, whereas the sequence
            // overload given only unmapped items sets an empty list.
            if (mappedSelectedItem == null)
            {
                return;
            }

            projectSelection.Selection = new IBaseDataModel[] { mappedSelectedItem };
        }

        #endregion

        #region IBuilderAware Members

        /// <summary>
        /// Copying before subscribing makes the local set match the project selection as soon as
        /// the object is built; later changes then keep it in step.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            this.CopySelections();
            projectSelection.SelectionChanged += this.ProjectSelectionSelectionChanged;
        }

        public void OnTearingDown()
        {
            projectSelection.SelectionChanged -= this.ProjectSelectionSelectionChanged;
            // Clearing the event drops this object's references to every listener, so none gets
            // further events.
            this.SelectionChanged = null;
        }

        #endregion

        #region IEnumerable<IBaseDataModel> Members

        public IEnumerator<IBaseDataModel> GetEnumerator()
        {
            return this.selection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        private void CopySelections()
        {
            HashSet<IBaseDataModel> oldSelection = this.selection;
            this.selection = new HashSet<IBaseDataModel>();
            foreach (IBaseDataModel baseDataModel in this.projectSelection)
            {
                if (this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IBaseDataModel>(baseDataModel) != null)
                {
                    this.selection.Add(this.animationDataProvider.GetMappedDataModelDocumentToAnimation<IBaseDataModel>(baseDataModel));
                }
            }

            // The whole old set is reported as removed and the whole new set as added, not their
            // difference, so listeners see a full replacement.
            this.InvokeSelectionChanged(new SelectionEventArgs<IBaseDataModel>(default(SelectTypes), oldSelection, this.selection, false));
        }

        private void ProjectSelectionSelectionChanged(object sender, SelectionEventArgs<IBaseDataModel> e)
        {
            this.CopySelections();
        }

        public void InvokeSelectionChanged(SelectionEventArgs<IBaseDataModel> e)
        {
            System.EventHandler<SelectionEventArgs<IBaseDataModel>> handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public static class AnimationSelectionsExtensionMethods
    {
        public static void Clear(this IAnimationSelections animationSelections)
        {
            // Takes the empty-sequence branch of SetSelection, which assigns an empty list to the
            // project selection.
            animationSelections.SetSelection(new IBaseDataModel[0]);
        }

        public static void SelectOnly(this IAnimationSelections animationSelections, IBaseDataModel select)
        {
            animationSelections.SetSelection(new[] { select });
        }

        public static void ToggleSelectionOf(this IAnimationSelections animationSelections, IBaseDataModel toToggle)
        {
            animationSelections.ToggleSelectionOf(new[] { toToggle });
        }

        /// <summary>
        /// Sets the symmetric difference of the current selection and toToggle: with {A, B}
        /// selected, toggling {B, C} keeps A, drops B and adds C, giving {A, C}.
        /// </summary>
        public static void ToggleSelectionOf(this IAnimationSelections animationSelections, IEnumerable<IBaseDataModel> toToggle)
        {
            var toSelect = new List<IBaseDataModel>();
            foreach (IBaseDataModel animationBaseNode in animationSelections)
            {
                if (!toToggle.Contains(animationBaseNode))
                {
                    toSelect.Add(animationBaseNode);
                }
            }

            foreach (IBaseDataModel animationBaseNode in toToggle)
            {
                if (!animationSelections.Contains(animationBaseNode))
                {
                    toSelect.Add(animationBaseNode);
                }
            }

            animationSelections.SetSelection(toSelect);
        }

        public static bool IsSelected(this IAnimationSelections animationSelection, IBaseDataModel data)
        {
            // A null argument returns false without enumerating the selection.
            return data != null && animationSelection.Contains(data);
        }
    }
}
