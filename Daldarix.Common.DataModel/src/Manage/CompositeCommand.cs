/*
 * Groups a run of undo/redo commands into one entry. A CompositeCommand owns its own UndoRedoStack
 * holding the inner commands, while its own Do and Undo only set or clear a CompositeState marker
 * and touch no data model. Two composites merge only when their inner stacks hold
 * ChangePropertyCommands in the same order and each pair accepts coalescing.
 * CompositeCommandHelper carries a nesting level and the command being built, and raises Disposing
 * from Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.DataModel.Manage
{
    class CompositeCommand : IUndoRedoCommand
    {
        /// <summary>
        /// Created with the command and never replaced; DumpDebugData and ToString report through
        /// it.
        /// </summary>
        readonly UndoRedoStack undoRedoStack = new UndoRedoStack();

        CompositeState state;
        public UndoRedoStack UndoRedoStack
        {
            get { return undoRedoStack; }
        }
        public IUndoRedoState State
        {
            get { return state; }
        }
        /// <summary>
        /// Only marks the composite as done; the inner commands are not replayed here.
        /// </summary>
        public void Do()
        {
            state = new CompositeState();
        }

        public void Undo()
        {
            state = null;
        }
        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares this same UndoRedoStack instance and the
        /// same state object.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Matches the lists position by position: equal lengths, both entries
        /// ChangePropertyCommands, and each entry accepting its counterpart. Two empty lists pass.
        /// For example [A.X, B.Y] against [A.X, B.Y] coalesces, but against [B.Y, A.X] it fails at
        /// index 0 because the data models differ.
        /// </summary>
        private static bool CanCoalesce(IList<IUndoRedoCommand> these, IList<IUndoRedoCommand> those)
        {
            if (these.Count != those.Count)
                return false;

            for (int i = 0; i < these.Count; i++)
            {
                if (!(these[i] is ChangePropertyCommand))
                    return false;
                if (!(those[i] is ChangePropertyCommand))
                    return false;
                // ChangePropertyCommands don't permit coalescing of commands changing different properties or different objects
                if (!these[i].CanCoalesce(those[i]))
                    return false;
            }

            return true;
        }

        public bool CanCoalesce(IUndoRedoCommand nextCommand)
        {
            var next = nextCommand as CompositeCommand;
            if (next == null)
                return false;

            // A stack that holds both undo and redo commands is refused; either side alone may be
            // non-empty.
            if (undoRedoStack.UndoCommands.Count() != 0 && undoRedoStack.RedoCommands.Count() != 0)
                return false;
            if (next.UndoRedoStack.UndoCommands.Count() != 0 && next.UndoRedoStack.RedoCommands.Count() != 0)
                return false;
            if (!CanCoalesce(undoRedoStack.UndoCommands.ToList(), next.UndoRedoStack.UndoCommands.ToList()))
                return false;
            if (!CanCoalesce(undoRedoStack.RedoCommands.ToList(), next.UndoRedoStack.RedoCommands.ToList()))
                return false;

            return true;
        }

        public void DumpDebugData(string prefix)
        {
            undoRedoStack.DumpDebugData(prefix + "  ");
        }
        #region Overrides
        public override string ToString()
        {
            if (state != null)
                return string.Format("CompositeCommand {0} [state: {1}]", undoRedoStack, state);
            return string.Format("CompositeCommand {0}", undoRedoStack);
        }

        /// <summary>
        /// Looks only at undo commands, recursing into nested composites: any non-composite command
        /// at any depth gives true, while composites whose stacks hold nothing count as empty.
        /// </summary>
        public bool HasAnyCommands()
        {
            foreach (var c in this.undoRedoStack.UndoCommands)
            {
                if (c is CompositeCommand)
                {
                    if (((CompositeCommand)c).HasAnyCommands())
                        return true;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

    public sealed class CompositeCommandHelper : ICompositeCommandHelper, IDisposable
    {
        public event EventHandler<EventArgs> Disposing;
        public int Level { get; private set; }

        public bool MakeNotUndoable
        {
            get { return false; }
            set { }
        }

        public CompositeCommandHelper(int level)
        {
            Level = level;
        }

        public IUndoRedoCommand TheCommand { get; set; }

        public void Dispose()
        {
            if (Disposing != null)
            {
                Disposing(this, EventArgs.Empty);
            }
        }
    }
    public class CompositeState : IUndoRedoState
    {
        public override string ToString()
        {
            return string.Format("CompositeState");
        }
    }
}
