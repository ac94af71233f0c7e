namespace Daldarix.Common.DataModel.Selections
{
    using System.Collections.Generic;
    using System.Reflection;

    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Selection;

    /// <summary>
    /// The document's selection of data models, enumerable in selection order.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IProjectSelection : ISelection<IBaseDataModel>, IEnumerable<IBaseDataModel>
    {
        void SelectOnly(IBaseDataModel baseNode);

        void Select(List<IBaseDataModel> areapick);
    }
}
