/*
 * Event-argument types for undo/redo notifications: one carries the command concerned, the other
 * the new value of a flag.
 */
using System;

namespace Daldarix.Common.DataModel.Manage
{
    public class UndoRedoCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Built with the private constructor, so its Command is null.
        /// </summary>
        public static readonly UndoRedoCommandEventArgs Empty = new UndoRedoCommandEventArgs();

        public IUndoRedoCommand Command { get; }

        public UndoRedoCommandEventArgs(IUndoRedoCommand command)
        {
            Command = command;
        }

        private UndoRedoCommandEventArgs()
        {
        }
    }

    public class UndoRedoModifiedEventArgs : EventArgs
    {
        public bool NewValue { get; private set; }

        public UndoRedoModifiedEventArgs(bool newValue)
        {
            NewValue = newValue;
        }
    }
}
