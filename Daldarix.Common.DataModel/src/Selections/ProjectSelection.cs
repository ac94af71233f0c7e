/*
 * Holds a set of selected data models plus one primary item and raises events when they change.
 * Every mutating path ends in the three-argument SetSelectedComponents, which applies a
 * SelectTypes operation, records added and removed items, repairs the primary item and then raises
 * SelectionChanged unless the change is marked internal. Public mutators check they run on the
 * dispatcher thread when the object has a dispatcher; read members do no such check. Readers get
 * copies of the set, except the enumerators, which walk the live set.
 */
namespace Daldarix.Common.DataModel.Selections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Threading;

    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Selection;

    using JetBrains.Annotations;

    [global::System.Reflection.Obfuscation(Exclude = true)]
    public class ProjectSelection : DispatcherObject, IProjectSelection
    {
        [NotNull]
        [NonSerialized]
        private readonly HashSet<IBaseDataModel> selection = new HashSet<IBaseDataModel>();

        [CanBeNull]
        private IBaseDataModel primarySelection;

        public void SelectOnly(IBaseDataModel baseNode)
        {
            // VerifyAccess throws InvalidOperationException when called off the dispatcher's
            // thread; the check is skipped when there is no dispatcher.
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            this.Selection = new[] { baseNode };
        }

        public void SelectOnly(IBaseDataModel baseNode, bool doubleClicked)
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            // A double click raises SelectionChanged as a Replace with a null removed list but
            // leaves the set and primary item unchanged, so listeners must not assume the set now
            // holds only baseNode.
            if (doubleClicked)
            {
                this.OnSelectionChanged(new SelectionEventArgs<IBaseDataModel>(SelectTypes.Replace, null, new IBaseDataModel[] { baseNode }, doubleClicked));
            }
            else 
            {
                this.Selection = new[] { baseNode };
            }
        }

        public void Clear()
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            this.Selection = new IBaseDataModel[0];
        }

        public int Count
        {
            get
            {
                return this.SelectionCount;
            }
        }

        public void Select(List<IBaseDataModel> areapick)
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            var newitems = new List<IBaseDataModel>();
            foreach (IBaseDataModel baseDataModel in areapick)
            {
                newitems.Add(baseDataModel);
            }

            this.Selection = newitems;
        }

        public bool Toggle(IBaseDataModel what)
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            this.SetSelectedComponents(new[] { what }, SelectTypes.Toggle);
            // Reports the item's state after the toggle: true when it was just added, false when
            // it was just removed.
            return this.selection.Contains(what);
        }

        [CanBeNull]
        public IBaseDataModel PrimarySelection
        {
            get
            {
                return this.primarySelection;
            }

            // Goes through the Primary case: a value already selected just becomes primary, while
            // an unselected value replaces the whole selection; the dispatcher check happens
            // inside SetSelectedComponents.
            set
            {
                this.SetSelectedComponents(new[] { value }, SelectTypes.Primary);
            }
        }

        public ICollection<IBaseDataModel> Selection
        {
            get
            {
                // Returns a read-only snapshot; later selection changes do not show in a
                // collection already returned.
                var readonlyCollection = new List<IBaseDataModel>();
                foreach (IBaseDataModel baseDataModel in this.selection)
                {
                    readonlyCollection.Add(baseDataModel);
                }

                return readonlyCollection.AsReadOnly();
            }

            set
            {
                // Every assignment is a Replace, even for the same items, so listeners get all old
                // items as removed and all new ones as added.
                this.SetSelectedComponents(value, SelectTypes.Replace);
            }
        }

        public void SetSelectedComponents([NotNull] ICollection<IBaseDataModel> what)
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            this.SetSelectedComponents(what, SelectTypes.Replace);
        }

        private void OnSelectionChanged([NotNull] SelectionEventArgs<IBaseDataModel> args)
        {
            var handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnPrimarySelectionChanged([NotNull] SelectionEventArgs<IBaseDataModel> args)
        {
            var handler = this.PrimarySelectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public void ClearSelection()
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            // Bypasses SetSelectedComponents: SelectionChanged gets the shared Empty args with no
            // removed items listed and PrimarySelectionChanged is not raised, unlike Clear, which
            // reports every removed item.
            this.selection.Clear();
            this.primarySelection = null;
            var handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, SelectionEventArgs<IBaseDataModel>.Empty);
            }
        }

        /// <summary>
        /// Sets a new selection for the node in the scene
        /// </summary>
        /// <param name="what">Scene Node</param>
        /// <param name="type">Type of selection</param>
        public void SetSelectedComponents([NotNull] ICollection<IBaseDataModel> what, SelectTypes type)
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            this.SetSelectedComponents(what, type, false);
        }

        /// <summary>
        /// Sets the select components.
        /// </summary>
        /// <param name="what">The what.</param>
        /// <param name="type">The type.</param>
        public void SetSelectedComponents([NotNull] ICollection<IBaseDataModel> what, SelectTypes type, bool internalModification)
        {
            if (this.Dispatcher != null)
            {
                this.VerifyAccess();
            }

            var added = new List<IBaseDataModel>();
            var removed = new List<IBaseDataModel>();

            switch (type)
            {
                case SelectTypes.Replace:
                    // An item kept across the replace appears in both the removed and the added
                    // list.
                    removed.AddRange(this.selection);
                    this.selection.Clear();
                    added = new List<IBaseDataModel>();
                    foreach (IBaseDataModel w in what)
                    {
                        added.Add(w);
                        this.selection.Add(w);
                    }

                    primarySelection = null;
                    break;
                case SelectTypes.Add:
                    // The new items are reported as added; nothing is reported as removed.
                    foreach (IBaseDataModel w in what)
                    {
                        added.Add(w);
                        this.selection.Add(w);
                    }
                    break;
                case SelectTypes.Remove:

                    // Items not in the set are still reported as removed.
                    foreach (IBaseDataModel w in what)
                    {
                        removed.Add(w);
                        this.selection.Remove(w);
                    }
                    break;
                // With {A, B} selected and A primary, toggling [B, C] removes B and adds C, giving
                // {A, C} with C primary; the event lists B as removed and C as added.
                case SelectTypes.Toggle:

                    foreach (IBaseDataModel w in what)
                    {
                        // Null entries are ignored; each newly added item becomes primary, so with
                        // several additions the last one added wins.
                        if (w != null)
                        {
                            if (this.selection.Contains(w))
                            {
                                removed.Add(w);
                                this.selection.Remove(w);
                            }
                            else
                            {
                                added.Add(w);
                                this.selection.Add(w);
                                this.primarySelection = w;
                            }
                        }
                    }
                    break;
                case SelectTypes.Primary:
                    // Only the first item of what is used, because of the break at the end of the
                    // loop body; if it is not yet selected, it replaces the whole selection.
                    foreach (IBaseDataModel w in what)
                    {
                        if (!this.selection.Contains(w))
                        {
                            removed.AddRange(this.selection);

                            added.Add(w);
                            this.selection.Clear();
                            this.selection.Add(w);
                        }

                        this.primarySelection = w;
                        break;
                    }

                    // Raised even when internalModification is true and before the primary check
                    // below; with an empty what both lists are empty and the primary item is
                    // unchanged.
                    this.OnPrimarySelectionChanged(new SelectionEventArgs<IBaseDataModel>(type, removed, added));
                    break;
                default:
                    // Any other SelectTypes value throws before the set or the primary item has
                    // changed.
                    throw new NotImplementedException("Selection type not implemented. If you really need it, write it or ask Riley");
            }

            // A primary item removed by Remove or Toggle is dropped here.
            if (this.primarySelection != null && !this.selection.Contains(this.primarySelection))
            {
                this.primarySelection = null;
            }

            // Which member is chosen depends on HashSet enumeration order, so after a Replace with
            // [A, B] either may become primary.
            if (this.primarySelection == null)
            {
                // As we didn't encounter the primary item in the lists above we'll just create one from the seleciton.
                foreach (IBaseDataModel w in this.selection)
                {
                    this.primarySelection = w;
                    break;
                }
            }

            // internalModification suppresses only SelectionChanged; the set and primary item are
            // changed either way.
            if (!internalModification)
            {
                this.OnSelectionChanged(new SelectionEventArgs<IBaseDataModel>(type, removed, added));
            }
        }

        [NotNull]
        public ICollection<IBaseDataModel> GetSelected()
        {
            // Builds a read-only snapshot, equivalent to reading Selection.
            var removed = new List<IBaseDataModel>();
            foreach (IBaseDataModel w in this.selection)
            {
                removed.Add(w);
            }

            return new ReadOnlyCollection<IBaseDataModel>(removed);
        }


        public ICollection<Object> GetSelectedObjects()
        {
            // Unlike GetSelected, the returned list is a mutable copy; changing it does not change
            // the selection.
            var removed = new List<Object>();
            foreach (IBaseDataModel w in this.selection)
            {
                removed.Add(w);
            }

            return removed;
        }

        /// <summary>
        /// Does no dispatcher check, unlike the mutating members.
        /// </summary>
        public bool GetComponentSelected(IBaseDataModel what)
        {
            return this.selection.Contains(what);
        }

        public int SelectionCount
        {
            get
            {
                return this.selection.Count;
            }
        }

        public IBaseDataModel FirstDataModel
        {
            get
            {
                // Returns the same value as PrimarySelection in every case, including null.
                if (this.PrimarySelection != null)
                {
                    return this.PrimarySelection;
                }

                return null;
            }
        }

        #region ISelection<IBaseDataModel> Members

        [NotNull]
        public event EventHandler<SelectionEventArgs<IBaseDataModel>> SelectionChanged;

        public event EventHandler<SelectionEventArgs<IBaseDataModel>> PrimarySelectionChanged;

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.selection.GetEnumerator();
        }

        #endregion

        #region IEnumerable<Selectable> Members

        /// <summary>
        /// Enumerates the live set, so changing the selection during enumeration makes the HashSet
        /// enumerator throw InvalidOperationException on its next step.
        /// </summary>
        public IEnumerator<IBaseDataModel> GetEnumerator()
        {
            return this.selection.GetEnumerator();
        }

        #endregion

        public bool IsSelected(IBaseDataModel baseNode)
        {
            return this.GetComponentSelected(baseNode);
        }
    }
}
