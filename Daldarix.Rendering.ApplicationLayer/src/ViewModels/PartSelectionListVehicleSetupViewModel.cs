/*
 * View model for one list of parts in a physics vehicle setup, which can mirror its selected part
 * into the main document's selection. Adding takes the document's current selection and keeps only
 * the parts the vehicle setup accepts for this list. Those parts are moved here from the
 * DuplicateContainer list when one is set. Changing the selection refreshes RemoveButtonEnabled,
 * which reads the joint type of the selected part's parent.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Project.Base;
using Daldarix.Presentation.BasicControls;
using System.Collections.Generic;
using System.Windows.Input;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class PartSelectionListVehicleSetupViewModel : BaseViewModel
    {
        private readonly IMainDocumentController _mainDocumentController;
        private readonly PhysicsVehicleSetupViewModel _physicsVehicleSetupViewModel;
        private IPartViewModel _selectedPartViewModel;
        private RelayCommand _addItemRelayCommand;
        public ICollection<IPartViewModel> PartCollection { get; set; }
        public bool SelectInDocument { get; set; }
        public IPartViewModel SelectedPartViewModel
        {
            get
            {
                return this._selectedPartViewModel;
            }
            set
            {
                this._selectedPartViewModel = value;
                // When SelectInDocument is set, the document selection is replaced by a list
                // holding only this part.
                if (this.SelectInDocument)
                {
                    this._mainDocumentController.DocumentViewModel.SetSelectedItems(new List<IPartViewModel>()
                    {
                        this._selectedPartViewModel
                    });
                }
                // The button state follows the selection whether or not it is shown in the
                // document.
                this.RaisePropertyChanged("RemoveButtonEnabled");
            }
        }
        public bool RemoveButtonEnabled
        {
            get
            {
                if (this._selectedPartViewModel == null)
                {
                    return false;
                }
                // The selected part must be an IPartParentViewModel whose Parent wraps an
                // IPartInstanceDataModel, or these direct casts throw. A part with no joint can be
                // removed, while one with a joint can be removed only when that joint is Body.
                if (((IPartInstanceDataModel)((IBaseDataModelWrapper)((IPartParentViewModel)this._selectedPartViewModel).Parent).BaseDataModel).JointType != JointTypes.None)
                {
                    return ((IPartInstanceDataModel)((IBaseDataModelWrapper)((IPartParentViewModel)this._selectedPartViewModel).Parent).BaseDataModel).JointType == JointTypes.Body;
                }
                return true;
            }
        }
        public ICommand AddItemCommand
        {
            get
            {
                // The command is built on first read and reused afterwards; it can run only while
                // CanAddPartViewModelsFromSelection finds an acceptable part.
                return this._addItemRelayCommand ?? (this._addItemRelayCommand = new RelayCommand((param) =>
                {
                    this.AddPartViewModelsFromSelection();
                }, new System.Predicate<object>(this.CanAddPartViewModelsFromSelection)));
            }
        }
        /// <summary>
        /// This is the other list that gives up a part when this one takes it; when it is null,
        /// parts are only added here.
        /// </summary>
        public PartSelectionListVehicleSetupViewModel DuplicateContainer { get; set; }
        public PartSelectionListVehicleSetupViewModel(ICollection<IPartViewModel> partCollection, bool selectInDocument, IMainDocumentController mainDocumentController, PhysicsVehicleSetupViewModel physicsVehicleSetupViewModel)
        {
            this.PartCollection = partCollection;
            this.SelectInDocument = selectInDocument;
            this._mainDocumentController = mainDocumentController;
            this._physicsVehicleSetupViewModel = physicsVehicleSetupViewModel;
        }
        private bool CanAddPartViewModelsFromSelection(object param)
        {
            bool flag = false;
            // Stops at the first selected item that is a part the vehicle setup accepts for this
            // list; items that are not parts are skipped.
            foreach (object obj in this._mainDocumentController.DocumentViewModel.SelectedItems)
            {
                IPartViewModel partViewModel = obj as IPartViewModel;
                if (partViewModel != null && this._physicsVehicleSetupViewModel.CanAddPart(partViewModel, this))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        private void AddPartViewModelsFromSelection()
        {
            foreach (object selectedItem in this._mainDocumentController.DocumentViewModel.SelectedItems)
            {
                IPartViewModel partViewModel = selectedItem as IPartViewModel;
                if (partViewModel != null && this._physicsVehicleSetupViewModel.CanAddPart(partViewModel, this))
                {
                    // The part is removed from the other list before it is added here, so it moves
                    // between the two lists rather than being copied.
                    this.DuplicateContainer?.PartCollection.Remove(partViewModel);
                    this.PartCollection.Add(partViewModel);
                }
            }
        }
    }
}
