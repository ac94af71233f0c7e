using System;
using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Provides the ability to undo and redo user commands entered into 
    /// a document or project.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IUndoRedoManager : IUndoRedoChanger
    {
        #region Events

        /// <summary>
        /// Raised after Reset clears the undo state.
        /// </summary>
        event EventHandler<EventArgs> Resetted;
        event EventHandler<UndoRedoCommandEventArgs> CommandDone;
        event EventHandler<UndoRedoCommandEventArgs> CommandUndone;
        /// <summary>
        /// Raised when IsModified flips, so dirty markers can follow saves and undos.
        /// </summary>
        event EventHandler<UndoRedoModifiedEventArgs> IsModifiedChanged;

        #endregion Events

        #region Fields

        /// <summary>
        /// Gets if there is something to undo.
        /// </summary>
        bool IsModified { get; set; }

        #endregion Fields

        #region Methods

        /// <summary>
        /// Reset any stateful data
        /// </summary>
        void Reset();

        /// <summary>
        /// Commits the specified command as if the user performed it.
        /// </summary>
        /// <param name="command">Command to commit.</param>
        void Do(IUndoRedoCommand command);

        /// <summary>
        /// Undoes all the sub-commands of a specified compound command.
        /// </summary>
        /// <param name="command">A compound, or composite command to be undone.</param>
        void UndoCompositeCommand(IUndoRedoCommand command);

        /// <summary>
        /// Undo all commands back to a composit command
        /// </summary>
        void Undo();

        /// <summary>
        /// Reverses the last committed command such that of its effects are 
        /// undone.
        /// </summary>
        void UndoSingle();

        /// <summary>
        /// Reverses an undone command such that the document or scene or project
        /// remains in a state after having the command applied to it.
        /// </summary>
        void Redo();

        /// <summary>
        /// Gets whether there are commands in the undo stack.
        /// </summary>
        /// <returns>True if commands remain in the undo stack. False if not.</returns>
        bool CanUndo();

        /// <summary>
        /// Gets whether there are commands in the redo stack.
        /// </summary>
        /// <returns>True if commands remain in the redo stack. False if not.</returns>
        bool CanRedo();

        /// <summary>
        /// Prints all the command types in the UndoBuffer
        /// </summary>
        void DumpDebugData();

        #endregion Methods
    }
}
