/*
 * Builds a selection model in three layers. The first is an untyped view with the selected objects
 * and a count. The second is a typed change event. The third is a typed selection that combines
 * both with a primary item, whole-set replacement, a per-item query and toggling. SelectTypes
 * names how a set of components is applied, such as Add, Replace, Toggle or Remove.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Selection
{
    [Obfuscation(Exclude = true)]
    public interface ISelection
    {
        ICollection<object> GetSelectedObjects();

        int SelectionCount { get; }
    }

    [Obfuscation(Exclude = true)]
    public interface ISelectionChanged<TYPE>
    {
        event EventHandler<SelectionEventArgs<TYPE>> SelectionChanged;
    }

    [Obfuscation(Exclude = true)]
    public interface ISelection<TYPE> : ISelection, ISelectionChanged<TYPE>
    {
        TYPE PrimarySelection { get; set; }

        ICollection<TYPE> Selection { get; set; }

        /// <summary>
        /// The overloads add first a SelectTypes mode and then an internalModification flag.
        /// </summary>
        void SetSelectedComponents(ICollection<TYPE> what);

        void SetSelectedComponents(ICollection<TYPE> what, SelectTypes type);

        void SetSelectedComponents(ICollection<TYPE> what, SelectTypes type, bool internalModification);

        ICollection<TYPE> GetSelected();

        bool GetComponentSelected(TYPE what);

        bool Toggle(TYPE what);
    }

    [Obfuscation(Exclude = true)]
    public enum SelectTypes
    {
        Normal,
        Add,
        Auto,
        Primary,
        Replace,
        Toggle,
        Remove,
        Invalid,
    }
}
