/*
 * Keeps the document's current camera, background plate, environment, configuration and model set
 * in step with the animation currents, in both directions. Changes in the animation currents are
 * copied into the document view model on the dispatcher thread. Property changes on the document
 * are pushed back to the animation currents. OnBuiltUp subscribes to both event sources and
 * OnTearingDown removes those subscriptions, so the two directions only run between those calls.
 * While it copies in one direction, it detaches the document listener or sets a busy flag, so that
 * one change does not bounce straight back.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Common.DataModel.DataModels;

// ReSharper disable once CheckNamespace
namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public class CurrentsManager : DispatcherObject, ICurrentsManager, IBuilderAware
    {
        private readonly IAnimationCurrents animationCurrents;
        private readonly DocumentViewModel documentViewModel;
        private readonly ConfigurationDataSynchronizer configurationDataSynchronizer;

        /// <summary>
        /// Busy flags that drop a nested camera or configuration change while this class is writing
        /// that value itself.
        /// </summary>
        private bool cameraChanging;
        private bool configurationChanging;
        /// <summary>
        /// Stored so that teardown can unsubscribe the same delegate instance that OnBuiltUp added.
        /// </summary>
        private EventHandler<CurrentsChangedEventArgs> currentsChangedHandler;

        public CurrentsManager(IAnimationCurrents animationCurrents, DocumentViewModel documentViewModel, ConfigurationDataSynchronizer configurationDataSynchronizer)
        {
            this.animationCurrents = animationCurrents;
            this.documentViewModel = documentViewModel;
            this.configurationDataSynchronizer = configurationDataSynchronizer;
        }

        public void OnBuiltUp(string id)
        {
            currentsChangedHandler = (s, e) => UpdateCurrents();
            animationCurrents.CurrentsChanged += currentsChangedHandler;
            documentViewModel.PropertyChanged += DocumentViewModelPropertyChanged;
        }

        public void OnTearingDown()
        {
            animationCurrents.CurrentsChanged -= currentsChangedHandler;
            documentViewModel.PropertyChanged -= DocumentViewModelPropertyChanged;
        }

        /// <summary>
        /// When called from another thread, it queues itself on the owning dispatcher
        /// asynchronously and returns at once.
        /// </summary>
        public void UpdateCurrents()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new VoidDelegate(UpdateCurrents));
                return;
            }
            if (Dispatcher != null) { VerifyAccess(); }
            try
            {
                // Detaching first means the document setters below do not echo back into the
                // animation currents. The finally block re-attaches the listener even if a setter
                // throws.
                documentViewModel.PropertyChanged -= DocumentViewModelPropertyChanged;
                if (CanUpdateCurrent(documentViewModel.CurrentCameraDataModel, animationCurrents.CurrentCamera))
                {
                    documentViewModel.CurrentCameraDataModel = animationCurrents.CurrentCamera;
                }

                if (CanUpdateCurrent(documentViewModel.CurrentBackplateDataModel, animationCurrents.CurrentBackgroundPlate))
                {
                    documentViewModel.CurrentBackplateDataModel = animationCurrents.CurrentBackgroundPlate;
                }

                if (CanUpdateCurrent(documentViewModel.CurrentEnvironmentDataModel, animationCurrents.CurrentBackground))
                {
                    documentViewModel.CurrentEnvironmentDataModel = animationCurrents.CurrentBackground;
                }

                if (CanUpdateCurrent(documentViewModel.CurrentConfigurationDataModel, animationCurrents.CurrentConfiguration))
                {
                    documentViewModel.CurrentConfigurationDataModel = animationCurrents.CurrentConfiguration;
                }

                // The model set is compared through the view model's data model, then assigned
                // through the data-model property.
                if (CanUpdateCurrent(documentViewModel.CurrentModelSet, animationCurrents.CurrentModelSet))
                {
                    documentViewModel.CurrentModelSetDataModel = animationCurrents.CurrentModelSet;
                }
            }
            finally
            {
                documentViewModel.PropertyChanged += DocumentViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Unlike the other overload, a null on either side returns false here, so the model set
        /// only moves between two non-null items whose Guids differ.
        /// </summary>
        private bool CanUpdateCurrent(ModelSetNodeViewModel currentModelSet, IBaseDataModel animationCurrent)
        {
            if (currentModelSet == null && animationCurrent == null)
            {
                return false;
            }

            if (currentModelSet == null || animationCurrent == null)
            {
                return false;
            }

            return currentModelSet.DataModel.Guid != animationCurrent.Guid;
        }

        /// <summary>
        /// Both null gives false. One null gives true, which copies the value or the null across.
        /// Otherwise the Guids are compared: document Guid A against animation Guid B gives true,
        /// and the document takes B.
        /// </summary>
        private bool CanUpdateCurrent(IBaseDataModel documentCurrent, IBaseDataModel animationCurrent)
        {
            if (documentCurrent == null && animationCurrent == null)
            {
                return false;
            }

            if (documentCurrent == null || animationCurrent == null)
            {
                return true;
            }

            return documentCurrent.Guid != animationCurrent.Guid;
        }

        private void DocumentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new PropertyChangedEventHandler(DocumentViewModelPropertyChanged), sender, e);
                return;
            }
            if (Dispatcher != null) { VerifyAccess(); }
            // Property names are matched as literal strings, so renaming a document property
            // silently stops this sync.
            if (e.PropertyName == "CurrentCamera")
            {
                if (cameraChanging)
                {
                    return;
                }

                cameraChanging = true;
                animationCurrents.CurrentCamera = documentViewModel.CurrentCameraDataModel;
                cameraChanging = false;

                return;
            }

            if (e.PropertyName == "CurrentConfiguration")
            {
                // A null configuration from the animation side restores the base camera,
                // environment and background plate.
                if (configurationChanging) { return; }
                configurationChanging = true;
                animationCurrents.CurrentConfiguration = documentViewModel.CurrentConfigurationDataModel;

                configurationChanging = false;
                if (animationCurrents.CurrentConfiguration == null)
                {
                    ApplyBaseConfigDataModels();
                }
            }
            else if (e.PropertyName == "CurrentEnvironment")
            {
                // Environment and background plate are compared by reference, not by Guid.
                if (animationCurrents.CurrentBackground != documentViewModel.CurrentEnvironmentDataModel)
                {
                    animationCurrents.CurrentBackground = documentViewModel.CurrentEnvironmentDataModel;
                }
            }
            else if (e.PropertyName == "CurrentBackplate")
            {
                if (animationCurrents.CurrentBackgroundPlate != documentViewModel.CurrentBackplateDataModel)
                {
                    animationCurrents.CurrentBackgroundPlate = documentViewModel.CurrentBackplateDataModel;
                }
            }
        }

        /// <summary>
        /// The synchronizer flag stays set while the three base values are assigned, so that they
        /// are not pushed to other configurations. If the document setters raise PropertyChanged,
        /// the handler above forwards these values to the animation currents.
        /// </summary>
        private void ApplyBaseConfigDataModels()
        {
            configurationDataSynchronizer.DontPushToOtherConfigurations = true;
            documentViewModel.CurrentCameraDataModel = configurationDataSynchronizer.BaseCamera;
            documentViewModel.CurrentEnvironmentDataModel = configurationDataSynchronizer.BaseBackground;
            documentViewModel.CurrentBackplateDataModel = configurationDataSynchronizer.BaseBackgroundPlate;
            configurationDataSynchronizer.DontPushToOtherConfigurations = false;
        }
    }
}
