using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.General;

using System;
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	[Obfuscation(Exclude = true)]
	public class OfflineRenderingStatus : INotifyPropertyChanged
	{
		JobStatus		currentState = JobStatus.NotStarted;
		string			currentSeriesState = string.Empty;

		Int2			currentResolution = new Int2(-1, -1);

		float			renderProgress;
		float			uploadProgress;
		TimeSpan		elaspedTime = TimeSpan.Zero;
		DateTime		renderingStartTime = DateTime.Now;

		int				frames;
		int				renderUpdateCount;
		/// <summary>
		/// Stays -1 until a frame completes, and Reset restores it.
		/// </summary>
		int				animationFrameComplete = -1;
		bool			isPaused;
		string			savedImagePath;

		public event PropertyChangedEventHandler PropertyChanged;

		public JobStatus CurrentState
		{
			get { return currentState; }
			set
			{
				if (currentState == value)
					return;

				currentState = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "CurrentState");
			}
		}

		public string CurrentSeriesState
		{
			get { return currentSeriesState; }
			set
			{
				if (currentSeriesState == value)
					return;

				currentSeriesState = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "CurrentSeriesState");
			}
		}

		public Int2 CurrentResolution
		{
			get { return currentResolution; }
			set
			{
				if (currentResolution == value)
					return;

				currentResolution = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "CurrentResolution");
			}
		}

		public float RenderProgress
		{
			get { return renderProgress; }
			set
			{
				if (renderProgress == value)
					return;

				// The clock restarts only when progress first rises above zero, so the estimate
				// counts from actual rendering, not from job setup.
				if (renderProgress <= 0.0f && value > 0.0f)
					renderingStartTime = DateTime.Now;

				renderProgress = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "RenderProgress");
				// The estimate is derived from progress, so its listeners are told too.
				PropertyChanged.RaisePropertyChanged(this, "RemainingTimeEstimate");
			}
		}

		public float UploadProgress
		{
			get { return uploadProgress; }
			set
			{
				if (uploadProgress == value)
					return;

				uploadProgress = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "UploadProgress");
				PropertyChanged.RaisePropertyChanged(this, "RemainingTimeEstimate");
			}
		}

		public TimeSpan ElapsedTime
		{
			get { return elaspedTime; }
			// Unlike the guarded setters, this always raises, even when the value is unchanged.
			set
			{
				elaspedTime = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "ElapsedTime");
				PropertyChanged.RaisePropertyChanged(this, "RemainingTimeEstimate");
			}
		}

		public DateTime RenderingStartTime
		{
			get { return renderingStartTime; }
			set
			{
				// Raises nothing, so the estimate is not refreshed here.
				renderingStartTime = value;
			}
		}

		public TimeSpan RemainingTimeEstimate
		{
			get
			{
				var processedTotalTime = (DateTime.Now - renderingStartTime).TotalMilliseconds;

				// Progress is a fraction of 1, and the estimate scales the time spent so far by
				// the part still left. For example, 60 s spent at 0.25 gives 60 × 0.75 / 0.25 =
				// 180 s remaining.
				if (renderProgress <= 0.0f)
					return TimeSpan.Zero;

				return TimeSpan.FromMilliseconds((processedTotalTime * (1.0f - renderProgress)) / renderProgress);
			}
		}

		public int Frames
		{
			get { return frames; }
			set
			{
				frames = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "Frames");
			}
		}

		/// <summary>
		/// The renderer's count of image updates for the current frame.
		/// </summary>
		public int RenderUpdateCount
		{
			get { return renderUpdateCount; }
			set
			{
				renderUpdateCount = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "RenderUpdateCount");
			}
		}

		public int AnimationFrameComplete
		{
			get { return animationFrameComplete; }
			set
			{
				animationFrameComplete = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "AnimationFrameComplete");
			}
		}

		public bool IsPaused
		{
			get { return isPaused; }
			set
			{
				if (isPaused == value)
					return;

				isPaused = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "IsPaused");
			}
		}

		/// <summary>
		/// The file written by the last save requested during rendering.
		/// </summary>
		public string SavedImagePath
		{
			get { return savedImagePath; }
			set
			{
				if (savedImagePath == value)
					return;

				savedImagePath = value;

				PropertyChanged.RaiseThisPropertyChanged(this, "SavedImagePath");
			}
		}

		public void Reset()
		{
			this.IsPaused = false;
			this.ElapsedTime = TimeSpan.Zero;
			this.AnimationFrameComplete = -1;

			this.Frames = 0;
			// This writes the field directly, so no RenderProgress event is raised, and the next
			// positive value restarts the clock.
			this.renderProgress = 0.0f;
		}
	}
}
