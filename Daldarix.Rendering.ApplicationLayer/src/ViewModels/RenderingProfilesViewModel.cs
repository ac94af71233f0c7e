/*
 * Presents the saved render profiles for selection, deletion and in-place renaming. The
 * constructor loads valid profiles from the data provider in creation order, keeps all of them in
 * AllRenderProfiles and shows in RenderProfilesView only those the feature settings allow. A
 * collection-changed handler mirrors changes to the view into AllRenderProfiles, so saving the
 * full list also keeps profiles that the feature filter hides. Renaming runs through
 * NameBeingEdited and IsNameBeingEdited: the edit command starts it, and the finish command or a
 * change of selection writes the pending name back to a profile.
 */
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.ExtensionMethods;
using static Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class RenderingProfilesViewModel : BaseViewModel
    {
        private readonly RenderProfilesDataProvider renderProfilesDataProvider;
        private readonly INotifications notifications;

        private RenderProfile selectedRenderProfile;
        private string nameBeingEdited;
        private bool isNameBeingEdited;
        private DelegateCommand deleteSelectedRenderProfileCommand;
        private DelegateCommand editSelectedRenderProfileCommand;
        private DelegateCommand finishEditingRenderProfileCommand;

        private readonly string RENDER_JOB_DELETION_MESSAGE = RPVM_Are_you_sure_you_want_Message;

        public RenderingProfilesViewModel(
            RenderProfilesDataProvider renderProfilesDataProvider,
            IFeatureSettings featureSettings,
            INotifications notifications)
        {
            this.renderProfilesDataProvider = renderProfilesDataProvider;
            this.notifications = notifications;

            // Profiles lacking a capture mode or a name are dropped first, so the later filters
            // never meet a null CaptureMode. OrderBy is stable, so profiles with equal
            // CreationDate keep the provider's order.
            var orderedProfiles = renderProfilesDataProvider.GetRenderProfiles()
                .Where(x => x != null && x.CaptureMode != null && !string.IsNullOrEmpty(x.Name))
                .OrderBy(x => x.CreationDate);
            var filteredRenderProfiles = FilterRenderProfilesByFeature(orderedProfiles, featureSettings);
            // orderedProfiles is a deferred query, so this list and the filtered view each
            // enumerate the provider's sequence separately. AllRenderProfiles therefore includes
            // profiles the view hides.
            AllRenderProfiles = new List<RenderProfile>(orderedProfiles);
            RenderProfilesView = new ObservableCollection<RenderProfile>(filteredRenderProfiles);
            // Keeps AllRenderProfiles in step with adds and removes made through the view, such as
            // the removal in DeleteSelectedRenderProfile.
            RenderProfilesView.CollectionChanged += OnRenderProfilesViewChanged;
        }

        public ObservableCollection<RenderProfile> RenderProfilesView { get; private set; }

        public IList<RenderProfile> AllRenderProfiles { get; private set; }

        public RenderProfile SelectedRenderProfile
        {
            get => selectedRenderProfile;
            set
            {
                if (selectedRenderProfile == value) return;

                // While a rename is in progress, selecting another profile commits the pending
                // text to the old profile and loads the new profile's name, so editing continues.
                // Example: editing A with text "X", then selecting B, sets A.Name to "X" and
                // NameBeingEdited to B.Name. A null selection skips this branch.
                if (IsNameBeingEdited && value != null)
                {
                    if (selectedRenderProfile != null)
                    {
                        selectedRenderProfile.Name = nameBeingEdited;
                    }
                    NameBeingEdited = value.Name;
                }

                selectedRenderProfile = value;
                RaiseThisPropertyChanged(nameof(SelectedRenderProfile));
                // Re-evaluates CanExecute for delete and edit, which depend only on whether a
                // profile is selected.
                DeleteSelectedRenderProfileCommand.Invalidate();
                EditSelectedRenderProfileCommand.Invalidate();
            }
        }

        public string NameBeingEdited
        {
            get => nameBeingEdited;
            set
            {
                nameBeingEdited = value;
                RaiseThisPropertyChanged(nameof(NameBeingEdited));
            }
        }

        public bool IsNameBeingEdited
        {
            get => isNameBeingEdited;
            set
            {
                isNameBeingEdited = value;
                RaiseThisPropertyChanged(nameof(IsNameBeingEdited));
            }
        }

        /// <summary>
        /// Created on first access and reused, so bindings and the Invalidate calls in the
        /// selection setter act on one instance.
        /// </summary>
        public DelegateCommand DeleteSelectedRenderProfileCommand
        {
            get
            {
                if (deleteSelectedRenderProfileCommand == null)
                {
                    deleteSelectedRenderProfileCommand = new DelegateCommand(
                        DeleteSelectedRenderProfile,
                        CanDeleteSelectedRenderProfile);
                }
                return deleteSelectedRenderProfileCommand;
            }
        }

        public DelegateCommand EditSelectedRenderProfileCommand
        {
            get
            {
                if (editSelectedRenderProfileCommand == null)
                {
                    editSelectedRenderProfileCommand = new DelegateCommand(
                        EditSelectedRenderProfile,
                        CanEditSelectedRenderProfile);
                }
                return editSelectedRenderProfileCommand;
            }
        }

        public DelegateCommand FinishEditingRenderProfileCommand
        {
            get
            {
                if (finishEditingRenderProfileCommand == null)
                {
                    finishEditingRenderProfileCommand = new DelegateCommand(FinishEditingRenderProfile);
                }
                return finishEditingRenderProfileCommand;
            }
        }

        private bool CanDeleteSelectedRenderProfile()
        {
            return selectedRenderProfile != null;
        }

        private void DeleteSelectedRenderProfile()
        {
            if (selectedRenderProfile == null) return;
            var notificationResult = notifications.Show(string.Format(RENDER_JOB_DELETION_MESSAGE, selectedRenderProfile.Name),
                NotificationButtons.OkCancel,
                NotificationTypes.GenericQuestion);
            // Any result other than Cancel goes ahead with the deletion.
            if (notificationResult == NotificationResult.Cancel) return;
            // Removing from the view fires OnRenderProfilesViewChanged, which drops the profile
            // from AllRenderProfiles before the next line saves the full list, hidden profiles
            // included.
            RenderProfilesView.Remove(selectedRenderProfile);
            renderProfilesDataProvider.SaveRenderProfiles(AllRenderProfiles);
            // IsNameBeingEdited may still be true here, but the setter skips its commit branch for
            // null, so the deleted profile's name is not rewritten before the next lines end the
            // rename.
            SelectedRenderProfile = null;
            IsNameBeingEdited = false;
            NameBeingEdited = string.Empty;
        }

        private bool CanEditSelectedRenderProfile()
        {
            return selectedRenderProfile != null;
        }

        private void EditSelectedRenderProfile()
        {
            if (selectedRenderProfile == null) return;
            NameBeingEdited = selectedRenderProfile.Name;
            IsNameBeingEdited = true;
        }

        private void FinishEditingRenderProfile()
        {
            // With no selection, this only resets the edit state.
            if (selectedRenderProfile != null)
            {
                selectedRenderProfile.Name = NameBeingEdited;
            }
            IsNameBeingEdited = false;
            NameBeingEdited = string.Empty;
        }

        private void OnRenderProfilesViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored. New items are appended to the end of
            // AllRenderProfiles, whatever index they take in the view.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (RenderProfile renderProfile in e.NewItems)
                {
                    AllRenderProfiles.Add(renderProfile);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (RenderProfile renderProfile in e.OldItems)
                {
                    AllRenderProfiles.Remove(renderProfile);
                }
            }
        }

        private static IEnumerable<RenderProfile> FilterRenderProfilesByFeature(
            IEnumerable<RenderProfile> renderProfiles,
            IFeatureSettings featureSettings)
        {
            // Each unsupported feature narrows the sequence with another lazy Where, so nothing
            // runs until the caller enumerates the result. With every feature supported, the input
            // comes back unchanged.
            if (!featureSettings.SupportsAnimation)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.Animation);
            }

            if (!featureSettings.SupportsTurntables)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.Turntable);
            }

            if (!featureSettings.SupportsSkyFeatures)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.SunStudy);
            }

            if (!featureSettings.SupportsConfigurations)
            {
                renderProfiles = FilterRenderProfilesByCaptureMode(renderProfiles, CaptureMode.AllConfigurations);
            }

            if (!featureSettings.SupportsHdrOutput)
            {
                // Excludes profiles whose output extension maps to an HDR format.
                renderProfiles = renderProfiles.Where(x => !x.RenderDefinition.OutputExtension.GetOutputFormat().IsHDR());
            }

            return renderProfiles;
        }

        private static IEnumerable<RenderProfile> FilterRenderProfilesByCaptureMode(
            IEnumerable<RenderProfile> renderProfiles,
            CaptureMode captureMode)
        {
            // Keeps a profile only if it has a capture mode and its CaptureModeVal differs from
            // the excluded one.
            return renderProfiles.Where(x => x.CaptureMode != null
                && x.CaptureModeVal != captureMode);
        }
    }
}
