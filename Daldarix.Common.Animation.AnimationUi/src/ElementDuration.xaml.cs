/*
 * Shows an element's duration and stretches the XAML border `loopOffsetBorder` to show the loop
 * end segment. When the data context changes, the control unsubscribes from any previous keyframe
 * animation view model and subscribes to the new one. A change to `LoopEndSegmentLength` or a
 * resize of the control then calls `UpdateLoopOffset`. That method converts the segment length
 * from time units to pixels using `TickWidth` and `TickLength`.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Animation.AnimationUi.Timeline;
using Daldarix.Common.Interfaces;

namespace Daldarix.Common.Animation.AnimationUi
{
    public partial class ElementDuration : UserControl
    {
        /// <summary>
        /// The view model this control is currently subscribed to. It is kept so the handler can be
        /// removed on the next data context change, and it is null when the data context is not an
        /// `IKeyframeAnimationViewModel`, which makes `UpdateLoopOffset` do nothing.
        /// </summary>
        private IKeyframeAnimationViewModel keyframeAnimationViewModel;

        public static readonly DependencyProperty TickWidthProperty =
            DependencyProperty.Register("TickWidth",
                                        typeof (double),
                                        typeof (ElementDuration),
                                        new PropertyMetadata(0.0, TickChanged));

        public static readonly DependencyProperty TickLengthProperty =
            DependencyProperty.Register("TickLength",
                                        typeof (double),
                                        typeof (ElementDuration),
                                        new PropertyMetadata(0.0, TickChanged));

        public static readonly DependencyProperty FramesProperty =
            DependencyProperty.Register("Frames",
                                        typeof (ICountableEnumerable<IKeyframeViewModel>),
                                        typeof (ElementDuration));

        /// <summary>
        /// `AddOwner` reuses `TimelineRuler`'s property identifier, so bindings and setters keyed
        /// on that property also apply here; this metadata only sets the default for this type.
        /// </summary>
        public new static readonly DependencyProperty ViewStartProperty =
            TimelineRuler.ViewStartProperty.AddOwner(typeof (ElementDuration), new PropertyMetadata(0.0, TickChanged));

        public new static readonly DependencyProperty ViewEndProperty =
            TimelineRuler.ViewEndProperty.AddOwner(typeof (ElementDuration), new PropertyMetadata(0.0, TickChanged));

        private static void TickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ElementDuration()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the old view model first, so its `PropertyChanged` no longer calls into
            // this control or keeps a reference to it through the event.
            if (keyframeAnimationViewModel != null)
            {
                keyframeAnimationViewModel.PropertyChanged -= KeyframeAnimationViewModelPropertyChanged;
            }

            keyframeAnimationViewModel = e.NewValue as IKeyframeAnimationViewModel;

            if (keyframeAnimationViewModel is null)
            {
                return;
            }
            keyframeAnimationViewModel.PropertyChanged += KeyframeAnimationViewModelPropertyChanged;
        }

        private void KeyframeAnimationViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property feeds the loop offset, so all other notifications are ignored.
            if (e.PropertyName == nameof(IKeyframeAnimationViewModel.LoopEndSegmentLength))
            {
                UpdateLoopOffset();
            }
        }

        public double TickWidth
        {
            get => (double) GetValue(TickWidthProperty);
            set => SetValue(TickWidthProperty, value);
        }

        public double TickLength
        {
            get => (double) GetValue(TickLengthProperty);
            set => SetValue(TickLengthProperty, value);
        }

        public double ViewStart
        {
            get => (double) GetValue(ViewStartProperty);
            set => SetValue(ViewStartProperty, value);
        }

        public double ViewEnd
        {
            get => (double) GetValue(ViewEndProperty);
            set => SetValue(ViewEndProperty, value);
        }

        public ICountableEnumerable<IKeyframeViewModel> Frames
        {
            get => (ICountableEnumerable<IKeyframeViewModel>) GetValue(FramesProperty);
            set => SetValue(FramesProperty, value);
        }

        /// <summary>
        /// Raises the SizeChanged event, using the specified information as part of the eventual event data.
        /// </summary>
        /// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The border is recomputed on every resize, not only on view model notifications, and
            // this runs before the base class raises `SizeChanged`.
            UpdateLoopOffset();
            
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void UpdateLoopOffset()
        {
            if (keyframeAnimationViewModel is null)
            {
                return;
            }
            // Pixels per time unit is `TickWidth / TickLength`; for example, a segment of 30 with
            // `TickWidth` 10 and `TickLength` 5 gives 30 × 10 / 5 = 60 pixels.
            double lengthCorrection = keyframeAnimationViewModel.LoopEndSegmentLength * TickWidth / TickLength;
            // A negative segment length is clamped to zero, so the border collapses instead of
            // taking a negative width.
            var actualLengthCorrection = System.Math.Max(lengthCorrection, 0);
            loopOffsetBorder.Width = actualLengthCorrection;
            // A negative right margin equal to the width lets the border reach past the control's
            // right edge by exactly its own width.
            loopOffsetBorder.Margin = new Thickness(0, 1, -actualLengthCorrection, 0);
        }
    }
}
