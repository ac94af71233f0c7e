/*
 * Routes change requests from views that see mapped data models back to the models those views
 * stand for. Before each call, any argument found among the values of the animation data
 * provider's Mapping is swapped for its key through ReverseDictionary. Property changes then go to
 * the animation changer, while reference edits and composite-command brackets go to the undo/redo
 * changer.
 */
using System.Linq;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;

namespace Daldarix.Common.DataModel.Manage
{
	/// <summary>
	/// Used to change the properties of data models in a pleasant way
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class AutoKeyframingChanger : IAutoKeyframingChanger
	{
		#region Data

		/// <summary>
		/// Receives every property change, after translation.
		/// </summary>
		private readonly IAnimationChanger animationChanger;
		private readonly IAnimationChanges animationChanges;
		/// <summary>
		/// Its Mapping links original data models, the keys, to the models the caller may hold, the
		/// values.
		/// </summary>
		private readonly IAnimationDataProvider animationDataProvider;
		/// <summary>
		/// Receives reference additions, insertions and removals, and opens and closes composite
		/// commands.
		/// </summary>
		private readonly IUndoRedoChanger undoRedoChanger;
		#endregion Data

		#region Constructors

		public AutoKeyframingChanger(IAnimationChanger animationChanger, IAnimationChanges animationChanges, IAnimationDataProvider animationDataProvider, IUndoRedoChanger undoRedoChanger)
		{
			this.animationChanger = animationChanger;
			this.animationChanges = animationChanges;
			this.animationDataProvider = animationDataProvider;
			this.undoRedoChanger = undoRedoChanger;
		}

		#endregion Constructors

		#region IChanger Members

		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue)
		{
			// A new value is translated only when it is a data model that appears as a mapped
			// value; any other value passes through unchanged. The double cast through object is
			// needed because the generic T cannot be cast straight to or from IBaseDataModel.
			if (newValue is IBaseDataModel && this.animationDataProvider.Mapping.Values.Contains((IBaseDataModel)newValue))
			{
				newValue = (T)(object)this.animationDataProvider.Mapping.ReverseDictionary[(IBaseDataModel)(object)newValue];
			}
			// The target model is translated the same way; a model absent from Mapping is used as
			// given.
			if (this.animationDataProvider.Mapping.Values.Contains(dataModel))
				dataModel = this.animationDataProvider.Mapping.ReverseDictionary[dataModel];
			animationChanger.ChangeProperty(dataModel, propertyName, newValue);
		}

		/// <summary>
		/// Referrer and reference are looked up separately, so either, both or neither may be
		/// replaced.
		/// </summary>
		public void AddReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			if (this.animationDataProvider.Mapping.Values.Contains(referrer))
				referrer = this.animationDataProvider.Mapping.ReverseDictionary[referrer];
			if (this.animationDataProvider.Mapping.Values.Contains(reference))
				reference = this.animationDataProvider.Mapping.ReverseDictionary[reference];
			undoRedoChanger.AddReference(referrer, propertyName, reference);
		}

		public void InsertReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, int index)
		{
			if (this.animationDataProvider.Mapping.Values.Contains(referrer))
				referrer = this.animationDataProvider.Mapping.ReverseDictionary[referrer];
			if (this.animationDataProvider.Mapping.Values.Contains(reference))
				reference = this.animationDataProvider.Mapping.ReverseDictionary[reference];
			undoRedoChanger.InsertReference(referrer, propertyName, reference, index);
		}

		/// <summary>
		/// Only the referrer is translated; the index is passed on unchanged and must match the
		/// list on the original model.
		/// </summary>
		public void RemoveReference(IBaseDataModel referrer, string propertyName, int index)
		{
			if (this.animationDataProvider.Mapping.Values.Contains(referrer))
				referrer = this.animationDataProvider.Mapping.ReverseDictionary[referrer];
			undoRedoChanger.RemoveReference(referrer, propertyName, index);
		}

		public void RemoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			if (this.animationDataProvider.Mapping.Values.Contains(referrer))
				referrer = this.animationDataProvider.Mapping.ReverseDictionary[referrer];
			if (this.animationDataProvider.Mapping.Values.Contains(reference))
				reference = this.animationDataProvider.Mapping.ReverseDictionary[reference];
			undoRedoChanger.RemoveReference(referrer, propertyName, reference);
		}

		public void MoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, IBaseDataModel dropTarget, ReorderType reorderType)
		{
			throw new System.NotImplementedException();
		}

		public void MoveReferenceAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, string propertyName, IBaseDataModel referentToBeMoved)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// The helper returned here must be handed back to EndCompositeCommand below, which passes
		/// it on to the same undo/redo changer.
		/// </summary>
		public Daldarix.Common.DataModel.Manage.ICompositeCommandHelper BeginCompositeCommand()
		{
			return undoRedoChanger.BeginCompositeCommand();
		}

		public void EndCompositeCommand(Daldarix.Common.DataModel.Manage.ICompositeCommandHelper compositeCommandHelper)
		{
			undoRedoChanger.EndCompositeCommand(compositeCommandHelper);
		}

		/// <summary>
		/// Returns false, while AnimationChanger returns true.
		/// </summary>
		public bool UseExactMatrixCompare()
		{
			return false;
		}
		#endregion IChanger Members
	}
}
