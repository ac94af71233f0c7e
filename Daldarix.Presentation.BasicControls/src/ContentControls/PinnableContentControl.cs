/*
 * A content control that can be unpinned so it slides out of place, and slides back while the
 * mouse is over it; it also acts as a drag source that raises a bubbling routed event carrying the
 * dragged item's data. Offset and OffsetDirection shape hideTransform, and showTransform stays at
 * zero. Mouse enter and leave swap RenderTransform between the two and toggle the "HitArea"
 * canvas, which is visible while the control is hidden and collapsed otherwise. Dragging starts on
 * a press over an element marked with the attached drag-source property: the mouse is captured,
 * and once the move passes the system drag distance, capture is released and the event is raised.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.ContentControls {
    /// <summary>
    /// Items is never null: a null list becomes an empty ArrayList.
    /// </summary>
    public class PinnableContentControlItemEventArgs : RoutedEventArgs {
        public PinnableContentControlItemEventArgs(RoutedEvent routedEvent, IList items) : base(routedEvent) {
            Items = items ?? new ArrayList();
        }
        public IList Items { get; private set; }
    }

    [TemplatePart(Name = "HitArea", Type = typeof(Canvas))]
    public class PinnableContentControl : ContentControl {
        private Canvas hitArea;
        /// <summary>
        /// Defaults to true, so the control starts in its shown position.
        /// </summary>
        private static readonly DependencyProperty PinnedProperty = DependencyProperty.Register(
            "Pinned", 
            typeof(bool), 
            typeof(PinnableContentControl), 
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// "Y", compared case-insensitively, moves the hidden control vertically; any other value,
        /// including empty, moves it along X.
        /// </summary>
        private static readonly DependencyProperty OffsetDirectionProperty = DependencyProperty.Register(
            "OffsetDirection", 
            typeof(string), 
            typeof(PinnableContentControl), 
            new FrameworkPropertyMetadata("Y", 
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, 
                OnOffsetDirectionChanged));
        /// <summary>
        /// The default of -60 matches the hideTransform Y set in the constructor; with direction
        /// "Y", the hidden control sits 60 units above its shown place.
        /// </summary>
        private static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset",
            typeof(double),
            typeof(PinnableContentControl),
            new FrameworkPropertyMetadata(-60.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                OnOffsetChanged));
        /// <summary>
        /// CornerRadius order is top-left, top-right, bottom-right, bottom-left, so the default
        /// rounds only the two bottom corners, by 8.
        /// </summary>
        private static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius", 
            typeof(CornerRadius), typeof(PinnableContentControl),
            new FrameworkPropertyMetadata(new CornerRadius(0, 0, 8, 8)));

        public static readonly DependencyProperty BorderOpacityProperty = DependencyProperty.Register(
            "BorderOpacity",
            typeof(double),
            typeof(PinnableContentControl),
            new UIPropertyMetadata(1.0));

        /// <summary>
        /// Marks elements inside the control where a press may start a drag;
        /// GetDraggableObjectAtPoint looks for it from the hit element upward.
        /// </summary>
        public static readonly DependencyProperty IsPinnableContentControlDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsPinnableContentControlDragSource", 
            typeof(bool), 
            typeof(PinnableContentControl), 
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Bubbles from this control, so handlers can be added on any ancestor through
        /// AddListViewItemsDragHandler.
        /// </summary>
        public static readonly RoutedEvent PinnableContentControlItemDragEvent = EventManager.RegisterRoutedEvent("PinnableContentControlItemDrag",
            RoutingStrategy.Bubble, typeof(PinnableContentControlItemEventHandler),
                typeof(PinnableContentControl));

        /// <summary>
        /// These instances are assigned straight to RenderTransform, so when SetupOffset rewrites
        /// hideTransform, a control that is already hidden moves at once.
        /// </summary>
        private readonly TranslateTransform showTransform = new TranslateTransform();
        private readonly TranslateTransform hideTransform = new TranslateTransform();

        public PinnableContentControl() {
            MouseEnter += PinnableContentControlMouseEnter;
            MouseLeave += PinnableContentControlMouseLeave;
            showTransform.Y = 0;
            showTransform.X = 0;

            // Property callbacks do not fire for default values, so the hidden position for the
            // default Offset and direction is set here.
            hideTransform.Y = -60.0;
            hideTransform.X = 0;
        }

        ~PinnableContentControl() {
            MouseEnter -= PinnableContentControlMouseEnter;
            MouseLeave -= PinnableContentControlMouseLeave;
        }

        /// <summary>
        /// The extra work in this setter runs only through the CLR property; a binding or a direct
        /// SetValue on PinnedProperty skips it.
        /// </summary>
        public bool Pinned {
            get { return (bool)GetValue(PinnedProperty); }
            set {
                SetValue(PinnedProperty, value);
                // Pinning snaps the control back to its shown position.
                if (value && !showTransform.Equals(RenderTransform)) {
                    RenderTransform = showTransform;
                }

                // Running enter and then leave re-evaluates the state. When pinned, both collapse
                // the hit area. When unpinned, enter shows the control and leave then hides it and
                // shows the hit area, so unpinning hides the control at once even with the mouse
                // over it.
                PinnableContentControlMouseEnter(null, null);
                PinnableContentControlMouseLeave(null, null);
            }
        }

        private static void OnOffsetDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var control = (PinnableContentControl)d;
            // A null direction becomes an empty string, which SetupOffset treats as X.
            control.SetupOffset(control.Offset, e.NewValue == null ? string.Empty : e.NewValue.ToString());
        }

        public string OffsetDirection {
            get { return GetValue(OffsetDirectionProperty).ToString(); }
            set { SetValue(OffsetDirectionProperty, value); }
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var control = (PinnableContentControl)d;
            control.SetupOffset((double)e.NewValue, control.OffsetDirection);
        }

        private void SetupOffset(double offset, string direction) {
            // Example: Offset -60 with "y" gives hideTransform (0, -60); with "X" it gives (-60,
            // 0).
            if (string.Compare(direction, "Y", StringComparison.InvariantCultureIgnoreCase) == 0) {
                hideTransform.Y = offset;
                hideTransform.X = 0;
            } else {
                hideTransform.X = offset;
                hideTransform.Y = 0;
            }
        }
        public double Offset {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public CornerRadius CornerRadius {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public double BorderOpacity {
            get { return (double)GetValue(BorderOpacityProperty); }
            set { SetValue(BorderOpacityProperty, value); }
        }

        public static void SetIsPinnableContentControlDragSource(UIElement element, bool value) {
            element.SetValue(IsPinnableContentControlDragSourceProperty, value);
        }

        public static bool GetIsPinnableContentControlDragSource(UIElement element) {
            return (bool)element.GetValue(IsPinnableContentControlDragSourceProperty);
        }

        public static void AddListViewItemsDragHandler(DependencyObject d, PinnableContentControlItemEventHandler handler) {
            if (d is UIElement ch) {
                ch.AddHandler(PinnableContentControlItemDragEvent, handler);
            }
        }

        public static void RemoveListViewItemsDragHandler(DependencyObject d, PinnableContentControlItemEventHandler handler) {
            if (d is UIElement ch) {
                ch.RemoveHandler(PinnableContentControlItemDragEvent, handler);
            }
        }

        static PinnableContentControl() {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PinnableContentControl), new FrameworkPropertyMetadata(typeof(PinnableContentControl)));
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // If the template has no HitArea canvas, this stays null and both mouse handlers
            // return early. SetupOffset syncs the transform with values set before the template
            // existed.
            hitArea = Template.FindName("HitArea", this) as Canvas;
            SetupOffset(Offset, OffsetDirection);
        }

        /// <summary>
        /// Offset negated, e.g. -60 becomes 60.
        /// </summary>
        public double InverseOffset {
            get {
                return Offset * -1;
            }
        }

        private void PinnableContentControlMouseLeave(object sender, MouseEventArgs e) {
            if (hitArea == null) {
                return;
            }

            // Leaving an unpinned control slides it out and exposes the hit area; a pinned control
            // stays put and the hit area stays collapsed.
            if (!Pinned) {
                RenderTransform = hideTransform;
                hitArea.Visibility = Visibility.Visible;
            } else {
                hitArea.Visibility = Visibility.Collapsed;
            }
        }

        void PinnableContentControlMouseEnter(object sender, MouseEventArgs e) {
            if (hitArea == null) {
                return;
            }

            if (!Pinned) {
                RenderTransform = showTransform;
            }
            // The hit area is collapsed whenever the mouse is over the control, pinned or not.
            hitArea.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Drag state: the drag source under the press, and the press position in this control's
        /// coordinates.
        /// </summary>
        private FrameworkElement itemUnderMouseAtMouseDown;
        private Point dragDropStartPoint;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            Point currentPosition = e.MouseDevice.GetPosition(this);
            itemUnderMouseAtMouseDown = null;
            // Capture is taken only when the press lands on a drag source, so later moves reach
            // this control even outside its bounds; the base call still lets the press reach
            // children.
            itemUnderMouseAtMouseDown = GetDraggableObjectAtPoint(currentPosition);
            if (itemUnderMouseAtMouseDown != null) {
                dragDropStartPoint = currentPosition;
                CaptureMouse();
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            // A press on a drag source that ends without a drag still holds the capture taken on
            // mouse down, so it is released here.
            if (itemUnderMouseAtMouseDown != null) {
                itemUnderMouseAtMouseDown = null;
                ReleaseMouseCapture();
            }
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Hit-tests in this control's coordinates, then walks visual parents and returns the first
        /// element marked as a drag source. It returns null when no marked element is found or when
        /// a parent is not a FrameworkElement.
        /// </summary>
        public FrameworkElement GetDraggableObjectAtPoint(Point p) {
            var element = InputHitTest(p) as FrameworkElement;
            while (element != null) {
                if (GetIsPinnableContentControlDragSource(element)) {
                    return element;
                }
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// True only while ReleaseMouseCapture runs, so a move handled during that call returns
        /// without starting a second drag.
        /// </summary>
        bool initiatingDrag;
        protected override void OnPreviewMouseMove(MouseEventArgs e) {
            base.OnPreviewMouseMove(e);

            if (e.LeftButton != MouseButtonState.Pressed) {
                return;
            }

            Point currentPosition = e.MouseDevice.GetPosition(this);
            if (itemUnderMouseAtMouseDown != null) {
                double hDiff = Math.Abs(currentPosition.X - dragDropStartPoint.X);
                double vDiff = Math.Abs(currentPosition.Y - dragDropStartPoint.Y);
                // For example, with a horizontal minimum of 4, a move 5 units sideways from the
                // press starts the drag, and a move of 3 does not.
                if (hDiff > SystemParameters.MinimumHorizontalDragDistance ||
                    vDiff > SystemParameters.MinimumVerticalDragDistance) {
                    if (initiatingDrag) {
                        return;
                    }

                    initiatingDrag = true;

                    ReleaseMouseCapture();

                    initiatingDrag = false;

                    // Only the drag source's DataContext is sent. The field is cleared first, so
                    // later moves and the mouse-up do nothing more for this press.
                    var draggedItems = new ArrayList { itemUnderMouseAtMouseDown.DataContext };
                    itemUnderMouseAtMouseDown = null;

                    RaiseEvent(new PinnableContentControlItemEventArgs(PinnableContentControlItemDragEvent, draggedItems));

                    // Marked handled so the move is not processed further as an ordinary move.
                    e.Handled = true;
                }
            }
        }
    }
}
