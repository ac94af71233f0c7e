/*
 * Renders project frames into a WPF draw control's D3DImage through the shared frame queueing
 * service. The controller registers with the queue only while a control is set and visible, and
 * unregisters when the control hides, is disposed, or the controller itself is disposed. Each
 * frame is bracketed: SetFrameDrawTarget locks the D3DImage and draws into it, then
 * FinishSetFrameDrawTarget marks it dirty and unlocks it, so the two must run in that order.
 */
using System;
using System.Windows;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Graphics.Framework;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.ProjectDrawing.Controls
{
    public class ProjectViewDrawingControllerWpf : ProjectViewDrawingController, IDisposable
    {
        private bool _disposed;
        public ProjectViewDrawingControllerWpf(IProjectSelection projectSelection,
                                                IFrameQueueing frameQueueing,
                                                IProjectCurrents projectCurrents, 
                                                IProjectDocument projectDocument,
                                                IChanges changes,
                                                IDrawingManager drawingManager, 
                                                DrawingSettings drawingSettings, 
                                                IProjectDrawingManager projectDrawingManager
                                                )
            : base(projectSelection, frameQueueing, projectCurrents, projectDocument, changes, drawingManager, drawingSettings, projectDrawingManager)
        {
        }

        /// <summary>
        /// The control is cast to UIElement to watch visibility, so a control that is not a
        /// UIElement throws InvalidCastException. Calling AttachToFrameQueueing twice adds no
        /// second registration, because IsDrawControllerPresent blocks it.
        /// </summary>
        public override void SetControlTarget(IDrawControl dc)
        {
            DrawControl = dc;

            AttachToFrameQueueing();

            if (DrawControl != null)
            {
                DrawControl.Disposed += drawControl_Disposed;
                ((UIElement)DrawControl).IsVisibleChanged += drawControl_IsVisibleChanged;
            }

            AttachToFrameQueueing();
        }

        protected override void SetFrameDrawTarget(QueueFrameType queuedFrameType, BaseFrameContext frameContext)
        {
            // The lock stays held until FinishSetFrameDrawTarget releases it.
            DrawControl.D3DImage.Lock();

            frameContext.DrawIntoD3DImage(DrawControl.D3DImage, DrawControl.PixelResolution);
        }

        protected override void FinishSetFrameDrawTarget()
        {
            // The dirty rectangle spans the whole surface, e.g. an 800x600 image gives
            // Int32Rect(0, 0, 800, 600), so the full frame is shown again.
            DrawControl.D3DImage.AddDirtyRect(new Int32Rect(0, 0, DrawControl.D3DImage.PixelWidth, DrawControl.D3DImage.PixelHeight));

            DrawControl.D3DImage.Unlock();
        }

        /// <summary>
        /// WPF presents the D3DImage itself once it is marked dirty and unlocked, so this step does
        /// nothing.
        /// </summary>
        public override void DoDrawingPresentation()
        {
            return;            
        }

        void drawControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (FrameQueueing == null)
            {
                return;
            }

            // Hidden controls leave the queue so no frames are drawn for them, and they rejoin
            // when shown again.
            if (DrawControl.IsVisible)
            {
                AttachToFrameQueueing();
            }
            else
            {
                DetachFromFrameQueueing();
            }
        }

        void drawControl_Disposed(object sender, EventArgs eventArgs)
        {
            DetachFromFrameQueueing();
        }

        private void AttachToFrameQueueing()
        {
            // Each guard skips registration: no control, a hidden control, no queue, or already
            // registered.
            if (DrawControl == null)
            {
                return;
            }

            if (!DrawControl.IsVisible)
            {
                return;
            }

            if (FrameQueueing == null)
            {
                return;
            }

            if (FrameQueueing.IsDrawControllerPresent(this))
            {
                return;
            }

            FrameQueueing.RegisterDrawController(this, DrawControl);
        }

        private void DetachFromFrameQueueing()
        {
            if (FrameQueueing != null && FrameQueueing.IsDrawControllerPresent(this))
            {
                FrameQueueing.UnregisterDrawController(this, DrawControl);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the controller detaches only once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                DetachFromFrameQueueing();
            }

            _disposed = true;
        }
    }
}
