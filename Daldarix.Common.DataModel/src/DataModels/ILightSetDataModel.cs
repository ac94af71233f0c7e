/*
 * Groups lights into a set, a base data model cloneable with GUIDs whose only member is its
 * collection of light data models.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    #region using

    using System.Reflection;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.DataModel.Base;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface ILightSetDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IObservableEnumerable<ILightDataModel> Lights { get; }
    }
}
