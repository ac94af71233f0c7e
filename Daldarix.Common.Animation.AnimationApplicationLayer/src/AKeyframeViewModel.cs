/*
 * Abstract base for bindable keyframe view models, holding a frame time and a current flag and
 * raising property-change notifications for them. Setting FrameTime first lets FrameTimeChanging
 * subscribers replace the proposed value, then stores it, calls the subclass hook
 * OnFrameTimeChanged, and only then notifies bindings.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;


namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels {
	[Obfuscation(Exclude = true)]
	public abstract class AKeyframeViewModel : BindableObject, IKeyframeViewModel {
		public abstract Guid Guid { get; }
		public event EventHandler<ValueChangingEventArgs<double>> FrameTimeChanging;

		private double frameTime;
		public bool IsCurrent {
			get { return isCurrent; }
			set {
				if (isCurrent != value) {
					isCurrent = value;
					this.RaiseThisPropertyChanged(nameof(IsCurrent));
				}
			}
		}

		private bool isCurrent;
		public double FrameTime {
			get { return frameTime; }
			set {
				// While OnFrameTimeChanged runs, any assignment to FrameTime is ignored, so a hook
				// that writes back cannot recurse.
				if (this.internalChange) return;

				if (this.frameTime == value)
					return;

				var frameTimeDelta = value - this.frameTime;

				var args = new ValueChangingEventArgs<double>(nameof(FrameTime), this.frameTime, value);
				if (FrameTimeChanging != null) {
					FrameTimeChanging(this, args);

					// A handler may replace NewValue. For example, with frameTime 2, value 5 and
					// NewValue set to 4, the delta becomes 2 and frameTime ends at 4.
					if (args.NewValue != value)
						frameTimeDelta = args.NewValue - frameTime;
				}

				this.frameTime += frameTimeDelta;

				try {
					this.internalChange = true;
					this.OnFrameTimeChanged(this.frameTime);
				}
				finally {
					this.internalChange = false;
				}


				this.RaiseThisPropertyChanged(nameof(this.FrameTime));
			}
		}

		protected abstract void OnFrameTimeChanged(double t);

		private bool internalChange = false;


		/// <summary>
		/// The base getter always returns false and its setter discards the value.
		/// </summary>
		public virtual bool Hidden {
			get { return false; }
			set {
			}
		}


		/// <summary>
		/// Both tangent rules report Linear and ignore writes.
		/// </summary>
		public virtual AnimationKeyframeTangentRule TangentRuleIn {
			get { return AnimationKeyframeTangentRule.Linear; }
			set {
			}
		}

		public virtual AnimationKeyframeTangentRule TangentRuleOut {
			get { return AnimationKeyframeTangentRule.Linear; }
			set {
			}
		}

		#region IDisposable

		private bool _disposed = false;

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the first call sets the flag; later calls return at once.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (this._disposed)
				return;


			this._disposed = true;
		}

		public abstract Guid AnimationGuid { get; }


		#endregion
	}
}
