/*
 * Backs the render output view by holding a list of job view models, exposing a sorted live view
 * over it and passing the selected job to an image viewer view model. AddJobInfoVm wraps a new
 * render job, appends it and makes it both the rendering job and the selected job, which
 * initializes the viewer with that job. The sort field and direction are read from and written to
 * IUserSettings, and every change rebuilds the view's sort description. The queue-management
 * overrides inherited from RenderJobCollectionVm are disabled here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.PowerByResources;
using Daldarix.Queue.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Base.Types;
using Daldarix.Cloud.Common;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    public class OutputVm : RenderJobCollectionVm
    {
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly ILongJobManager _longJobManager;
        private readonly IMainDocumentContext _mainDocumentContext;
        private readonly IUserSettings _userSettings;

        public OutputVm(IUndoRedoDataProvider undoRedoDataProvider, ILongJobManager longJobManager, IMainDocumentContext mainDocumentContext, IUserSettings userSettings)
        {
            _undoRedoDataProvider = undoRedoDataProvider;
            _mainDocumentContext = mainDocumentContext;
            _longJobManager = longJobManager;
            _userSettings = userSettings;

            // The viewer is created with a null first argument and shares the progress, image and
            // notification services of the document context.
            _outputImageViewerVm = new OutputImageViewerVm(null,
                                                            _userSettings,
                                                            _mainDocumentContext,
                                                            _longJobManager,
                                                            _mainDocumentContext.Get<IProgressManager>(),
                                                            _mainDocumentContext.Get<IImageManager>(),
                                                            _mainDocumentContext.Get<INotifications>());

            // Live sorting re-sorts the view when a job's sort property changes, not only when
            // jobs are added. This view source and _userSettings must both exist before
            // UpdateSortDescription runs below, because it reads the view and the sort settings.
            _renderJobsCollectionViewSource = new CollectionViewSource
            {
                Source = RenderJobs,
                IsLiveSortingRequested = true,
                IsLiveFilteringRequested = true,
            };

            UpdateSortDescription();
        }

        private readonly CollectionViewSource _renderJobsCollectionViewSource;

        private OutputImageViewerVm _outputImageViewerVm;
        public OutputImageViewerVm OutputImageViewerVm
        {
            get => _outputImageViewerVm;
            set
            {
                _outputImageViewerVm = value;
                RaiseThisPropertyChanged(nameof(OutputImageViewerVm));
            }
        }

        /// <summary>
        /// Writes through to the user settings. Setting the current value returns early, so it
        /// causes no notification and no re-sort.
        /// </summary>
        public SortProperties SortProperty
        {
            get => _userSettings.OutputViewSortProperty;
            set
            {
                if (_userSettings.OutputViewSortProperty == value)
                {
                    return;
                }

                _userSettings.OutputViewSortProperty = value;
                RaiseThisPropertyChanged(nameof(SortProperty));

                UpdateSortDescription();
            }
        }

        public ListSortDirection SortOrder
        {
            get => _userSettings.OutputViewSortOrder;
            set
            {
                if (_userSettings.OutputViewSortOrder == value)
                {
                    return;
                }

                _userSettings.OutputViewSortOrder = value;
                RaiseThisPropertyChanged(nameof(SortOrder));

                UpdateSortDescription();
            }
        }

        /// <summary>
        /// Maps each selectable sort field to the property path the view sorts items by; None maps
        /// to nothing and leaves the view unsorted. Any value given to SortProperty needs an entry
        /// here, or UpdateSortDescription throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<SortProperties, string> _supportedSortProperties = new Dictionary<SortProperties, string>()
        {
            {SortProperties.None, string.Empty},
            {SortProperties.Name, "JobName" },
            {SortProperties.Date, "SubmissionDate" },
            {SortProperties.Type, "Type" },
        };

        public IEnumerable<SortProperties> SupportedSortProperties => _supportedSortProperties.Keys;


        private RelayCommand sortOrderCommand;
        public ICommand SortOrderCommand => sortOrderCommand ?? (sortOrderCommand = new RelayCommand(SortOrderCommandHandler));

        private RelayCommand sortPropertyCommand;
        public ICommand SortPropertyCommand => sortPropertyCommand ?? (sortPropertyCommand = new RelayCommand(SortPropertyCommandHandler));


        /// <summary>
        /// Ignores any parameter that is not a ListSortDirection, so the command parameter must be
        /// the enum value itself rather than its name as text.
        /// </summary>
        protected void SortOrderCommandHandler(object param)
        {
            if (!(param is ListSortDirection direction))
            {
                return;
            }

            SortOrder = direction;
        }

        protected void SortPropertyCommandHandler(object param)
        {
            if (!(param is SortProperties property))
            {
                return;
            }
            SortProperty = property;
        }

        /// <summary>
        /// DeferRefresh makes the Clear and the Add cause one refresh, when it is disposed, instead
        /// of one each. Example: Date with Descending gives a single description on SubmissionDate,
        /// latest date first.
        /// </summary>
        private void UpdateSortDescription()
        {
            using (RenderJobsView.DeferRefresh())
            {
                RenderJobsView.SortDescriptions.Clear();
                if (SortProperty != SortProperties.None)
                {
                    var sortDesc = new SortDescription(_supportedSortProperties[SortProperty], SortOrder);
                    RenderJobsView.SortDescriptions.Add(sortDesc);
                }
            }
        }

             
        public ICollectionView RenderJobsView => _renderJobsCollectionViewSource.View;

        
        private System.Collections.ObjectModel.ObservableCollection<VizJobInfoVm> _renderJobs = new System.Collections.ObjectModel.ObservableCollection<VizJobInfoVm>();
        public System.Collections.ObjectModel.ObservableCollection<VizJobInfoVm> RenderJobs
        {
            get => _renderJobs;
            set
            {
                if (_renderJobs == value)
                    return;

                _renderJobs = value;

                RaiseThisPropertyChanged(nameof(RenderJobs));
            }
        }

        private VizJobInfoVm _selectedJob;
        /// <summary>
        /// A null value is ignored, so the selection can be changed but not cleared. The viewer is
        /// initialized with the job's render job before its list and navigation properties are
        /// announced, so bindings read the new job's outputs.
        /// </summary>
        public VizJobInfoVm SelectedJobInfoVm
        {
            get => _selectedJob;
            set
            {
                if (value == null) return;

                _selectedJob = value;

                OutputImageViewerVm.Initialize(value.RenderJob);
                this.RaiseThisPropertyChanged(nameof(SelectedJobInfoVm));

                this.OutputImageViewerVm.RaisePropertyChanged(nameof(OutputImageViewerVm.OutputItemVmList));
                this.OutputImageViewerVm.RaisePropertyChanged(nameof(OutputImageViewerVm.OutputFileUploadList));
                this.OutputImageViewerVm.RaisePropertyChanged(nameof(OutputImageViewerVm.ShowPrevNext));
            }
        }

        private VizJobInfoVm _renderingJob;
        /// <summary>
        /// Also sets SelectedJobInfoVm, so the viewer follows the job being rendered. Setting null
        /// stores null here but leaves the selection as it was.
        /// </summary>
        public VizJobInfoVm RenderingJobInfoVm
        {
            get => _renderingJob;
            set
            {
                _renderingJob = value;

                SelectedJobInfoVm = value;
                RaiseThisPropertyChanged(nameof(RenderingJobInfoVm));
            }
        }

        /// <summary>
        /// The job is appended before it becomes the rendering job, so the list already contains it
        /// when the selection bindings update.
        /// </summary>
        public VizJobInfoVm AddJobInfoVm(RenderJobDm renderJobDm)
        {
            var vm = new VizJobInfoVm(_undoRedoDataProvider, renderJobDm);

            this.RenderJobs.Add(vm);

            RenderingJobInfoVm = vm;

            return vm;
        }

        private bool _renderingInProgress = false;
        public bool RenderingInProgress
        {
            // The getter returns the stored flag, so bindings read true while a
            // render is running.
            get => _renderingInProgress;
            // Notification is raised only when the flag actually changes.
            set
            {
                if (_renderingInProgress == value)
                    return;

                _renderingInProgress = value;

                RaiseThisPropertyChanged(nameof(RenderingInProgress));
            }
        }

        /// <summary>
        /// Job management is disabled for render output: RemoveJob and PauseJobCommand do nothing,
        /// and the promote, demote, save and edit overrides return false, while both Can checks
        /// still return true.
        /// </summary>
        public override void RemoveJob(JobVM job, bool notifyUser, bool batch = false) { }

        public override void PauseJobCommand(JobVM job)
        {
        }

        public override bool CanPauseJobCommand(JobVM job)
        {
            return true;
        }

        public override bool CanUnPauseJobCommand(JobVM job)
        {
            return true;
        }

        public override bool PromoteJob(JobInfo jobInfo, JobVM job)
        {
            // Cannot update priority of render.
            return false;
        }

        public override bool DemoteJob(JobInfo jobInfo, JobVM job)
        {
            // Cannot update priority of render.
            return false;
        }

        public override bool SaveUnfinishedRender(JobInfo jobInfo, JobVM job)
        {
            return false;
        }

        public override bool EditRenderJob(JobInfo jobInfo, JobVM job)
        {
            // Cannot edit render.
            return false;
        }
    }
}
