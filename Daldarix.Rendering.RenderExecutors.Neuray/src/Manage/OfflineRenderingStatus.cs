/*
 * Holds the observable progress of an offline render for bound views: state text, resolution,
 * render and upload progress, elapsed time, frame counters and a pause flag. Most setters ignore
 * unchanged values and raise PropertyChanged through shared helpers. RemainingTimeEstimate is
 * computed on each read from the start time that RenderProgress records. Reset returns the
 * counters to their starting values between runs.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.General;
using Daldarix.LocalizationResources.ApplicationLayerResources;

using System;
using System.Reflection;
using System.ComponentModel;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	[Obfuscation(Exclude = true)]
	public class OfflineRenderingStatus : INotifyPropertyChanged
	{
		string			currentState = ApplicationLayerResource.VVM_Initializing_ProgressState;
		string			currentSeriesState = string.Empty;

		/// <summary>
		/// Starts at (-1, -1) until a resolution is assigned.
		/// </summary>
		Int2			currentResolution = new Int2(-1, -1);

		float			renderProgress;
		float			uploadProgress;
		TimeSpan		elaspedTime = TimeSpan.Zero;
		DateTime		renderingStartTime = DateTime.Now;

		int				frames;
		/// <summary>
		/// Is -1 until an animation frame has completed, and Reset sets it back to -1.
		/// </summary>
		int				animationFrameComplete = -1;
		bool			isPaused;

		public event PropertyChangedEventHandler PropertyChanged;

		public string CurrentState
		{
			get { return currentState; }
			set
			{
				if (currentState == value)
					return;

				currentState = value;

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "CurrentState");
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

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "CurrentSeriesState");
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

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "CurrentResolution");
			}
		}

		public float RenderProgress
		{
			get { return renderProgress; }
			set
			{
				if (renderProgress == value)
					return;

				// The clock restarts only when progress rises from zero or below to a positive
				// value. The estimate then measures time since real work began rather than since
				// construction.
				if (renderProgress <= 0.0f && value > 0.0f)
					renderingStartTime = DateTime.Now;

				renderProgress = value;

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "RenderProgress");
				// The estimate is derived from this value, so listeners are told to re-read it.
				PropertyChangedEventHandlerExtensions.RaisePropertyChanged(PropertyChanged, this, "RemainingTimeEstimate");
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

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "UploadProgress");
				// Upload and elapsed-time updates also raise the estimate. The estimate otherwise
				// changes only as the clock advances, so these updates make bound views refresh it
				// periodically.
				PropertyChangedEventHandlerExtensions.RaisePropertyChanged(PropertyChanged, this, "RemainingTimeEstimate");
			}
		}

		public TimeSpan ElapsedTime
		{
			get { return elaspedTime; }
			set
			{
				elaspedTime = value;

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "ElapsedTime");
				PropertyChangedEventHandlerExtensions.RaisePropertyChanged(PropertyChanged, this, "RemainingTimeEstimate");
			}
		}

		public DateTime RenderingStartTime
		{
			get { return renderingStartTime; }
			set
			{
				// Raises no notification, unlike the other setters.
				renderingStartTime = value;
			}
		}

		public TimeSpan RemainingTimeEstimate
		{
			get
			{
				// Extrapolates linearly, treating progress as a fraction where 1 means done. For
				// example, a render started 60 s ago at 0.25 gives 60000 × 0.75 / 0.25 = 180000
				// ms, or three minutes left.
				var processedTotalTime = (DateTime.Now - renderingStartTime).TotalMilliseconds;

				// Zero or negative progress yields zero, which also avoids dividing by zero.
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
				// There is no equality check here, so every assignment notifies, even with the
				// same value.
				frames = value;

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "Frames");
			}
		}

		public int AnimationFrameComplete
		{
			get { return animationFrameComplete; }
			set
			{
				animationFrameComplete = value;

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "AnimationFrameComplete");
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

				PropertyChangedEventHandlerExtensions.RaiseThisPropertyChanged(PropertyChanged, this, "IsPaused");
			}
		}

		public void Reset()
		{
			this.IsPaused = false;
			this.ElapsedTime = TimeSpan.Zero;
			this.AnimationFrameComplete = -1;

			this.Frames = 0;
			// Written to the field, so no RenderProgress or estimate event fires here. Leaving it
			// at zero means the next positive RenderProgress restarts the clock.
			this.renderProgress = 0.0f;
		}
	}
}
