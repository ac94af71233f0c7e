using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	/// <summary>
	/// Collects the frames asked for the registered draw controllers and draws them together on
	/// the dispatcher of the thread that built the queueing, once the work that asked for them is
	/// done; a controller asked for several times before that draws once. Consecutive
	/// accumulation frames of a controller are counted from 0, so it knows which sample it draws.
	/// </summary>
	public class FrameQueueing : IFrameQueueing
	{
		private class Registration
		{
			public IDrawController Controller;
			public IDrawControl DrawControl;
			public bool Enabled = true;
			public QueueFrameType? QueuedFrame;
			public int AccumulationFrame;
		}

		private readonly List<Registration> registrations = new List<Registration>();

		private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

		private bool drawScheduled;

		public event EventHandler<DrawControlEventArgs> ControlAdded;
		public event EventHandler<DrawControlEventArgs> ControlRemoved;

		public event EventHandler FrameDrawing;
		public event EventHandler FrameDrawn;

		public event EventHandler<FrameDrawArgs> ControlDrawing;
		public event EventHandler<FrameDrawArgs> ControlDrawn;

		public IEnumerable<IDrawControl> RegisteredDrawControls
		{
			get
			{
				lock (registrations)
				{
					return registrations.Select(registration => registration.DrawControl).ToList();
				}
			}
		}

		/// <summary>
		/// When set, the frame events lose their handlers once a frame has been drawn.
		/// </summary>
		public bool UnsubscribeOnDraw { get; set; }

		/// <summary>
		/// A newly registered controller gets its first frame queued.
		/// </summary>
		public void RegisterDrawController(IDrawController controller, IDrawControl drawControl)
		{
			lock (registrations)
			{
				if (Find(controller) != null)
				{
					return;
				}
				registrations.Add(new Registration { Controller = controller, DrawControl = drawControl });
			}
			ControlAdded?.Invoke(this, new DrawControlEventArgs(drawControl));
			QueueFrameFor(controller);
		}

		public void UnregisterDrawController(IDrawController controller, IDrawControl drawControl)
		{
			lock (registrations)
			{
				Registration registration = Find(controller);
				if (registration == null || registration.DrawControl != drawControl)
				{
					return;
				}
				registrations.Remove(registration);
			}
			ControlRemoved?.Invoke(this, new DrawControlEventArgs(drawControl));
		}

		public bool IsDrawControllerPresent(IDrawController controller)
		{
			lock (registrations)
			{
				return Find(controller) != null;
			}
		}

		public void DisableDrawController(IDrawController controller)
		{
			lock (registrations)
			{
				Registration registration = Find(controller);
				if (registration != null)
				{
					registration.Enabled = false;
				}
			}
		}

		/// <summary>
		/// What changed while the controller was disabled is drawn now.
		/// </summary>
		public void EnableDrawController(IDrawController controller)
		{
			lock (registrations)
			{
				Registration registration = Find(controller);
				if (registration == null)
				{
					return;
				}
				registration.Enabled = true;
			}
			QueueFrameFor(controller);
		}

		public void QueueFrame()
		{
			QueueFrame(QueueFrameType.FullRedraw);
		}

		public void QueueFrame(QueueFrameType queueType)
		{
			lock (registrations)
			{
				foreach (Registration registration in registrations)
				{
					Queue(registration, queueType);
				}
			}
			ScheduleDraw();
		}

		public void QueueFrameFor(IDrawController controller)
		{
			QueueFrameFor(controller, QueueFrameType.FullRedraw);
		}

		/// <summary>
		/// A controller that is not registered has nothing to draw into, so nothing is queued.
		/// </summary>
		public void QueueFrameFor(IDrawController controller, QueueFrameType queueType)
		{
			lock (registrations)
			{
				Registration registration = Find(controller);
				if (registration == null)
				{
					return;
				}
				Queue(registration, queueType);
			}
			ScheduleDraw();
		}

		/// <summary>
		/// Draws every enabled controller now, with the frame queued for it or else a full redraw.
		/// </summary>
		public void DrawFrameImmediately()
		{
			Draw(true);
		}

		/// <summary>
		/// A later frame replaces an earlier one, but a partial frame (a repaint, the selection, the
		/// mouse-over) does not replace a full one, whose drawing holds it; two different partial
		/// frames make a full one.
		/// </summary>
		private static void Queue(Registration registration, QueueFrameType queueType)
		{
			QueueFrameType? queued = registration.QueuedFrame;
			if (queued == null || !IsPartial(queueType))
			{
				registration.QueuedFrame = queueType;
			}
			else if (IsPartial(queued.Value) && queued != queueType)
			{
				registration.QueuedFrame = QueueFrameType.FullRedraw;
			}
		}

		private static bool IsPartial(QueueFrameType frameType)
		{
			return frameType == QueueFrameType.PresentFrame || frameType == QueueFrameType.SelectionOnly || frameType == QueueFrameType.MouseOverDraw;
		}

		private void ScheduleDraw()
		{
			lock (registrations)
			{
				if (drawScheduled)
				{
					return;
				}
				drawScheduled = true;
			}
			dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Draw(false)));
		}

		private void Draw(bool drawAll)
		{
			List<FrameDrawArgs> frames = new List<FrameDrawArgs>();
			lock (registrations)
			{
				drawScheduled = false;
				foreach (Registration registration in registrations.Where(registration => registration.Enabled))
				{
					if (registration.QueuedFrame == null && !drawAll)
					{
						continue;
					}
					QueueFrameType frameType = registration.QueuedFrame ?? QueueFrameType.FullRedraw;
					registration.QueuedFrame = null;
					bool accumulation = frameType == QueueFrameType.AccumulationFrameVisible || frameType == QueueFrameType.AccumulationFrameNonVisible;
					registration.AccumulationFrame = accumulation ? registration.AccumulationFrame + 1 : 0;
					frames.Add(new FrameDrawArgs(registration.Controller, registration.DrawControl, frameType, accumulation ? registration.AccumulationFrame - 1 : 0));
				}
			}
			if (frames.Count == 0)
			{
				return;
			}

			FrameDrawing?.Invoke(this, EventArgs.Empty);
			foreach (FrameDrawArgs frame in frames)
			{
				ControlDrawing?.Invoke(this, frame);
				frame.DrawController.DoDrawing(frame.FrameType, frame.AccumulationFrameCount, true, new DummyProgressState());
				ControlDrawn?.Invoke(this, frame);
			}
			FrameDrawn?.Invoke(this, EventArgs.Empty);

			if (UnsubscribeOnDraw)
			{
				FrameDrawing = null;
				FrameDrawn = null;
				ControlDrawing = null;
				ControlDrawn = null;
			}
		}

		private Registration Find(IDrawController controller)
		{
			return registrations.FirstOrDefault(registration => registration.Controller == controller);
		}
	}
}
