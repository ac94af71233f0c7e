using System;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Project;

namespace Daldarix.Common.DataModel.Manage
{
	/// <summary>
	/// Undo/redo manager for video texture links that accepts only single commands. Add and remove
	/// run as their own undo steps.
	/// </summary>
	public class VideoTextureRefManager : UndoRedoManager
	{
		/// <summary>
		/// Used to navigate the hierarchy to find all of the parent data models of the asset
		/// </summary>
		private readonly IUndoRedoDataProvider undoRedoDataProvider;

		/// <summary>
		/// Used to tell the UI that the model was changed
		/// </summary>
		private readonly IUndoRedoChanges undoRedoChanges;

		public VideoTextureRefManager(IUndoRedoDataProvider undoRedoDataProvider, IUndoRedoChanges undoRedoChanges) :
			base(undoRedoDataProvider, undoRedoChanges)
		{
			this.undoRedoChanges = undoRedoChanges;
			this.undoRedoDataProvider = undoRedoDataProvider;
		}

		public override void AddReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			// GetProperty returns null for an unknown name, and that null is passed to the command
			// unchecked.
			var propertyInfo = referrer.GetType().GetProperty(propertyName);
			var command = new AddReferenceCommand(undoRedoChanges, referrer, propertyInfo, reference);

			Do(command);
		}

		public override void RemoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			var propertyInfo = referrer.GetType().GetProperty(propertyName);
			var command = new RemoveReferenceByReferentCommand(undoRedoChanges, referrer, propertyInfo, reference);
			Do(command);
		}

		public override void Do(IUndoRedoCommand command)
		{
			// Composite commands are refused here, so grouped edits cannot be pushed through this
			// manager.
			if (command is CompositeCommand)
				throw new Exception();

			DoCommand(command);
		}
	}
}
