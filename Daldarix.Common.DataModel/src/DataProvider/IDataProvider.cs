/*
 * Exposes the current project data model and a PropertyChanged event; the undo/redo and animation
 * providers extend it.
 */
namespace Daldarix.Common.DataModel.DataProvider
{
    using System.ComponentModel;
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.ViewModels;

    [Obfuscation(Exclude = true)]
    public interface IDataProvider : INotifyPropertyChanged
    {
        IProjectDataModel Project { get; }
    }
}
