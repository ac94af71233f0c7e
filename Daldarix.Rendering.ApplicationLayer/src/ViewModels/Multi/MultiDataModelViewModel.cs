/*
 * Presents several selected data-model wrappers as one bindable object. Assigning ViewModels
 * subscribes to each item's PropertyChanged, so that item changes are re-raised here under the
 * same name. Derived properties read through GetMultiNodeStructProperty, which yields a value only
 * when every item agrees. They write through SetMultiNodeProperty, which pushes one value to all
 * items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
  [Obfuscation(Exclude = true)]
  public class MultiDataModelViewModel<TViewModel> : BaseViewModel where TViewModel : class, IBaseDataModelWrapper, INotifyPropertyChanged
  {
    #region fields

    protected IList<TViewModel> viewModels;
    protected readonly IUiChanger changer;
    protected readonly IUserSettings userSettings;
    private string selectionInfo;

    #endregion

    #region serialized fields
    public string SelectionInfo
    {
      get => selectionInfo;
      set
      {
        selectionInfo = value;
        RaiseThisPropertyChanged(nameof(SelectionInfo));
      }
    }

    #endregion

    #region constructors

    public MultiDataModelViewModel(IUiChanger changer, IUserSettings userSettings)
    {
      this.changer = changer;
      this.userSettings = userSettings;
    }

    #endregion

    #region properties

    public virtual IList<TViewModel> ViewModels
    {
      get { return viewModels; }
      set
      {
        // Detaching from the previous items first stops replaced items from still forwarding their
        // changes here.
        if (viewModels != null)
        {
          foreach (TViewModel vm in viewModels)
          {
            vm.PropertyChanged -= BaseDataModelPropertyChanged;
          }
        }

        viewModels = value;
        if (viewModels != null)
        {
          foreach (TViewModel vm in viewModels)
          {
            vm.PropertyChanged += BaseDataModelPropertyChanged;
          }
        }
      }
    }

    #endregion

    #region methods

    /// <summary>
    /// Checks the runtime type rather than this class, so properties declared by a derived class
    /// are forwarded too.
    /// </summary>
    private void BaseDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // For now limit the number of updates.
      if (TypesPropertyCache.TypeHasProperty(GetType(), e.PropertyName))
      {
        RaisePropertyChanged(e.PropertyName);
      }
    }

    /// <summary>
    /// Returns null when the list is empty, when any item lacks the property, or when any two
    /// values differ. For example, values 2, 2, 2 give 2, while 2, 2, 3 give null at the third item
    /// and stop the loop.
    /// </summary>
    protected T? GetMultiNodeStructProperty<T>(string propertyName) where T : struct
    {
      T? val = null;
      foreach (TViewModel vm in viewModels)
      {
        if (!vm.HasProperty(propertyName))
        {
          return null;
        }

        if (!val.HasValue)
        {
          val = vm.GetPropertyValue<T>(propertyName);
        }
        else if (!val.Equals(vm.GetPropertyValue<T>(propertyName)))
        {
          val = null;
          break;
        }
      }

      return val;
    }

    /// <summary>
    /// All per-item writes run inside one composite command from the changer, which the using block
    /// closes even if a write throws.
    /// </summary>
    protected void SetMultiNodeProperty(string propertyName, object value)
    {
      using (changer.BeginCompositeCommand())
      {
        foreach (TViewModel vm in viewModels)
        {
          vm.SetPropertyValue(propertyName, value);
        }
      }
    }

    #endregion
  }
}
