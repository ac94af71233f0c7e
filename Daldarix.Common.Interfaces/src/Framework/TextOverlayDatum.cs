/*
 * Keeps overlay text entries, anchored either at 2D window points or at 3D points, that stay alive
 * for a frame count. SetText adds an entry or updates an existing one by identifier. FrameDrawn
 * counts every entry down and drops expired ones, and RemoveText deletes one by identifier.
 * Entries raise PropertyChanged only when a value actually changes. A static helper separately
 * pushes manipulator label visibility, cursor, text and position onto the IViewportViewModel taken
 * from a view context.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Shared text, color and frame count for both overlay kinds. Each setter returns early on an
    /// equal value, so listeners see only real changes. Identifier raises no notification.
    /// </summary>
    public abstract class TextOverlayDatum : INotifyPropertyChanged
    {
        public string Identifier { get; set; }
        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                    return;
                text = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }
        /// <summary>
        /// Remaining frames: FrameDrawn decrements this first and removes the entry once it drops
        /// below zero. A value of N therefore survives N FrameDrawn calls and goes on call N+1; 0
        /// means it is removed on the next call.
        /// </summary>
        private int frames;
        public int Frames
        {
            get { return frames; }
            set
            {
                if (frames == value)
                    return;
                frames = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }
        private Color4 color;
        public Color4 Color
        {
            get { return color; }
            set
            {
                if (color == value)
                    return;
                color = value;
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// For derived setters: CallerMemberName supplies the calling property's name, for example
        /// "Point".
        /// </summary>
        protected void RaiseThisPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged.RaisePropertyChanged(this, propertyName);
        }
    }

    /// <summary>
    /// Overlay entry anchored at a WPF window point.
    /// </summary>
    public class TextOverlayDatum2D : TextOverlayDatum
    {
        private global::System.Windows.Point point;
        public global::System.Windows.Point Point
        {
            get { return point; }
            set
            {
                if (point == value)
                    return;
                point = value;
                RaiseThisPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Overlay entry anchored at a Float3 point.
    /// </summary>
    public class TextOverlayDatum3D : TextOverlayDatum
    {
        private Float3 point;
        public Float3 Point
        {
            get { return point; }
            set
            {
                if (point == value)
                    return;
                point = value;
                RaiseThisPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The 2D and 3D entries live in separate collections and identifiers are matched in each one
    /// independently, so the same identifier can appear once in each.
    /// </summary>
    public class TextOverlayData : ITextOverlayData
    {
        public ObservableCollection<TextOverlayDatum2D> Texts2D { get { return texts2d; } }
        public ObservableCollection<TextOverlayDatum3D> Texts3D { get { return texts3d; } }

        private ObservableCollection<TextOverlayDatum2D> texts2d = new ObservableCollection<TextOverlayDatum2D>();
        private ObservableCollection<TextOverlayDatum3D> texts3d = new ObservableCollection<TextOverlayDatum3D>();

        /// <summary>
        /// Linear search by identifier. The first match gets new point, text and color. Otherwise a
        /// new entry is appended.
        /// </summary>
        public void SetText(string textId, global::System.Windows.Point at, Color4 color, string text, int frames)
        {
            foreach (var datum in texts2d)
            {
                if (datum.Identifier == textId)
                {
                    datum.Point = at;
                    datum.Text = text;
                    datum.Color = color;
                    // Frames are added rather than replaced: an entry with 2 frames left, set
                    // again with 3, ends with 5.
                    datum.Frames += frames;
                    return;
                }
            }
            texts2d.Add(new TextOverlayDatum2D
            {
                Identifier = textId,
                Point = at,
                Text = text,
                Frames = frames,
                Color = color
            });
        }
        /// <summary>
        /// Same add-or-update rule as the 2D overload, applied to the 3D list.
        /// </summary>
        public void SetText(string textId, Float3 at, Color4 color, string text, int frames)
        {
            foreach (var datum in texts3d)
            {
                if (datum.Identifier == textId)
                {
                    datum.Point = at;
                    datum.Text = text;
                    datum.Color = color;
                    datum.Frames += frames;
                    return;
                }
            }
            texts3d.Add(new TextOverlayDatum3D
            {
                Identifier = textId,
                Point = at,
                Text = text,
                Frames = frames,
                Color = color
            });
        }
        /// <summary>
        /// Removes only the first match, searching the 2D list before the 3D list. A 3D entry with
        /// the same identifier as a removed 2D entry is kept.
        /// </summary>
        public void RemoveText(string textId)
        {
            foreach (var datum in texts2d)
            {
                if (datum.Identifier == textId)
                {
                    // Returning right after Remove matters: continuing the foreach over a modified
                    // ObservableCollection would throw InvalidOperationException.
                    texts2d.Remove(datum);
                    return;
                }
            }
            foreach (var datum in texts3d)
            {
                if (datum.Identifier == textId)
                {
                    texts3d.Remove(datum);
                    return;
                }
            }
        }
        /// <summary>
        /// Doomed entries are collected first and removed after each loop, because removing during
        /// the foreach would throw.
        /// </summary>
        public void FrameDrawn()
        {
            List<TextOverlayDatum2D> rm2d = new List<TextOverlayDatum2D>();
            foreach (var datum in texts2d)
            {
                // The decrement comes before the test, so every entry's Frames changes and raises
                // PropertyChanged on each call.
                if (--datum.Frames < 0)
                    rm2d.Add(datum);
            }
            foreach (var datum in rm2d)
                texts2d.Remove(datum);

            List<TextOverlayDatum3D> rm3d = new List<TextOverlayDatum3D>();
            foreach (var datum in texts3d)
            {
                if (--datum.Frames < 0)
                    rm3d.Add(datum);
            }
            foreach (var datum in rm3d)
                texts3d.Remove(datum);
        }
    }

    /// <summary>
    /// The first three methods do nothing when the context is null or yields no view model. The
    /// overloads that take a context and then call SetText or SetPosition call Get directly, so
    /// they need a non-null context and a view model.
    /// </summary>
    public static class TextOverlayHelper_Manipulator
    {
        public static void SetVisibility(bool isVisible, ManipulateModes cursorOverride, Daldarix.Common.Interfaces.Contexts.IViewBaseContext context)
        {
            var viewportViewModel = context?.Get<Daldarix.Common.Interfaces.ViewModels.IViewportViewModel>();
            if (viewportViewModel != null)
            {
                viewportViewModel.ShowManipulatorLabel = isVisible;
                viewportViewModel.ManipulatorCursorOverride = cursorOverride;
            }
        }
        public static void SetVisibility(bool isVisible, Daldarix.Common.Interfaces.Contexts.IViewBaseContext context)
        {
            var viewportViewModel = context?.Get<Daldarix.Common.Interfaces.ViewModels.IViewportViewModel>();
            if (viewportViewModel != null)
            {
                viewportViewModel.ShowManipulatorLabel = isVisible;
            }
        }
        public static void SetCursor(ManipulateModes cursorOverride, Daldarix.Common.Interfaces.Contexts.IViewBaseContext context)
        {
            var viewportViewModel = context?.Get<Daldarix.Common.Interfaces.ViewModels.IViewportViewModel>();
            if (viewportViewModel != null)
            {
                viewportViewModel.ManipulatorCursorOverride = cursorOverride;
            }
        }
        /// <summary>
        /// Resolves the viewport view model from the context, then delegates to the overload below.
        /// </summary>
        public static void SetText(string text, global::System.Windows.Point at, bool isLeft, Color4 color, Daldarix.Common.Interfaces.Contexts.IViewBaseContext context)
        {
            SetText(text, at, isLeft, color, context.Get<Daldarix.Common.Interfaces.ViewModels.IViewportViewModel>());
        }
        /// <summary>
        /// Sets label text, position and side on the view model; the view model must not be null.
        /// </summary>
        public static void SetText(string text, global::System.Windows.Point at, bool isLeft, Color4 color, Daldarix.Common.Interfaces.ViewModels.IViewportViewModel viewportViewModel)
        {
            viewportViewModel.ManipulatorLabelText = text;
            viewportViewModel.ManipualtorLabelPosition = at;
            viewportViewModel.ManipulatorLabelPositionIsLeft = isLeft;
        }
        /// <summary>
        /// Resolves the view model from the context and moves the label without changing its text.
        /// </summary>
        public static void SetPosition(global::System.Windows.Point at, bool isLeft, Daldarix.Common.Interfaces.Contexts.IViewBaseContext context)
        {
            SetPosition(at, isLeft, context.Get<Daldarix.Common.Interfaces.ViewModels.IViewportViewModel>());
        }
        public static void SetPosition(global::System.Windows.Point at, bool isLeft, Daldarix.Common.Interfaces.ViewModels.IViewportViewModel viewportViewModel)
        {
            viewportViewModel.ManipualtorLabelPosition = at;
            viewportViewModel.ManipulatorLabelPositionIsLeft = isLeft;
        }
    }
}
