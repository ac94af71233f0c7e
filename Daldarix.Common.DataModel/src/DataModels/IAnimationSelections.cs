using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Interfaces.Selection;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// The selection in animation terms; writes go to the project selection.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAnimationSelections : IEnumerable<IBaseDataModel>
    {
        event EventHandler<SelectionEventArgs<IBaseDataModel>> SelectionChanged;

        HashSet<IBaseDataModel> Selection { get; }

        void SetSelection(IEnumerable<IBaseDataModel> selectionItems);

        void SetSelection(IBaseDataModel selectionItem);
    }
}
