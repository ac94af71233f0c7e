using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LorbeTra.Manipulate.Camera;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    /// <summary>
    /// The part being split and the faces painted on it: the first stroke picks the part under the
    /// mouse, every stroke adds the faces under the brush between its two points, and DoSplit
    /// moves the painted faces into a new part.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PartSplittingViewportData : BindableObject, IPartSplittingViewportData {

        private readonly CameraManipulationManager cameraManipulationManager;
        private readonly IPartSplitter partSplitter;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IProgressManager progressManager;
        private readonly HashSet<int> selectedFaces = new HashSet<int>();
        private bool enabled;
        private bool showOnlyActivePart;
        private IPartInstanceDataModel currentPart;

        public PartSplittingViewportData(CameraManipulationManager cameraManipulationManager, IPartSplitter partSplitter,
            IAnimationDataProvider animationDataProvider, IProgressManager progressManager) {
            this.cameraManipulationManager = cameraManipulationManager;
            this.partSplitter = partSplitter;
            this.animationDataProvider = animationDataProvider;
            this.progressManager = progressManager;
        }

        public event EventHandler<EventArgs> PartSplit;

        public bool Enabled {
            get { return enabled; }
            set { enabled = value; RaiseThisPropertyChanged(); }
        }

        public IPartInstanceDataModel CurrentPart {
            get { return currentPart; }
            private set { currentPart = value; RaiseThisPropertyChanged(); }
        }

        public bool ShowOnlyActivePart {
            get { return showOnlyActivePart; }
            set { showOnlyActivePart = value; RaiseThisPropertyChanged(); }
        }

        /// <summary>
        /// The faces painted so far, as indices into the current part's mesh.
        /// </summary>
        public IEnumerable<int> SelectedFaces => selectedFaces;

        public void InitializeOnViewport(IViewport viewport) {
            CheckAndClearSelected();
        }

        /// <summary>
        /// Drops a part that left the document, with its painted faces.
        /// </summary>
        public void CheckAndClearSelected() {
            if (CurrentPart != null && CurrentPart.Model == null) {
                Reset();
            }
        }

        public void MouseLocationChanged(IViewport viewport, Point mouseLocationInitial, Point mouseLocationCurrent) {
            var progressState = new DummyProgressState();
            if (CurrentPart == null) {
                if (!cameraManipulationManager.DoPickPart(viewport, mouseLocationCurrent, progressState, out var part)) {
                    return;
                }
                CurrentPart = part;
            }
            if (cameraManipulationManager.DoPickFacesCircle(viewport, mouseLocationInitial, mouseLocationCurrent, progressState, CurrentPart, out var faces)) {
                selectedFaces.UnionWith(faces);
                RaisePropertyChanged(nameof(SelectedFaces));
            }
        }

        /// <summary>
        /// Splits the painted faces off the current part, as the part's own split does: the
        /// document part and its animation copy together, with no angle tolerance.
        /// </summary>
        public void DoSplit() {
            if (CurrentPart == null || selectedFaces.Count == 0) {
                return;
            }
            using (IProgressState job = progressManager.CreateJob(ManipulateResource.PartSplitter_Preparing_data_for_part_splitting_ProgressState)) {
                IPartInstanceDataModel documentPart = animationDataProvider.GetMappedDataModelAnimationToDocument(CurrentPart);
                if (documentPart != null) {
                    partSplitter.SplitSinglePart(documentPart, CurrentPart, new List<int>(selectedFaces), -1, false, job);
                }
            }
            Reset();
            PartSplit?.Invoke(this, EventArgs.Empty);
        }

        public void Reset() {
            selectedFaces.Clear();
            CurrentPart = null;
            RaisePropertyChanged(nameof(SelectedFaces));
        }
    }
}
