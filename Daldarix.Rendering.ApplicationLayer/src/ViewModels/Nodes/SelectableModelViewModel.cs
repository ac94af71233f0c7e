/*
 * Wraps a model view model so it can be selected and flagged for turntable, taking its Id from the
 * model's data Guid and its Name from the model. The constructor subscribes to the model's
 * property changes, and only Name changes are passed on to RaisePropertyChanged.
 */
using System;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
	public class SelectableModelViewModel : BaseViewModel, Daldarix.Common.Base.Types.Interfaces.ISelectable
	{
		private bool isSelected;
		private bool isTurntableApplied;


		// Public Properties
		public System.Guid Id { get; private set; }
		/// <summary>
		/// Returns early on an unchanged value, so a notification is raised only on a real change.
		/// </summary>
		public bool IsSelected { get => isSelected; set { if (isSelected == value) return; else isSelected = value; RaiseThisPropertyChanged("IsSelected"); } }
		public bool IsTurntableApplied { get => isTurntableApplied; set { if (isTurntableApplied == value) return; else isTurntableApplied = value; RaiseThisPropertyChanged("IsTurntableApplied"); } }
		public string Name { get => Model is null ? string.Empty : Model.Name; }
		public ModelViewModel Model { get; private set; }


		// Constructor
		public SelectableModelViewModel(ModelViewModel model)
		{
			Model = model;
			// The model and its DataModel must be non-null here, or construction throws.
			Id = model.DataModel.Guid;
			model.PropertyChanged += OnModelPropertyChanged;
		}

		private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Name") RaisePropertyChanged("Name");
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
