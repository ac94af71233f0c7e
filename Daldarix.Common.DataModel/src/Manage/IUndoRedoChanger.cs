using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Base;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Interface for changing properties of IChangeNotifier objects.  Typically, all
    /// the plumbing that happens beyond applying the change (like updating a data model's
    /// parent) is conveyed automatically by the object itself in the form of property-changed
    /// events.  This interface allows a property change to also instruct all plumbing that should
    /// occur upon telling the object to update itself for the new property value.  The primary value
    /// bringing all that plumbing code to one place is that the interface also allows REVERSING or
    /// UNDOING those changes to a converging state.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IUndoRedoChanger : IChanger
    {
        /// <summary>
        /// Perform a propery change without any additional overhead for operations such as undo
        /// or decorating the resulting plumbing code.
        /// </summary>
        /// <typeparam name="T">The object property's type.</typeparam>
        /// <param name="dataModel">The object whose property needs to be changed. </param>
        /// <param name="propertyName">The property's name.</param>
        /// <param name="newValue">The new value to set the property to.</param>
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType);

        /// <summary>
        /// Perform a propery change without any additional overhead for operations such as undo
        /// or decorating the resulting plumbing code. This exists to avoid possible type 
        /// safety issues at compile time when using this interface in binding etc.
        /// </summary>
        /// <typeparam name="T">The object property's type.</typeparam>
        /// <param name="dataModel">The object whose property needs to be changed. </param>
        /// <param name="propertyName">The property's name.</param>
        /// <param name="newValue">The new value to set the property to.</param>
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, string genericParameterName);

        /// <summary>
        /// Perform a propery change without any additional overhead for operations such as undo
        /// or decorating the resulting plumbing code.
        /// </summary>
        /// <typeparam name="T">The object property's type.</typeparam>
        /// <param name="dataModel">The object whose property needs to be changed. </param>
        /// <param name="propertyName">The property's name.</param>
        /// <param name="newValue">The new value to set the property to.</param>
        /// <param name="overrideChangeType">An overrride to the type of change performed.</param>
        void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType, string genericParameterName);
    }
}
