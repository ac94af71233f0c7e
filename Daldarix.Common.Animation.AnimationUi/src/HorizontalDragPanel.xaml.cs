/*
 * Lays out child elements on a horizontal time axis and lets the user drag them to change their
 * time. Each child carries attached values such as `CurrentTime`, `CurrentDuration`,
 * `MaxCurrentTime`, `IsLoop` and `IsLocked`, and `ArrangeOverride` maps time to a left pixel using
 * `ViewStart`, the `TickWidth`/`TickLength` scale and a fixed left margin. A mouse press on a
 * child records where inside the child it was grabbed, captures the mouse and raises
 * `DraggingWillBegin`. Each following move converts the pointer position back to a time,
 * optionally snaps and clamps it, writes `CurrentTime` and raises `Dragging`; releasing the button
 * ends the drag and raises `DraggingDidEnd`. The field `dragElement` is non-null only while a drag
 * is in progress.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Common.Animation.AnimationUi.Timeline;
using Daldarix.Common.Base.Maths;

namespace Daldarix.Common.Animation.AnimationUi
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class HorizontalDragPanel : Canvas
    {
        /// <summary>
        /// Switched on while the pointer sits in an edge zone during a drag, ticking every 100 ms;
        /// `EndDragging` switches it off.
        /// </summary>
        private DispatcherTimer scrollTimer = new DispatcherTimer();
        /// <summary>
        /// Width of the right-hand edge zone; the left-hand zone in `OnMouseMove` uses a fixed 30
        /// pixels instead.
        /// </summary>
        private const double SCROLL_ZONE_WIDTH = 20d;
        /// <summary>
        /// Left pixel margin: time `ViewStart` is drawn at x = 10, not x = 0. Both time/pixel
        /// conversions apply it, so they remain inverses of each other.
        /// </summary>
        protected const double DEADSPACE = 10d;
        /// <summary>
        /// Pointer x inside the dragged element when the drag began. It is subtracted on every move
        /// so the element keeps its grip point under the pointer instead of jumping its left edge
        /// there.
        /// </summary>
        protected double dragOffset;
        protected UIElement dragElement;
        /// <summary>
        /// When false, `UpdateElement` only accepts times later than the element's current time, so
        /// a drag can move an element right but not left.
        /// </summary>
        protected bool canChangeTime = true;

        public HorizontalDragPanel()
        {
            scrollTimer.Interval = TimeSpan.FromMilliseconds(100);
            scrollTimer.Tick += Scrolling;

            // Clipping keeps children whose time lies outside the view range from being drawn
            // beyond the panel.
            this.ClipToBounds = true;
        }

        /// <summary>
        /// `AffectsMeasure` makes a change to the view range re-run layout, which repositions every
        /// child.
        /// </summary>
        public new static readonly DependencyProperty ViewStartProperty =
            TimelineRuler.ViewStartProperty.AddOwner(typeof (HorizontalDragPanel),
                                                     new FrameworkPropertyMetadata(0d,
                                                                                   FrameworkPropertyMetadataOptions.
                                                                                       AffectsMeasure));

        public new static readonly DependencyProperty ViewEndProperty =
            TimelineRuler.ViewEndProperty.AddOwner(typeof (HorizontalDragPanel),
                                                   new FrameworkPropertyMetadata(20d,
                                                                                 FrameworkPropertyMetadataOptions.
                                                                                     AffectsMeasure));

        /// <summary>
        /// `AffectsParentArrange` means setting this value on a child re-arranges this panel,
        /// moving the child to its new time.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty =
            DependencyProperty.RegisterAttached("CurrentTime",
                                                typeof (double),
                                                typeof (HorizontalDragPanel),
                                                new FrameworkPropertyMetadata(0.0,
                                                                              FrameworkPropertyMetadataOptions.
                                                                                  AffectsArrange |
                                                                              FrameworkPropertyMetadataOptions.
                                                                                  AffectsParentArrange, null,
                                                                              new CoerceValueCallback(
                                                                                  CoerceCurrentTime)));

        private static object CoerceCurrentTime(DependencyObject d, object value)
        {
            return value;
        }

        public static double GetCurrentTime(UIElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            // The property has a registered default of 0.0, so a child that was never given a time
            // reads 0, not `NaN`.
            return (double) (element.GetValue(CurrentTimeProperty) ?? double.NaN);
        }

        public static void SetCurrentTime(UIElement element, double value)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(CurrentTimeProperty, value);
        }

        /// <summary>
        /// The default of -1 means "no duration": `ArrangeOverride` only sets a child's width when
        /// this is zero or more.
        /// </summary>
        public static readonly DependencyProperty CurrentDurationProperty =
            DependencyProperty.RegisterAttached("CurrentDuration",
                                                typeof (double),
                                                typeof (HorizontalDragPanel),
                                                new PropertyMetadata(-1.0,
                                                                     OnCurrentDurationChanged,
                                                                     CoerceCurrentTime));

        private static void OnCurrentDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Re-arranging only happens when the element is a direct logical child of a panel;
                // an element nested inside another container or a template does not trigger it.
                if (element.Parent is HorizontalDragPanel)
                {
                    ((HorizontalDragPanel) element.Parent).InvalidateArrange();
                }
            }
        }

        public static double GetCurrentDuration(UIElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            return (double) (element.GetValue(CurrentDurationProperty) ?? 0);
        }

        public static void SetCurrentDuration(UIElement element, double value)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(CurrentDurationProperty, value);
        }

        /// <summary>
        /// The default of positive infinity means no upper limit; `UpdateElement` clamps dragged
        /// times to this value.
        /// </summary>
        public static readonly DependencyProperty MaxCurrentTimeProperty =
            DependencyProperty.RegisterAttached("MaxCurrentTime",
                                                typeof (double),
                                                typeof (HorizontalDragPanel),
                                                new PropertyMetadata(double.PositiveInfinity));

        public static double GetMaxCurrentTime(UIElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            return (double) (element.GetValue(MaxCurrentTimeProperty) ?? 0);
        }

        public static void SetMaxCurrentTime(UIElement element, double value)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(MaxCurrentTimeProperty, value);
        }

        public static readonly DependencyProperty MinCurrentTimeProperty =
            DependencyProperty.RegisterAttached("MinCurrentTime",
                                                typeof (double),
                                                typeof (HorizontalDragPanel),
                                                new PropertyMetadata(0.0));

        public static double GetMinCurrentTime(UIElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            return (double) (element.GetValue(MinCurrentTimeProperty) ?? 0);
        }

        public static void SetMinCurrentTime(UIElement element, double value)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(MinCurrentTimeProperty, value);
        }

        /// <summary>
        /// When set on a child that has a duration, `ArrangeOverride` stretches that child to the
        /// full panel width instead of sizing it from its duration.
        /// </summary>
        public static readonly DependencyProperty IsLoopProperty =
            DependencyProperty.RegisterAttached("IsLoop",
                                                typeof (bool),
                                                typeof (HorizontalDragPanel),
                                                new PropertyMetadata(false));

        public static bool GetIsLoop(UIElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool) (element.GetValue(IsLoopProperty) ?? false);
        }

        public static void SetIsLoop(UIElement element, bool value)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsLoopProperty, value);
        }

        /// <summary>
        /// Read in two places: on the panel itself, where it blocks every drag, and on each child,
        /// where `UpdateElement` refuses to move that child.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.RegisterAttached("IsLocked",
                                                typeof (bool),
                                                typeof (HorizontalDragPanel),
                                                new PropertyMetadata(false));

        public static bool GetIsLocked(UIElement element)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool) (element.GetValue(IsLockedProperty) ?? false);
        }

        public static void SetIsLocked(UIElement element, bool value)
        {
            if (element is null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(IsLockedProperty, value);
        }

        /// <summary>
        /// `SnapEnabled` and `SnapInterval` work together: while snapping is on, dragged times are
        /// rounded through `MathHelpers.QuantizeRound` with `SnapInterval`, and holding Shift alone
        /// inverts `SnapEnabled` for that move.
        /// </summary>
        public static readonly DependencyProperty SnapEnabledProperty =
            DependencyProperty.Register("SnapEnabled",
                                        typeof (bool),
                                        typeof (HorizontalDragPanel),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty SnapIntervalProperty =
            DependencyProperty.Register("SnapInterval",
                                        typeof (double),
                                        typeof (HorizontalDragPanel),
                                        new PropertyMetadata(0.0));

        /// <summary>
        /// `TickWidth` pixels correspond to `TickLength` time units; their ratio converts in both
        /// directions, so neither should be zero.
        /// </summary>
        public static readonly DependencyProperty TickLengthProperty =
            DependencyProperty.Register("TickLength",
                                        typeof (double),
                                        typeof (HorizontalDragPanel),
                                        new PropertyMetadata(0.0));

        public static readonly DependencyProperty TickWidthProperty =
            DependencyProperty.Register("TickWidth",
                                        typeof (double),
                                        typeof (HorizontalDragPanel),
                                        new PropertyMetadata(0.0));

        /// <summary>
        /// Direct routing raises the event only on this panel, and `Source` is set to the dragged
        /// child so handlers can tell which element moved.
        /// </summary>
        public static readonly RoutedEvent DraggingWillBeginEvent =
            EventManager.RegisterRoutedEvent("DraggingWillBegin",
                                             RoutingStrategy.Direct,
                                             typeof (RoutedEventHandler),
                                             typeof (HorizontalDragPanel));

        public event RoutedEventHandler DraggingWillBegin
        {
            add => AddHandler(DraggingWillBeginEvent, value);
            remove => RemoveHandler(DraggingWillBeginEvent, value);
        }

        public static readonly RoutedEvent DraggingDidEndEvent =
            EventManager.RegisterRoutedEvent("DraggingDidEnd",
                                             RoutingStrategy.Direct,
                                             typeof (RoutedEventHandler),
                                             typeof (HorizontalDragPanel));

        public event RoutedEventHandler DraggingDidEnd
        {
            add => AddHandler(DraggingDidEndEvent, value);
            remove => RemoveHandler(DraggingDidEndEvent, value);
        }

        public static readonly RoutedEvent DraggingEvent =
            EventManager.RegisterRoutedEvent("Dragging",
                                             RoutingStrategy.Direct,
                                             typeof (RoutedEventHandler),
                                             typeof (HorizontalDragPanel));

        public event RoutedEventHandler Dragging
        {
            add => AddHandler(DraggingEvent, value);
            remove => RemoveHandler(DraggingEvent, value);
        }

        private void ElementWillBeginDragging(object dragObject)
        {
            var args = new RoutedEventArgs(DraggingWillBeginEvent) { Source = dragObject };
            RaiseEvent(args);
        }

        private void ElementDidEndDragging(object dragObject)
        {
            var args = new RoutedEventArgs(DraggingDidEndEvent) { Source = dragObject };
            RaiseEvent(args);
        }

        private void ElementDragging(object dragObject)
        {
            var args = new RoutedEventArgs(DraggingEvent) { Source = dragObject };
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when an unhandled MouseLeftButtonDown routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The MouseButtonEventArgs that contains the event data. The event data reports that the left mouse button was pressed.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // This reads the attached `IsLocked` set on the panel itself, not on the clicked
            // child.
            if (GetIsLocked(this))
            {
                return;
            }

            UIElement newDragElement;

            if (!(e.Source is FrameworkElement eSourceFrameworkElement))
            {
                return;
            }

            // A click on a part inside a control template reports that part as the source. The
            // templated parent is preferred when it is a direct child, so the whole control is
            // dragged; only direct children can ever be dragged.
            if (eSourceFrameworkElement.TemplatedParent is null)
            {
                if (!Children.Contains(eSourceFrameworkElement))
                {
                    return;
                }

                newDragElement = eSourceFrameworkElement;
            }
            else
            {
                var templatedParent = (FrameworkElement)eSourceFrameworkElement.TemplatedParent;
                if (Children.Contains(templatedParent))
                {
                    newDragElement = templatedParent;
                }
                else if (Children.Contains(eSourceFrameworkElement))
                {
                    newDragElement = eSourceFrameworkElement;
                }
                else
                {
                    return;
                }
            }

            // The offset is relative to the element; for example, a press 8 pixels inside the
            // element's left edge gives 8.
            dragOffset = e.GetPosition(newDragElement).X;
            dragElement = newDragElement;

            // Capturing the mouse makes moves and the release still reach this panel when the
            // pointer leaves it, and marking the event handled stops it from bubbling further.
            Mouse.Capture(this);
            e.Handled = true;
            
            ElementWillBeginDragging(dragElement);
        }

        /// <summary>
        /// Invoked when an unhandled PreviewMouseLeftButtonUp routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The MouseButtonEventArgs that contains the event data. The event data reports that the left mouse button was released.</param>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The preview (tunnelling) event ends the drag before any child can handle the release
            // and swallow it.
            base.OnPreviewMouseLeftButtonUp(e);

            if (GetIsLocked(this) || dragElement is null)
            {
                return;
            }

            EndDragging();
        }

        /// <summary>
        /// Is called when an unhandled MouseMove routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The MouseEventArgs that contains the event data. This event data reports details about the mouse button that was pressed and the handled state.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // halt
            if (GetIsLocked(this) || dragElement == null)
            {
                return;
            }

            // If the release never arrived, a move with the button already up ends the drag here
            // instead of continuing it.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDragging();
                return;
            }

            Point currentPos = e.GetPosition(this);

            var scrollMargin = ActualWidth - SCROLL_ZONE_WIDTH;

            // With an `ActualWidth` of 500, the timer runs for x < 30 or x > 480.
            scrollTimer.IsEnabled = (currentPos.X < 30 || currentPos.X > scrollMargin);

            // The new left pixel of the element is the pointer position minus the grab offset.
            UpdateElement(dragElement, currentPos.X - dragOffset);

            ElementDragging(dragElement);
        }

        private void Scrolling(object sender, EventArgs e)
        {
        }

        public new double ViewStart
        {
            get => (double) GetValue(ViewStartProperty);
            set => SetValue(ViewStartProperty, value);
        }

        public new double ViewEnd
        {
            get => (double) GetValue(ViewEndProperty);
            set => SetValue(ViewEndProperty, value);
        }

        public double SnapInterval
        {
            get => (double) GetValue(SnapIntervalProperty);
            set => SetValue(SnapIntervalProperty, value);
        }

        public bool SnapEnabled
        {
            get => (bool) GetValue(SnapEnabledProperty);
            set => SetValue(SnapEnabledProperty, value);
        }

        public double TickLength
        {
            get => (double) GetValue(TickLengthProperty);
            set => SetValue(TickLengthProperty, value);
        }

        public double TickWidth
        {
            get => (double) GetValue(TickWidthProperty);
            set => SetValue(TickWidthProperty, value);
        }

        private void EndDragging()
        {
            // The event is raised before `dragElement` is cleared, so handlers receive the element
            // as `Source`.
            ElementDidEndDragging(dragElement);

            dragElement = null;

            // release mouse
            Mouse.Capture(null);

            scrollTimer.IsEnabled = false;
        }

        /// <summary> Updates the time of the object being dragged </summary>
        protected void UpdateElement(UIElement element, double x)
        {
            if (GetIsLocked(element))
            {
                return;
            }

            // Conversion to time already clamps the result to the range from 0 to `ViewEnd`.
            var currentTime = GetTimeFromLeft(x, ActualWidth);
            var useSnap = SnapEnabled;
            
            // test code to make adding keyframes easier
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                useSnap = !useSnap;
            }

            if (useSnap)
            {
                currentTime = MathHelpers.QuantizeRound(currentTime, SnapInterval);
            }

            var elementCurrentTime = GetCurrentTime(element);
            var maxCurrentTime = GetMaxCurrentTime(element);

            // Only the upper bound comes from the element here; the lower bound of 0 is applied by
            // `GetTimeFromLeft`.
            if (currentTime > maxCurrentTime)
            {
                currentTime = maxCurrentTime;
            }

            // With `canChangeTime` false, a time earlier than or equal to the current one is
            // dropped, but the panel is still re-arranged.
            if (canChangeTime || currentTime > elementCurrentTime)
            {
                SetCurrentTime(element, currentTime);

                var bindingExpression = BindingOperations.GetBindingExpression(element, CurrentTimeProperty);
                // Refreshing from the binding source means that, if the source adjusts the written
                // time, the element shows the source's value; with no binding this does nothing.
                bindingExpression?.UpdateTarget();
            }

            InvalidateArrange();
        }

        /// <summary> Returns TimeValue for X Position </summary>
        public double GetTimeFromLeft(double left, double width)
        {
            // Example: `TickLength` 5 and `TickWidth` 10 give 0.5 time units per pixel, so left =
            // 50 with `ViewStart` 0 gives (50 − 10) × 0.5 = 20.
            double ticksPerPixel = TickLength / TickWidth;
            double time = ((left - DEADSPACE) * ticksPerPixel) + ViewStart;

            // The lower clamp is 0, not `ViewStart`, so positions left of the margin map to time 0
            // even when the view starts later.
            if (time < 0)
            {
                return 0;
            }
            
            return time > ViewEnd ? ViewEnd : time;
        }

        public double GetLeftFromCurrentTime(UIElement element)
        {
            var time = GetCurrentTime(element);

            // Returning `NaN` tells `ArrangeOverride` to skip this child.
            if (double.IsNaN(time) || double.IsInfinity(time))
            {
                return double.NaN;
            }

            // This is the inverse of `GetTimeFromLeft`: with 2 pixels per unit, time 20 and
            // `ViewStart` 0 give 10 + 2 × 20 = 50.
            double pixelsPerTick = TickWidth / TickLength;
            return DEADSPACE + (pixelsPerTick * (time - ViewStart));
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required
        /// for child elements and determines a size for the
        /// </summary>
        /// <param name="constraint"> An upper limit Size that should not be exceeded.</param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Every child is measured so its `DesiredSize` is ready for arranging; each child must
            // be a `FrameworkElement` or the cast throws.
            foreach (FrameworkElement element in Children)
            {
                element.Measure(constraint);
            }

            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for the derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout. </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // With an empty or inverted view range, children are left to the plain `Canvas`
            // arrangement.
            if (ViewEnd - ViewStart <= 0)
            {
                return base.ArrangeOverride(finalSize);
            }

            foreach (FrameworkElement element in Children)
            {
                double left = GetLeftFromCurrentTime(element);

                if (double.IsNaN(left))
                {
                    continue;
                }

                double durationTicks = GetCurrentDuration(element);
                double desiredWidth = element.DesiredSize.Width;
                double height = finalSize.Height;

                if (durationTicks >= 0)
                {
                    bool isLoop = GetIsLoop(element);
                    // For example, a duration of 10 time units at 2 pixels per unit gives a width
                    // of 20 pixels; a looping child takes the full panel width instead.
                    element.Width = isLoop ? finalSize.Width : durationTicks * (TickWidth / TickLength);
                }

                // `Canvas.Left` is set as well, so the base `Canvas` arrange at the end places the
                // child at the same x.
                element.SetValue(LeftProperty, left);
                var finalRect = new Rect(left, 0, desiredWidth, height);
                element.Arrange(finalRect);
            }

            return base.ArrangeOverride(finalSize);
        }
    }
}
