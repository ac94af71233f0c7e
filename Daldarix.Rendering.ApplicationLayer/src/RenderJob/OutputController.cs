/*
 * Builds the render output view and view model, and keeps them in step with the project's render
 * job collection. Initialize subscribes to that collection, loads the existing jobs, asks the
 * offline or queue output controller to rewatch jobs that have no output yet, and makes the last
 * job current. The collection handler adds job entries, and on removal clears the matching cache,
 * current job and list entry. The status properties read and write the current job's
 * ProcessorStatus and fall back to defaults when there is no current job. TabClosed undoes the
 * subscription; RenderCanceled removes the current job, which goes through the same handler.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.UI.Rendering;

namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
	public class OutputController
	{
		private readonly IUndoRedoDataProvider _undoRedoDataProvider;
		private readonly ILongJobManager _longJobManager;
		private readonly IMainDocumentContext _mainDocumentContext;
		private readonly IUserSettings _userSettings;
		private readonly INotifications _notifications;


		public OutputController(IUndoRedoDataProvider undoRedoDataProvider, ILongJobManager longJobManager, IMainDocumentContext mainDocumentContext, IUserSettings userSettings, INotifications notifications)
		{
			_undoRedoDataProvider = undoRedoDataProvider;
			_mainDocumentContext = mainDocumentContext;
			_longJobManager = longJobManager;
			_userSettings = userSettings;
			_notifications = notifications;

			// The returned object is not kept.
			mainDocumentContext.Get<RenderJobChecksumObs>();
		}

		private void ProjectRenderJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyChangedEventArgs)
		{
			switch (notifyChangedEventArgs.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					// Only the first item of a batch is handled; items that are not RenderJobDm
					// are ignored.
					var renderJobDm = notifyChangedEventArgs.NewItems[0] as RenderJobDm;

					if (renderJobDm == null)
					{
						break;
					}

					OutputVm?.AddJobInfoVm(renderJobDm);

					// The current job becomes the last job in the project, not necessarily the one
					// just added.
					this.CurrentRenderJobDm = _undoRedoDataProvider.Project.RenderJobs.Last() as RenderJobDm;

					break;
				}
				case NotifyCollectionChangedAction.Remove:
				{
					var renderJobDmRemoved = notifyChangedEventArgs.OldItems[0] as RenderJobDm;

				// The cache and current job are cleared even when OutputVm is null; only the list
				// update below needs it.
				if (renderJobDmRemoved != null)
				{
					// Skipped if OutputVm is missing or has no selected job.
					if (OutputVm?.SelectedJobInfoVm?.RenderJob.Guid == renderJobDmRemoved.Guid)
					{
						OutputVm.OutputImageViewerVm.CleanItemCache(renderJobDmRemoved);
					}

					if (CurrentRenderJobDm?.Guid == renderJobDmRemoved.Guid)
					{
						CurrentRenderJobDm = null;
					}

					if (OutputVm == null)
					{
						break;
					}

					// Matched by Guid, because the list holds job info view models, not the data
					// models themselves.
					OutputVm.RenderJobs.Remove(OutputVm.RenderJobs.FirstOrDefault(x => x.RenderJob.Guid == renderJobDmRemoved.Guid));
				}
				break;
			}
			}
		}

		public RenderJobDm CurrentRenderJobDm { get; set; }
		public OutputVm OutputVm { get; set; }
		public OutputV OutputV { get; set; }

		public OutputV Initialize()
		{
			OutputV = new OutputV();
			OutputVm = new OutputVm(_undoRedoDataProvider, _longJobManager, _mainDocumentContext, this._userSettings);

			// Subscribed before existing jobs are loaded, so a job added later is listed once
			// through the handler.
			_undoRedoDataProvider.Project.RenderJobs.CollectionChanged += ProjectRenderJobsCollectionChanged;

			LoadPreviousJobs();

			// If the project has no jobs, CurrentRenderJobDm keeps its previous value.
			var renderJobDm = _undoRedoDataProvider.Project.RenderJobs.LastOrDefault() as RenderJobDm;

			if (renderJobDm != null)
			{
				CurrentRenderJobDm = renderJobDm;
			}

			// Forwards DPI and size changes of the image viewer to its view model for the life of
			// the view.
			OutputV.ImageViewerV.DpiChanged += (s, newDpi) =>
			{
				OutputVm.OutputImageViewerVm.Dpi = newDpi;
			};

			OutputV.ImageViewerV.SizeChanged += (s, sEs) =>
			{
				OutputVm.OutputImageViewerVm.Size = sEs.NewSize;
			};

			OutputV.DataContext = OutputVm;

			return OutputV;
		}

		private void LoadPreviousJobs()
		{
			foreach (var jobDm in _undoRedoDataProvider.Project.RenderJobs)
			{
				// Each job gets a list entry, then offline and queue jobs that have no output yet
				// are handed to the matching controller of the visible viewport to be rewatched;
				// other render applications are only listed.
				OutputVm.AddJobInfoVm(jobDm as RenderJobDm);

				switch (jobDm.JobInfoDm.RenderOutputSettings.RenderApplication)
				{
					case Common.Base.Types.RenderApplication.OfflineRenderer:
						if (jobDm.RenderOutputDm.Count == 0)
						{
							_mainDocumentContext.MainWindowController.FindVisibleViewportViewContext()
												.Get<OfflineRenderOutputController>()
												.ReWatchJob(jobDm);
						}
						break;
					case Common.Base.Types.RenderApplication.Queue:
						if (jobDm.RenderOutputDm.Count == 0)
						{
							_mainDocumentContext.MainWindowController.FindVisibleViewportViewContext()
												.Get<QueueRenderOutputController>()
												.ReWatchJob(jobDm);
						}
						break;
				}
			}
		}

		/// <summary>
		/// This and the next four properties share one pattern: with no current job, the getter
		/// returns zero, None or TimeSpan.Zero and the setter does nothing.
		/// </summary>
		public int Progress
		{
			get { return CurrentRenderJobDm?.JobInfoDm.ProcessorStatus.Progress ?? 0; }
			set
			{
				if (CurrentRenderJobDm == null)
				{
					return;
				}

				CurrentRenderJobDm.JobInfoDm.ProcessorStatus.Progress = value;
			}
		}

		public int FramesRendered
		{
			get { return CurrentRenderJobDm?.JobInfoDm.ProcessorStatus.FramesRendered ?? 0; }
			set
			{
				if (CurrentRenderJobDm == null)
				{
					return;
				}

				CurrentRenderJobDm.JobInfoDm.ProcessorStatus.FramesRendered = value;
			}
		}

		public Daldarix.Cloud.Common.JobStatus JobStatus
		{
			get { return CurrentRenderJobDm?.JobInfoDm.ProcessorStatus.JobStatus ?? Daldarix.Cloud.Common.JobStatus.None; }
			set
			{
				if (CurrentRenderJobDm == null)
				{
					return;
				}

				CurrentRenderJobDm.JobInfoDm.ProcessorStatus.JobStatus = value;
			}
		}

		public TimeSpan ElapsedTime
		{
			get { return CurrentRenderJobDm?.JobInfoDm.ProcessorStatus.ElapsedTime ?? TimeSpan.Zero; }
			set
			{
				if (CurrentRenderJobDm == null)
				{
					return;
				}

				CurrentRenderJobDm.JobInfoDm.ProcessorStatus.ElapsedTime = value;
			}
		}

		public TimeSpan TimeRemaining
		{
			get { return CurrentRenderJobDm?.JobInfoDm.ProcessorStatus.TimeRemaining ?? TimeSpan.Zero; }
			set
			{
				if (CurrentRenderJobDm == null)
				{
					return;
				}

				CurrentRenderJobDm.JobInfoDm.ProcessorStatus.TimeRemaining = value;
			}
		}

		public bool IsInitializing
		{
			get { return OutputVm?.OutputImageViewerVm?.IsInitializing ?? false; }
			// Unlike the getter, the setter needs Initialize to have run, since it dereferences
			// OutputVm without a null check.
			set { OutputVm.OutputImageViewerVm.IsInitializing = value; }
		}

		public void TabClosed()
		{
			// Always unsubscribes; with no jobs left the view and view model are dropped,
			// otherwise they are kept.
			_undoRedoDataProvider.Project.RenderJobs.CollectionChanged -= ProjectRenderJobsCollectionChanged;

            if (_undoRedoDataProvider.Project.RenderJobs.Count().Equals(0))
			{
                OutputV = null;
                OutputVm = null;
            }
		}

		public void RenderCanceled()
		{
			// Removes the current job from the project; if the handler is still subscribed, its
			// Remove branch clears CurrentRenderJobDm and the job's list entry.
			_undoRedoDataProvider.Project.RenderJobs.Remove(CurrentRenderJobDm);
		}
	
	}
}
