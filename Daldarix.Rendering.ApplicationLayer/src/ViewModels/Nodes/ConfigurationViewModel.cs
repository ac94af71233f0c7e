/*
 * Presents a configuration data model to the UI, exposing its Locked flag and listening to its
 * property changes. Setting DataModel moves the PropertyChanged subscription from the old model to
 * the new one. Change notifications that arrive off the UI thread are re-queued onto this object's
 * Dispatcher before being handled. Reads of Locked come straight from the model, while writes go
 * through the injected changer, and both must happen on the Dispatcher's thread.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Rendering.ApplicationLayer.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public class ConfigurationViewModel : BaseDataModelViewModel<IConfigurationDataModel>, IConfigurationViewModel, ISmartComboBoxItem
	{
		private IAnimationDataProvider animationDataProvider;
		private IDataProvider documentDataProvider;

		public ConfigurationViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, 
            ICurrentViewportContextProvider currentViewportContextProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, 
            IUserSettings userSettings, IUiPositionChanger positionChanger, IAnimationAssetAccessor animationAssetAccessor, IDeveloperSettings developerSettings, IComposerProductSettings productSettings, IAnimationDataProvider animationDataProvider, IDataProvider documentDataProvider) :
            base(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, productSettings)
		{
			this.animationDataProvider = animationDataProvider;
			this.documentDataProvider = documentDataProvider;
		}

		public override IConfigurationDataModel DataModel
		{
			// Unsubscribes from the current model before replacing it, so a discarded model no
			// longer calls back here; the new value is dereferenced right after assignment, so it
			// must be non-null.
			set
			{
				// Set event handling.
				if (DataModel != null)
				{
                    DataModel.PropertyChanged -= this.ConfigurationDataModelPropertyChanged;
				}

                // Set value.
                base.DataModel = value;

                // Set event handling.
                DataModel.PropertyChanged += this.ConfigurationDataModelPropertyChanged;
			}
		}

		private void ConfigurationDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				// BeginInvoke queues this same handler asynchronously on the UI thread, where
				// CheckAccess then succeeds and the call falls through.
				this.Dispatcher.BeginInvoke(new Common.Base.General.PropertyChangedDelegate(this.ConfigurationDataModelPropertyChanged), new object[] { sender, e });
				return;
			}
			this.Dispatcher?.VerifyAccess();
		}

		public bool Locked
		{
			get
			{
				this.Dispatcher?.VerifyAccess();
				return this.DataModel.Locked;
			}
			set
			{
                this.Dispatcher?.VerifyAccess();
				// Writes go through the changer by property name, so "Locked" must match the data
				// model's property name.
				this.changer.ChangeProperty(this.DataModel, "Locked", value);
			}
		}
    }
}
