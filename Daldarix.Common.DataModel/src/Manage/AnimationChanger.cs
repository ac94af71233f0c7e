using System;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Project;

namespace Daldarix.Common.DataModel.Manage
{
	/// <summary>
	/// Used to change the properties of data models in a pleasant way
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class AnimationChanger : IAnimationChanger
	{
		/// <summary>
		/// Used to build paths to the parent data model
		/// </summary>
		private readonly IAnimationDataProvider animationDataProvider;

		private readonly IAnimationChanges animationChanges;
		private readonly IUndoRedoManager undoRedoManager;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="animationDataProvider">Used to navigate up the hierarchy</param>
		/// <param name="undoRedoManager">Used to manage the undo redo stack</param>
		/// <param name="animationChanges">Used to fire off the events</param>
		public AnimationChanger(IAnimationDataProvider animationDataProvider, IAnimationChanges animationChanges, IUndoRedoManager undoRedoManager) 
		{
			this.animationDataProvider = animationDataProvider;
			this.animationChanges = animationChanges;
			this.undoRedoManager = undoRedoManager;
		}

		/// <summary>
		/// Change the property without undo
		/// </summary>
		/// <typeparam name="T">Generic arg</typeparam>
		/// <param name="dataModel">Animation DataModel</param>
		/// <param name="propertyName">Name of the property to change</param>
		/// <param name="newValue">New value of the property.</param>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue)
		{
			// Both the edited model and any model-typed new value must pass the ownership check
			// against the animation provider before a command is built.
			dataModel.VerifyOwnership(animationDataProvider);

			if (newValue is IBaseDataModel)
				((IBaseDataModel)newValue).VerifyOwnership(animationDataProvider);

			PropertyInfo propertyInfo = dataModel.GetType().GetProperty(propertyName);

			var command = new ChangePropertyCommand(animationChanges, dataModel, propertyInfo, newValue);
			// The command runs straight away and is never put on the undo stack, so the change
			// cannot be undone.
			command.Do();
		}
	
		/// <summary>
		/// The enableUndo argument is not read. This overload always records the change through the
		/// undo manager.
		/// </summary>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, bool enableUndo)
		{
			dataModel.VerifyOwnership(animationDataProvider);

			if (newValue is IBaseDataModel)
				((IBaseDataModel)newValue).VerifyOwnership(animationDataProvider);

			// The change is wrapped in a composite on the undo manager, so it becomes one undo
			// step.
			using (this.BeginUndoCompositeCommand())
			{
				var propertyInfo = dataModel.GetType().GetProperty(propertyName);
				var command = new ChangePropertyCommand(animationChanges, dataModel, propertyInfo, newValue);
				undoRedoManager.Do(command);
			}
		}

		public void AddReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			// Reference edits are refused, so only property changes are allowed on animation data.
			throw new NotSupportedException();
		}

		public void InsertReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, int index)
		{
			throw new NotSupportedException();
		}

		public void RemoveReference(IBaseDataModel referrer, string propertyName, int index)
		{
			throw new NotSupportedException();
		}

		public void RemoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel referent)
		{
			throw new NotSupportedException();
		}

		public void MoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, IBaseDataModel dropTarget, ReorderType reorderType)
		{
			throw new NotImplementedException();
		}

		public void MoveReferenceAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, string propertyName, IBaseDataModel referentToBeMoved)
		{
			throw new NotImplementedException();
		}

		public ICompositeCommandHelper BeginCompositeCommand()
		{
			// This helper is not tied to the undo manager. Only the private
			// BeginUndoCompositeCommand groups undo steps.
			return new CompositeCommandHelper(1);
		}

		private ICompositeCommandHelper BeginUndoCompositeCommand()
		{
			return this.undoRedoManager.BeginCompositeCommand();
		}

		public void EndCompositeCommand(ICompositeCommandHelper compositeCommandHelper)
		{
		}

		/// <summary>
		/// Clears the internals (current parent) 
		/// </summary>
		public void Reset()
		{
			throw new NotImplementedException();
		}
		public bool UseExactMatrixCompare()
		{
			// Returns true, where AutoKeyframingChanger returns false. Callers use this to choose
			// how matrix values are compared.
			return true;
		}
	}
}
