namespace Daldarix.Common.DataModel.Manage
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;

	using Daldarix.Common.Base;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.DataProvider;

	/// <summary>
	/// Provides undo/redo, change-notification and logging functionality.
	/// </summary>
	public class UndoRedoManager : IUndoRedoManager, IUndoRedoChanger, IChanger
	{
		private readonly IUndoRedoDataProvider undoRedoDataProvider;
		private readonly IUndoRedoChanges undoRedoChanges;

		private readonly UndoRedoStack undoRedoStack = new UndoRedoStack();

		private int modificationsSinceSave;
		private int compositeCommandLevel;
		private CompositeCommand currentCompositeCommand;
		private bool isModified;
		private ChangeType? overrideChangeType = null;

		public event EventHandler<EventArgs> Resetted;
		public event EventHandler<UndoRedoCommandEventArgs> CommandDone;
		public event EventHandler<UndoRedoCommandEventArgs> CommandUndone;
		public event EventHandler<UndoRedoModifiedEventArgs> IsModifiedChanged;
		
		public UndoRedoManager(IUndoRedoDataProvider undoRedoDataProvider, IUndoRedoChanges undoRedoChanges)
		{
			this.undoRedoDataProvider = undoRedoDataProvider;
			this.undoRedoChanges = undoRedoChanges;
		}

		/// <summary>
		/// Resets the manager to the same state as when it was first created.
		/// Eg: Clears the undo and redo stacks.
		/// Does NOT de-provision or de-listen from the current document
		/// If the document is currently dirty, it remains dirty after the reset.
		/// </summary>
		public void Reset()
		{
			// Parking a nonzero count at half of int.MaxValue keeps the document dirty, because
			// undoing the remaining history can never bring the count back to zero, and it leaves
			// room to count in either direction without overflow.
			if (this.modificationsSinceSave != 0)
				// Need to be able to assure that if we're dirty, we remain dirty
				this.modificationsSinceSave = int.MaxValue / 2;

			this.undoRedoStack.Reset();
			this.currentCompositeCommand = null;
			this.compositeCommandLevel = 0;

			if (this.Resetted != null)
				this.Resetted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Indicates whether the manager has been modified since it was last saved and/or loaded and/or reset.
		/// </summary>
		public bool IsModified
		{
			get
			{
				// The dirty flag is recomputed on every read, so the cached field only serves the
				// setter's comparison and can lag behind the counter.
				this.isModified = this.modificationsSinceSave != 0;
				return this.isModified;
			}

			set
			{
				if (this.isModified == value)
					return;

				this.isModified = value;

				// if IsModified is true, this.modificationsSinceSave is > 0, if it's false it's 0
				this.modificationsSinceSave = this.isModified ? int.MaxValue / 2 : 0;
				// The event is raised only when the cached flag actually flips through this
				// setter.
				this.OnIsModifiedChanged(this.IsModified);
			}
		}

		private void OnIsModifiedChanged(bool newValue)
		{
			if (this.IsModifiedChanged != null)
				this.IsModifiedChanged(this, new UndoRedoModifiedEventArgs(newValue));
		}

		/// <summary>
		/// Executes a command and notifies handlers.
		/// </summary>
		/// <param name="command">Must be an instance of IUndoRedoCommand interface</param>
		protected void DoCommand(IUndoRedoCommand command)
		{
			command.Do();

			if (this.CommandDone != null)
				this.CommandDone(this, new UndoRedoCommandEventArgs(command));
		}

		private void UndoCommand(IUndoRedoCommand command)
		{
			command.Undo();

			if (this.CommandUndone != null)
				this.CommandUndone(this, new UndoRedoCommandEventArgs(command));
		}

		public virtual void Do(IUndoRedoCommand command)
		{
			// A composite is opened only through BeginCompositeCommand; a composite passed in here
			// would sit outside the nesting level count.
			if (command is CompositeCommand) // Composite Commands can't be nested
				throw new Exception();

			// Inside an open composite the command joins the composite's own stack, and the
			// modification count is not touched because the composite was counted once when it was
			// begun.
			if (this.currentCompositeCommand != null)
			{
				this.currentCompositeCommand.UndoRedoStack.PushUndoClearRedo(command);
				this.DoCommand(command);
				return;
			}

			this.undoRedoStack.PushUndoClearRedo(command);
			this.DoCommand(command);
			
			// One increment per top-level entry, matched by one decrement when that entry is
			// undone, so returning to the save point gives zero.
			this.modificationsSinceSave++;
			this.OnIsModifiedChanged(this.IsModified);
		}

		public void UndoCompositeCommand(IUndoRedoCommand cmd)
		{
			if (cmd is CompositeCommand)
			{
				CompositeCommand compCmd = (CompositeCommand)cmd;
				while (compCmd.UndoRedoStack.CanPopUndo())
				{
					var command = compCmd.UndoRedoStack.PopUndoPushRedo();
					UndoCommand(command);
				}
				// A composite counts as one modification, however many commands it holds.
				modificationsSinceSave--;

				IUndoRedoCommand currentCmd = null;
				List<IUndoRedoCommand> retainedCommands = new List<IUndoRedoCommand>();
				lock (undoRedoStack.SyncRoot)
				{
					// Every entry is drained so the matching one can be dropped; entries are
					// matched by hash code only, so any other entry with the same hash is dropped
					// as well.
					while (undoRedoStack.CanPopUndo())
					{
						currentCmd = undoRedoStack.PopUndoPushRedo();
						if (currentCmd.GetHashCode() != cmd.GetHashCode())
						{
							retainedCommands.Add(currentCmd);
						}
					}

					// Reset also empties the redo stack that the drain filled, so the commands
					// undone here cannot be redone.
					undoRedoStack.Reset();
					// The drained list runs newest first, so pushing it back from the end restores
					// the original order.
					for (int i = retainedCommands.Count - 1; i >= 0; i--) { 
						undoRedoStack.PushUndoClearRedo(retainedCommands[i]);
					}
				}
			}

		}

		/// <summary>
		/// Undos the last command on the command stack, and moves it to the "redo" stack.
		/// Does not combine it with the commands preceeding it.
		/// </summary>
		public void UndoSingle()
		{
			this.Undo(false);
		}

		/// <summary>
		/// Undos the last command on the command stack, and moves it to the "redo" stack.
		/// Will automatically combine the most-recent command with the ones preceeding it if those commands can be coalesced.
		/// </summary>
		public void Undo()
		{
			this.Undo(true);
		}

		private void Undo(bool coallesce)
		{
			// A composite being built sits on the undo stack, and undoing it from inside would
			// split its commands from the level counter.
			if (this.currentCompositeCommand != null)
				throw new ApplicationException("Undo while inside a composite command not currently supported");
			
			if (!this.undoRedoStack.CanPopUndo())
				throw new ApplicationException("Nothing to undo");

			IUndoRedoCommand firstCommand = this.undoRedoStack.PopUndoPushRedo();
			List<IUndoRedoCommand> coallesceGroup = new List<IUndoRedoCommand>();
			coallesceGroup.Add(firstCommand);
			// Coalescing compares each newly taken entry with the next one below it, so a run is
			// collected as long as neighbours agree; with coallesce false only one entry is
			// undone.
			while (this.undoRedoStack.CanPopUndo() && coallesce && coallesceGroup.Last().CanCoalesce(this.undoRedoStack.PeekUndo()))
				coallesceGroup.Add(this.undoRedoStack.PopUndoPushRedo());
			
			foreach (IUndoRedoCommand command in coallesceGroup)
			{
				if (command is CompositeCommand)
				{
					CompositeCommand compCmd = (CompositeCommand)command;
					// The inner commands are undone newest first, and each moves to the
					// composite's own redo stack so a later Redo can replay them in the original
					// order.
					while (compCmd.UndoRedoStack.CanPopUndo())
					{
						var cmd = compCmd.UndoRedoStack.PopUndoPushRedo();
						this.UndoCommand(cmd);
					}
					this.modificationsSinceSave--;
				}
				else
				{
					this.UndoCommand(command);
					this.modificationsSinceSave--;
				}
			}

			this.OnIsModifiedChanged(this.IsModified);
		}
		
		/// <summary>
		/// Redos the last command on the redo stack, and moves it to the "undo" stack.
		/// </summary>
		public void Redo()
		{
			if (this.currentCompositeCommand != null)
				throw new ApplicationException("Redo while inside a composite command not currently supported");
			
			if (!this.undoRedoStack.CanPopRedo())
				throw new ApplicationException("Nothing to redo");
			
			IUndoRedoCommand firstCommand = this.undoRedoStack.PopRedoPushUndo();
			List<IUndoRedoCommand> coallesceGroup = new List<IUndoRedoCommand>();
			coallesceGroup.Add(firstCommand);
			
			// Redo always coalesces, with no single-step variant to match UndoSingle.
			while (this.undoRedoStack.CanPopRedo() && coallesceGroup.Last().CanCoalesce(this.undoRedoStack.PeekRedo()))
				coallesceGroup.Add(this.undoRedoStack.PopRedoPushUndo());
			
			foreach (IUndoRedoCommand command in coallesceGroup)
			{
				if (command is CompositeCommand)
				{
					CompositeCommand compCmd = (CompositeCommand)command;
					// The inner commands come off the composite's redo stack in their original
					// order, the reverse of the order Undo used.
					while (compCmd.UndoRedoStack.CanPopRedo())
					{
						var cmd = compCmd.UndoRedoStack.PopRedoPushUndo();
						this.DoCommand(cmd);
					}
					this.modificationsSinceSave++;
				}
				else
				{
					this.DoCommand(command);
					this.modificationsSinceSave++;
				}
			}

			this.OnIsModifiedChanged(this.IsModified);
		}
		
		/// <summary> Returns true if we can call undo() </summary>
		public bool CanUndo()
		{
			if (this.currentCompositeCommand != null)
				return false;

			return this.undoRedoStack.CanPopUndo();
		}
		
		/// <summary> Returns true if we can call redo() </summary>
		public bool CanRedo()
		{
			if (this.currentCompositeCommand != null)
				return false;

			return this.undoRedoStack.CanPopRedo();
		}

		public ICompositeCommandHelper BeginCompositeCommand()
		{
			// Nested begins share one composite; only the outermost creates it, pushes it onto the
			// undo stack and counts it as one modification.
			this.compositeCommandLevel++;
			if (this.compositeCommandLevel == 1)
			{
				this.currentCompositeCommand = new CompositeCommand();
				this.undoRedoStack.PushUndoClearRedo(this.currentCompositeCommand);
				// The composite is done as soon as it is pushed, before any of its commands are
				// added.
				this.currentCompositeCommand.Do();
				this.modificationsSinceSave++;
				this.OnIsModifiedChanged(this.IsModified);
			}

			// The helper records the level at which it was opened so that EndCompositeCommand can
			// reject helpers closed out of order.
			CompositeCommandHelper helper = new CompositeCommandHelper(this.compositeCommandLevel);
			helper.TheCommand = this.currentCompositeCommand;
			// Disposing the helper closes this level, which lets a using block end the composite
			// even if an exception is thrown.
			helper.Disposing += (sender, args) => this.EndCompositeCommand(helper);

			return helper;
		}

		public void EndCompositeCommand(ICompositeCommandHelper compositeCommandHelper)
		{
			if (this.currentCompositeCommand == null || this.compositeCommandLevel == 0)
				throw new ApplicationException("No current CompositeCommand");

			// Helpers have to be closed innermost first; closing an outer one while an inner one
			// is still open throws.
			if (compositeCommandHelper.Level != this.compositeCommandLevel)
				throw new ApplicationException("CompositeCommand stack has become unbalanced");

			this.compositeCommandLevel--;
			if (this.compositeCommandLevel == 0)
			{
				// An empty composite is taken back off the undo stack, but the modification
				// counted in BeginCompositeCommand is not reversed, so the document stays dirty.
				if (!this.currentCompositeCommand.HasAnyCommands())
					this.undoRedoStack.PopUndo();

				this.currentCompositeCommand = null;
			}
		}

		/// <summary>
		/// Use this when you need to set a property on an object, and it needs to record the change and fire the ObjectChanged event
		/// </summary>
		/// <param name="dataModel">The dataModel the property is changing on (eg: model, part, group, layer, setup)</param>
		/// <param name="propertyName">The name of the property</param>
		/// <param name="newValue">The new value of the property</param>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType, string genericParameterName)
		{
			// The override is stored on the manager and cleared once the command has taken it, so
			// later calls that take no override pass none.
			this.overrideChangeType = overrideChangeType;
			ChangeProperty(dataModel, propertyName, newValue, genericParameterName);
		}
		/// <summary>
		/// Use this when you need to set a property on an object, and it needs to record the change and fire the ObjectChanged event
		/// </summary>
		/// <param name="dataModel">The dataModel the property is changing on (eg: model, part, group, layer, setup)</param>
		/// <param name="propertyName">The name of the property</param>
		/// <param name="newValue">The new value of the property</param>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType)
		{
			this.overrideChangeType = overrideChangeType;
			ChangeProperty(dataModel, propertyName, newValue, String.Empty);
		}
		/// <summary>
		/// Use this when you need to set a property on an object, and it needs to record the change and fire the ObjectChanged event
		/// </summary>
		/// <param name="dataModel">The dataModel the property is changing on (eg: model, part, group, layer, setup)</param>
		/// <param name="propertyName">The name of the property</param>
		/// <param name="newValue">The new value of the property</param>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue)
		{
			ChangeProperty(dataModel, propertyName, newValue, String.Empty);
		}

		/// <summary>
		/// Use this when you need to set a property on an object, and it needs to record the change and fire the ObjectChanged event
		/// </summary>
		/// <param name="dataModel">The dataModel the property is changing on (eg: model, part, group, layer, setup)</param>
		/// <param name="propertyName">The name of the property</param>
		/// <param name="newValue">The new value of the property</param>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, string genericParameterName)
		{
			// Every change is wrapped in a composite so that one call, plus anything the command's
			// own changes trigger, is undone as a single step.
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				// GetProperty returns null when the name does not match a public property, and
				// that null is passed on to the command unchecked.
				PropertyInfo prop = dataModel.GetType().GetProperty(propertyName);
				ChangePropertyCommand cmd = new ChangePropertyCommand(this.undoRedoChanges, dataModel, prop, newValue, overrideChangeType, genericParameterName);
				this.overrideChangeType = null;
				this.Do(cmd);
			}
		}

		public virtual void AddReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				PropertyInfo prop = referrer.GetType().GetProperty(propertyName);
				AddReferenceCommand cmd = new AddReferenceCommand(this.undoRedoChanges, referrer, prop, reference);
				this.Do(cmd);
			}
		}

		public void InsertReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, int index)
		{
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				PropertyInfo prop = referrer.GetType().GetProperty(propertyName);
				InsertReferenceCommand cmd = new InsertReferenceCommand(this.undoRedoChanges, referrer, prop, reference, index);
				this.Do(cmd);
			}
		}

		public void MoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, IBaseDataModel dropTarget, ReorderType reorderType)
		{
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				PropertyInfo destinationProp = referrer.GetType().GetProperty(propertyName);

                MoveReferenceCommand cmd = new MoveReferenceCommand(this.undoRedoChanges, referrer, destinationProp, reference, dropTarget, reorderType);
				this.Do(cmd);
			}
		}

        public void MoveReferenceAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, string propertyName, IBaseDataModel referentToBeMoved)
		{
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				PropertyInfo destinationProp = destinationReferrer.GetType().GetProperty(propertyName);
				// The same property name is looked up on both referrers, so source and destination
				// have to expose the list under one name.
				PropertyInfo sourceProp = sourceReferrer.GetType().GetProperty(propertyName);

                MoveReferenceCommand cmd = new MoveReferenceCommand(this.undoRedoChanges, destinationReferrer, sourceReferrer, destinationProp, sourceProp, referentToBeMoved);
				this.Do(cmd);
			}
		}

		public void RemoveReference(IBaseDataModel referrer, string propertyName, int index)
		{
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				PropertyInfo prop = referrer.GetType().GetProperty(propertyName);
				RemoveReferenceByIndexCommand cmd = new RemoveReferenceByIndexCommand(this.undoRedoChanges, referrer, prop, index);
				this.Do(cmd);
			}
		}

		public virtual void RemoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			using (ICompositeCommandHelper compCmd = this.BeginCompositeCommand())
			{
				PropertyInfo prop = referrer.GetType().GetProperty(propertyName);
				RemoveReferenceByReferentCommand cmd = new RemoveReferenceByReferentCommand(this.undoRedoChanges, referrer, prop, reference);
				this.Do(cmd);
			}
		}
        
        public void DumpDebugData()
		{
			this.undoRedoStack.DumpDebugData("");
		}


        public bool UseExactMatrixCompare()
        {
          return false;
        }
		

	} // class
} // Namespace
