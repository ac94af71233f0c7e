/*
 * Keeps two command stacks, one for undo and one for redo. Pushing a new command clears redo, and
 * undoing or redoing moves the top command from one stack onto the other. Members that change the
 * stacks lock SyncRoot, while the Can and Peek checks read without it.
 */
namespace Daldarix.Common.DataModel.Manage
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Daldarix.Common.DataModel.DataModels;

    /// <summary>
    /// Maintains two stacks:
    /// undo stack - keeps unexecuted undo commands
    /// redo stack - keeps undone commands to support redo operations
    /// </summary>
    public class UndoRedoStack
    {
        private readonly Stack<IUndoRedoCommand> undoStack = new Stack<IUndoRedoCommand>();
        private readonly Stack<IUndoRedoCommand> redoStack = new Stack<IUndoRedoCommand>();

        public UndoRedoStack()
        {
            this.SyncRoot = new object();
        }

        /// <summary>
        /// A caller can hold this lock across a check and a pop, because Monitor locks are
        /// reentrant on the same thread.
        /// </summary>
        public object SyncRoot { get; set; }

        public int UndoCount
        {
            get { return this.undoStack.Count; }
        }

        public int RedoCount
        {
            get { return this.redoStack.Count; }
        }

        public void Reset()
        {
            lock (this.SyncRoot)
            {
                this.undoStack.Clear();
                this.redoStack.Clear();
            }
        }

        public IEnumerable<IUndoRedoCommand> UndoCommands
        {
            get { return this.undoStack; }
        }

        public IEnumerable<IUndoRedoCommand> RedoCommands
        {
            get { return this.redoStack; }
        }

        /// <summary>
        /// A new command makes the undone history stale. For example, with undo [A, B], undoing B
        /// and then pushing C leaves undo [A, C] and redo empty.
        /// </summary>
        public void PushUndoClearRedo(IUndoRedoCommand command)
        {
            lock (this.SyncRoot)
            {
                this.undoStack.Push(command);
                this.redoStack.Clear();
            }
        }

        public IUndoRedoCommand PopUndoPushRedo()
        {
            lock (this.SyncRoot)
            {
                IUndoRedoCommand command = this.undoStack.Pop();
                this.redoStack.Push(command);
                return command;
            }
        }


        public IUndoRedoCommand PopRedoPushUndo()
        {
            lock (this.SyncRoot)
            {
                IUndoRedoCommand command = this.redoStack.Pop();
                this.undoStack.Push(command);
                return command;
            }
        }

        /// <summary>
        /// Drops the top undo entry without moving it to redo, so it leaves the history entirely.
        /// </summary>
        public IUndoRedoCommand PopUndo()
        {
            lock (this.SyncRoot)
            {
                return this.undoStack.Pop();
            }
        }

        public bool CanPopUndo()
        {
            int count = this.undoStack.Count;
            return count > 0;
        }

        public bool CanPopRedo()
        {
            int count = this.redoStack.Count;
            return count > 0;
        }

        public IUndoRedoCommand PeekUndo()
        {
            return this.undoStack.Peek();
        }

        public IUndoRedoCommand PeekRedo()
        {
            return this.redoStack.Peek();
        }

        /// <summary>
        /// The Stack constructor pushes items in enumeration order, which is top first, so the copy
        /// is reversed. Redo with top X over Y comes back with Y on top.
        /// </summary>
        public Stack<IUndoRedoCommand> GetRedoStack()
        {
            return new Stack<IUndoRedoCommand>(this.redoStack);
        }

        /// <summary>
        /// Pushing in newStack's enumeration order reverses it again, so passing in a copy from
        /// GetRedoStack restores the original order.
        /// </summary>
        public void SetRedoStack(Stack<IUndoRedoCommand> newStack)
        {
            redoStack.Clear();
            foreach (var item in newStack)
            {
                redoStack.Push(item);
            }
        }

        /// <summary>
        /// ToArray puts the top at index 0, so walking backwards prints the oldest command first,
        /// indented two spaces past prefix.
        /// </summary>
        public void DumpDebugData(String prefix)
        {
            IUndoRedoCommand[] undoCommands = this.undoStack.ToArray();
            for (int i = undoCommands.Length - 1; i >= 0; i--)
            {
                undoCommands[i].DumpDebugData(prefix + "  ");
            }
        }
	}
}
