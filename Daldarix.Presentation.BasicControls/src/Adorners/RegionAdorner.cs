/*
 * Lets the user mark a rectangular region over a WPF element: an adorner paints a mask around the
 * region and offers eight resize thumbs plus a draggable inner area. The region is held twice: as
 * a pixel rectangle in the mask's interior, and as fractions of the adorned element's render size.
 * Each thumb or area drag computes a new pixel rectangle, recomputes the fractions, repositions
 * the thumbs through SetThumbs and raises the bubbling RegionChanged event. When the adorned
 * FrameworkElement is resized, the pixel rectangle is rebuilt from the stored fractions, so the
 * region scales with the element. ArrangeOverride fits the mask to the element and places the
 * thumbs, and IsLocked hides all handles.
 */
#region Using

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Daldarix.Common.Base.Maths;


#endregion

namespace Daldarix.Presentation.BasicControls.Adorners
{
    /// <summary>
    /// A very basic adorner that is used to select a region in a UI element
    /// </summary>
    public class RegionAdorner : Adorner
    {
        #region Properties



        /// <summary>
        /// The rectangle that was selected
        /// </summary>
        public Rect RegionRectangle => regionMask.RectInterior;


        /// <summary>
        /// The maximum selectable rectangle
        /// </summary>
        public Rect MaxRegionRectangle => regionMask.MaxRect;

        /// <summary>
        /// The position (0-->1) of the starting and end corners of the selected rectangle
        /// </summary>
        public Rect RelativeRegionRectangle => relativeRegionRectangle;

        /// <summary>
        /// The width of the thumbs around the selected region.
        /// </summary>
        private const int REGION_THUMB_WIDTH = 6;


        #endregion

        /// <summary>
        /// Draws the shaded mask. Its RectInterior is the selected region in pixels and its
        /// RectExterior is kept equal to the adorned element's render size. Every handler reads the
        /// current pixel region from RectInterior.
        /// </summary>
        private readonly PuncturedRect regionMask;
        /// <summary>
        /// Hosts the crop area and the eight thumbs, which are positioned through Canvas.Left and
        /// Canvas.Top; ArrangeOverride arranges it over the whole element.
        /// </summary>
        private readonly Canvas thumbCanvas;

        //These Thumbs do the work of handling the size of the selected region
        private readonly CropThumb cropThumbTopLeft;
        private readonly CropThumb cropThumbTopRight;
        private readonly CropThumb cropThumbBottomLeft;
        private readonly CropThumb cropThumbBottomRight;
        private readonly CropThumb cropThumbTop;
        private readonly CropThumb cropThumbLeft;
        private readonly CropThumb cropThumbBottom;
        private readonly CropThumb cropThumbRight;
        /// <summary>
        /// Transparent thumb covering the selected region; dragging it moves the region without
        /// resizing it, and it carries the context menu.
        /// </summary>
        private readonly CropArea cropArea;

        /// <summary>
        /// Owns the adorner's visual children; the mask and canvas are connected to the visual tree
        /// through it.
        /// </summary>
        private readonly VisualCollection visualChildren;
        /// <summary>
        /// The region as fractions of the render size, each component clamped to 0..1. For example,
        /// a 200x100 region at (100,50) on a 400x200 element is (0.25,0.25,0.5,0.5).
        /// AdornedElementSizeChanged rebuilds the pixel region from these values.
        /// </summary>
        private Rect relativeRegionRectangle;

        private ContextMenu regionContextMenu;
        /// <summary>
        /// The menu is forwarded to the crop area, so it opens on a right-click inside the selected
        /// region; while IsLocked has collapsed that area, the menu cannot be reached.
        /// </summary>
        public ContextMenu RegionContextMenu
        {
            get
            {
                return regionContextMenu;
            }

            set
            {
                regionContextMenu = value;
                if(cropArea!=null)
                    cropArea.ContextMenu = regionContextMenu;
            }
        }


        #region RegionChanged Event

        /// <summary>
        /// Raised when the region selected in it's parent UIElement has changed.
        /// </summary>
        public static readonly RoutedEvent RegionChangedEvent = EventManager.RegisterRoutedEvent("RegionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RegionAdorner));

        /// <summary>
        /// Raised when the region selected in it's parent UIElement has changed.
        /// </summary>
        public event RoutedEventHandler RegionChanged
        {
            // The event is raised with this adorner as its source after thumb drags, area drags
            // and element resizes, and it bubbles up the visual tree from the adorner.
            add { AddHandler(RegionChangedEvent, value); }
            remove { RemoveHandler(RegionChangedEvent, value); }
        }

        #endregion


        #region Fill DependencyProperty

        /// <summary>
        /// Default mask brush: black at alpha 153 of 255, about 60% opaque, so the element stays
        /// visible through the shaded part.
        /// </summary>
        private static readonly SolidColorBrush DefaultFillColor = new SolidColorBrush(Color.FromArgb((byte)153, (byte)00, (byte)00, (byte)00));

        /// <summary>
        /// Sets the color used to paint the mask around the region, the Mask.
        /// </summary>
        public static readonly DependencyProperty FillProperty = Shape.FillProperty.AddOwner(typeof(RegionAdorner));

        /// <summary>
        /// Sets the color used to paint the mask around the region, the Mask.
        /// </summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// Pushes each new Fill value to the mask. The constructor copies only the value present at
        /// creation, so later changes reach the mask through this callback.
        /// </summary>
        private static void OnFillPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var adorner = sender as RegionAdorner;

            if (adorner != null)
            {
                adorner.regionMask.Fill = (Brush)e.NewValue;
            }
        }

        #endregion

        #region IsLocked DependencyProperty

        /// <summary>
        /// Identifies the IsLocked dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(RegionAdorner), new FrameworkPropertyMetadata(false, OnIsLockedChanged));


        /// <summary>
        /// When true, the thumbs and the crop area are collapsed so the region cannot be resized or
        /// moved; the mask stays visible.
        /// </summary>
        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        private static void OnIsLockedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var adorner = sender as RegionAdorner;
            adorner?.OnIsLockedChanged((bool)e.NewValue);
        }

        /// <summary>
        /// Applies one visibility to all nine handles. Collapsed elements take no part in layout or
        /// hit testing, so no drag can start while locked.
        /// </summary>
        private void OnIsLockedChanged(bool isLocked)
        {
            Visibility visibility = isLocked ? Visibility.Collapsed : Visibility.Visible;
            cropThumbLeft.Visibility = visibility;
            cropThumbTop.Visibility = visibility;
            cropThumbRight.Visibility = visibility;
            cropThumbBottom.Visibility = visibility;
            cropThumbTopLeft.Visibility = visibility;
            cropThumbTopRight.Visibility = visibility;
            cropThumbBottomLeft.Visibility = visibility;
            cropThumbBottomRight.Visibility = visibility;
            cropArea.Visibility = visibility;
        }


        #endregion




        /// <summary>
        /// Overrides the metadata that Fill inherits from Shape, so instances default to the
        /// translucent black brush and report changes to OnFillPropertyChanged. Running in the
        /// static constructor makes this hold before the first instance exists.
        /// </summary>
        static RegionAdorner()
        {
            FillProperty.OverrideMetadata(typeof(RegionAdorner), new PropertyMetadata(DefaultFillColor, OnFillPropertyChanged));
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RegionAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        /// <param name="initRectRelative">The init rectangle relative.</param>
        public RegionAdorner(UIElement adornedElement, Rect initRectRelative) : base(adornedElement)
        {
            // Size is read from RenderSize, so an element that has not been laid out yet yields
            // zero and the initial pixel region is empty until a size change rescales it from the
            // fractions.
            var width = adornedElement.RenderSize.Width;
            var height = adornedElement.RenderSize.Height;
            // The stored fractions are each clamped to the range 0..1.
            relativeRegionRectangle = new Rect(
                MathHelpers.Clamp(initRectRelative.X, 0, 1),
                MathHelpers.Clamp(initRectRelative.Y, 0, 1),
                MathHelpers.Clamp(initRectRelative.Width, 0, 1),
                MathHelpers.Clamp(initRectRelative.Height, 0, 1)
            );
            // Scales the given fractions to pixels: relative (0.25,0.5,0.5,0.25) on a 400x200
            // element gives (100,100,200,50).
            var rect = new Rect
            {
                X = initRectRelative.X * adornedElement.RenderSize.Width,
                Y = initRectRelative.Y * adornedElement.RenderSize.Height,
                Width = initRectRelative.Width * adornedElement.RenderSize.Width,
                Height = initRectRelative.Height * adornedElement.RenderSize.Height
            };

            // The order in which children are added sets the drawing order, so the canvas and its
            // thumbs paint above the mask.
            visualChildren = new VisualCollection(this);

            //Build the Selector Mask--this is the outer region that is masked when a region is selected
            regionMask = new PuncturedRect
            {
                IsHitTestVisible = false,
                RectExterior = new Rect(0, 0, width, height),
                RectInterior = rect,
                Fill = Fill
            };

            // With hit testing off, the shaded mask takes no mouse input itself; only the thumbs
            // and crop area on the canvas respond.
            visualChildren.Add(regionMask);

            //Build the Selection Thumb Canvas
            thumbCanvas = new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            visualChildren.Add(thumbCanvas);

            //Build the Crop Area
            cropArea = new CropArea(rect.Height, rect.Width);
            // The crop area is added before the thumbs, so the thumbs draw over it and win hit
            // testing where they overlap its edges.
            thumbCanvas.Children.Add(cropArea);
            cropArea.DragDelta += HandleCropAreaDrag;
            // Only the crop area is positioned here; the thumbs get their positions when SetThumbs
            // runs in ArrangeOverride.
            cropArea.SetPos(rect.X, rect.Y);

            //Build the Thumbs
            BuildCorner(ref cropThumbTop, Cursors.SizeNS);
            // BuildCorner adds each new thumb to thumbCanvas, so the canvas must exist first; the
            // cursor shows the axis each thumb resizes.
            BuildCorner(ref cropThumbBottom, Cursors.SizeNS);
            BuildCorner(ref cropThumbLeft, Cursors.SizeWE);
            BuildCorner(ref cropThumbRight, Cursors.SizeWE);
            BuildCorner(ref cropThumbTopLeft, Cursors.SizeNWSE);
            BuildCorner(ref cropThumbTopRight, Cursors.SizeNESW);
            BuildCorner(ref cropThumbBottomLeft, Cursors.SizeNESW);
            BuildCorner(ref cropThumbBottomRight, Cursors.SizeNWSE);

            //Attach delegates to the DragDelta event of each Thumb  
            cropThumbBottomLeft.DragDelta += HandleDragBottomLeft;
            cropThumbBottomRight.DragDelta += HandleDragBottomRight;
            cropThumbTopLeft.DragDelta += HandleDragTopLeft;
            cropThumbTopRight.DragDelta += HandleDragTopRight;
            cropThumbTop.DragDelta += HandleDragTop;
            cropThumbBottom.DragDelta += HandleDragBottom;
            cropThumbRight.DragDelta += HandleDragRight;
            cropThumbLeft.DragDelta += HandleDragLeft;

            //We'll need to watch for the size of our adorned element changing
            var frameworkElement = adornedElement as FrameworkElement;

            // Only a FrameworkElement raises SizeChanged. For any other UIElement, the pixel
            // region keeps its size when the element changes.
            if (frameworkElement != null)
                frameworkElement.SizeChanged += AdornedElementSizeChanged;

            // The property callback runs only on later changes, so the current lock state is
            // applied once here to set the handles' initial visibility.
            OnIsLockedChanged(IsLocked);
        }

        /// <summary>
        /// This method handles changes to the location and size of the
        /// rectangular selection
        /// </summary>
        private void HandleThumb(double left, double top, double width, double height, double horizontalChange, double verticalChange)
        {
            // The four coefficients say how each drag component moves an edge: left and top scale
            // the change added to the origin, and width and height scale the change added to the
            // size. For the top-left thumb (1,1,-1,-1), a drag of +10 in x moves Left right by 10
            // and narrows Width by 10, keeping the right edge fixed.
            var selectRect = regionMask.RectInterior;

            // Rect rejects a negative width or height with an exception, so a drag that would
            // invert the region is cut to leave a size of zero. For example, width 50 with
            // coefficient -1 and change +80 gives 50-80 < 0, so the change becomes -50/-1 = 50,
            // leaving Width 0 and Left moved by 50.
            if ((selectRect.Width + width * horizontalChange) < 0)
            {
                horizontalChange = -selectRect.Width / width;
            }

            if ((selectRect.Height + height * verticalChange) < 0)
            {
                verticalChange = -selectRect.Height / height;
            }

            // Render size is re-read on each drag, so the mask exterior and the fractions follow
            // the element's current size.
            double renderWidth = AdornedElement.RenderSize.Width;
            double renderHeight = AdornedElement.RenderSize.Height;

            selectRect = new Rect(selectRect.Left + left * horizontalChange, selectRect.Top + top * verticalChange, selectRect.Width + width * horizontalChange, selectRect.Height + height * verticalChange);

            regionMask.RectExterior = new Rect(0, 0, renderWidth, renderHeight);
            regionMask.RectInterior = selectRect;

            // Fractions are recomputed from the new pixel region, so a later resize of the element
            // restores this selection; each is clamped to 0..1.
            relativeRegionRectangle = new Rect(
                MathHelpers.Clamp(selectRect.Left / renderWidth, 0, 1),
                MathHelpers.Clamp(selectRect.Top / renderHeight, 0, 1),
                MathHelpers.Clamp(selectRect.Width / renderWidth, 0, 1),
                MathHelpers.Clamp(selectRect.Height / renderHeight, 0, 1)
            );

            // Moves every thumb and resizes the crop area to the new region before listeners are
            // told of the change.
            SetThumbs(regionMask.RectInterior);

            RaiseEvent(new RoutedEventArgs(RegionChangedEvent, this));
        }

        /// <summary>
        /// Bottom-left: x changes move Left and shrink Width by the same amount, and y changes grow
        /// Height, so the top-right corner stays fixed.
        /// </summary>
        private void HandleDragBottomLeft(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(1, 0, -1, 1, e.HorizontalChange, e.VerticalChange);
        }

        /// <summary>
        /// Bottom-right: only the size changes, so the top-left corner stays fixed.
        /// </summary>
        private void HandleDragBottomRight(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(0, 0, 1, 1, e.HorizontalChange, e.VerticalChange);
        }

        /// <summary>
        /// Top-right: x grows Width, and y moves Top while shrinking Height, so the bottom-left
        /// corner stays fixed.
        /// </summary>
        private void HandleDragTopRight(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(0, 1, 1, -1, e.HorizontalChange, e.VerticalChange);
        }

        /// <summary>
        /// Both origin components move while the sizes shrink by the same amounts, keeping the
        /// bottom-right corner fixed.
        /// </summary>
        private void HandleDragTopLeft(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(1, 1, -1, -1, e.HorizontalChange, e.VerticalChange);
        }

        /// <summary>
        /// Top edge: the horizontal change is ignored; Top moves and Height shrinks, so the bottom
        /// edge stays put.
        /// </summary>
        private void HandleDragTop(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(0, 1, 0, -1, e.HorizontalChange, e.VerticalChange);
        }

        /// <summary>
        /// Left edge: the vertical change is ignored; Left moves and Width shrinks, so the right
        /// edge stays put.
        /// </summary>
        private void HandleDragLeft(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(1, 0, -1, 0, e.HorizontalChange, e.VerticalChange);
        }
        /// <summary>
        /// Right edge: only Width follows the horizontal change.
        /// </summary>
        private void HandleDragRight(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(0, 0, 1, 0, e.HorizontalChange, e.VerticalChange);
        }
        /// <summary>
        /// Bottom edge: only Height follows the vertical change.
        /// </summary>
        private void HandleDragBottom(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropThumb)
                HandleThumb(0, 0, 0, 1, e.HorizontalChange, e.VerticalChange);
        }

        /// <summary>
        /// Moves the region by the drag delta without changing its size. Any edge that would reach
        /// or pass the element's border pins the region against that border instead of moving it
        /// along that axis.
        /// </summary>
        private void HandleCropAreaDrag(object sender, DragDeltaEventArgs e)
        {
            if (sender is CropArea == false)
                return;

            Rect selectRect = regionMask.RectInterior;
            Rect maxSelectRect = regionMask.RectExterior;

            double horizontalChange = e.HorizontalChange;
            double verticalChange = e.VerticalChange;

            bool clampLeft = false;
            bool clampRight = false;
            bool clampTop = false;
            bool clampBottom = false;

            // When both the left and right tests hit, for example for a region as wide as the
            // element, the left pin wins below and X stays 0.
            if (selectRect.X + e.HorizontalChange <= 0)
            {
                horizontalChange = 0;
                clampLeft = true;
            }

            if (selectRect.Right + e.HorizontalChange >= maxSelectRect.Width)
            {
                horizontalChange = 0;
                clampRight = true;
            }

            if (selectRect.Y + e.VerticalChange <= 0)
            {
                verticalChange = 0;
                clampTop = true;
            }

            if (selectRect.Bottom + e.VerticalChange >= maxSelectRect.Height)
            {
                verticalChange = 0;
                clampBottom = true;
            }


            double renderWidth = AdornedElement.RenderSize.Width;
            double renderHeight = AdornedElement.RenderSize.Height;
            // Rect is a value type, so this is a copy; only its position is edited, and it is
            // written back to the mask below.
            var rect = regionMask.RectInterior;
            // On a 400-wide element with a 100-wide region at X 10, a change of -15 gives -5 and
            // pins X to 0. A change of +300 makes Right 410 and pins X to 300.
            if (clampLeft)
            {
                rect.X = 0;
            }
            else if (clampRight)
            {
                rect.X = renderWidth - rect.Width;
            }
            else
            {
                rect.X = rect.Left + horizontalChange;
            }

            if (clampTop)
            {
                rect.Y = 0;
            }
            else if (clampBottom)
            {
                rect.Y = renderHeight - rect.Height;
            }
            else
            {
                rect.Y = rect.Top + verticalChange;
            }




            // The exterior is reset to the current render size before the interior is set,
            // matching HandleThumb.
            regionMask.RectExterior = new Rect(0, 0, renderWidth, renderHeight);
            regionMask.RectInterior = rect;



            // Recomputed as in HandleThumb, so a later resize keeps the moved position.
            relativeRegionRectangle = new Rect(
                MathHelpers.Clamp(rect.Left / renderWidth, 0, 1),
                MathHelpers.Clamp(rect.Top / renderHeight, 0, 1),
                MathHelpers.Clamp(rect.Width / renderWidth, 0, 1),
                MathHelpers.Clamp(rect.Height / renderHeight, 0, 1)
            );

            SetThumbs(regionMask.RectInterior);

            RaiseEvent(new RoutedEventArgs(RegionChangedEvent, this));
        }

        /// <summary>
        /// Rescales the region from the stored fractions rather than from the old pixel rectangle,
        /// and leaves relativeRegionRectangle itself unchanged.
        /// </summary>
        private void AdornedElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is FrameworkElement == false)
                return;

            // Fractions (0.25,0.25,0.5,0.5) with a new size of 800x600 give (200,150,400,300).
            var regionByPercent = new Rect(
                e.NewSize.Width * relativeRegionRectangle.X,
                e.NewSize.Height * relativeRegionRectangle.Y,
                e.NewSize.Width * relativeRegionRectangle.Width,
                e.NewSize.Height * relativeRegionRectangle.Height
            );

            var region = new Rect
            {
                X = MathHelpers.Clamp(regionByPercent.X, 0, e.NewSize.Width),
                Y = MathHelpers.Clamp(regionByPercent.Y, 0, e.NewSize.Height),
                Width = MathHelpers.Clamp(regionByPercent.Width, 0, e.NewSize.Width),
                Height = MathHelpers.Clamp(regionByPercent.Height, 0, e.NewSize.Height),
            };


            regionMask.RectExterior = new Rect(new Point(), e.NewSize);
            regionMask.RectInterior = region;

            // Only the mask and crop area are updated here; the edge and corner thumbs are
            // repositioned by SetThumbs in ArrangeOverride.
            cropArea.SetSize(region.Size);
            cropArea.SetPos(region.Location);

            RaiseEvent(new RoutedEventArgs(RegionChangedEvent, this));
        }

        /// <summary>
        /// This method sets the size and position of the selection thumbs.
        /// </summary>
        /// <param name="thumbRect">The thumb rect.</param>
        private void SetThumbs(Rect thumbRect)
        {
            // Each CropThumb centres itself on the point it is given, so corner thumbs sit on the
            // region's corners and edge thumbs on the edge midpoints. For a region
            // (100,50,200,100), the top thumb is centred at (200,50).
            cropThumbBottomRight.SetPos(thumbRect.Right, thumbRect.Bottom);
            cropThumbTopLeft.SetPos(thumbRect.Left, thumbRect.Top);
            cropThumbTopRight.SetPos(thumbRect.Right, thumbRect.Top);
            cropThumbBottomLeft.SetPos(thumbRect.Left, thumbRect.Bottom);

            cropThumbTop.SetPos(thumbRect.Left + (thumbRect.Width / 2), thumbRect.Top);
            cropThumbBottom.SetPos(thumbRect.Left + (thumbRect.Width / 2), thumbRect.Bottom);

            cropThumbLeft.SetPos(thumbRect.Left, thumbRect.Top + (thumbRect.Height / 2));
            cropThumbRight.SetPos(thumbRect.Right, thumbRect.Top + (thumbRect.Height / 2));

            // The crop area is sized to cover the whole region, so the inside of the selection can
            // be grabbed to move it.
            cropArea.SetSize(thumbRect.Size);
            cropArea.SetPos(thumbRect.Location);

        }



        /// <summary>
        /// This is used to create the Thumbs around
        /// the region selection
        /// </summary>
        /// <param name="crt">The CropThumb.</param>
        /// <param name="crs">The Cursor to select for the CropThumb.</param>
        private void BuildCorner(ref CropThumb crt, Cursor crs)
        {
            // Returns early if the thumb already exists, so a second call cannot add a duplicate
            // to the canvas.
            if (crt != null) return;

            // Each thumb is a square of REGION_THUMB_WIDTH pixels; its cursor signals the
            // direction it resizes.
            crt = new CropThumb(REGION_THUMB_WIDTH) { Cursor = crs };

            thumbCanvas.Children.Add(crt);
        }

        /// <summary>
        /// Subclass the VisualCollection Property of the Adorner Class
        /// </summary>
        protected override int VisualChildrenCount => visualChildren.Count;

        /// <summary>
        /// Subclass the GetVisualChild Method of the Adorner Class
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the mask and index 1 the thumb canvas, matching the order they were added
            // in the constructor; WPF uses these overrides to render and hit-test the children.
            return visualChildren[index];
        }

        /// <summary>
        /// Arranges the mask and the thumbs over the adorned element
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // The pixel region is not rescaled here; only the mask's outer bounds follow the
            // element.
            var currentRegion = regionMask.RectInterior;
            var elementRect = new Rect(0, 0, AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
            regionMask.RectExterior = elementRect;
            // Both children are arranged over the element's own rectangle at the origin, so their
            // coordinates match those of the adorned element.
            regionMask.Arrange(elementRect);

            // Thumb positions are refreshed on every arrange, which is where they first get placed
            // after construction.
            SetThumbs(currentRegion);

            thumbCanvas.Arrange(elementRect);

            return finalSize;
        }

        /// <summary>
        /// Sets the selection in pixels of the adorned element. RegionChanged is not raised, and
        /// RelativeRegionRectangle keeps its previous value; UpdateLayout runs any pending layout
        /// synchronously.
        /// </summary>
        public void UpdateRegion(Rect regionRectangle)
        {
            regionMask.RectInterior = regionRectangle;
            SetThumbs(regionRectangle);
            UpdateLayout();

        }

        /// <summary>
        /// Used to draw the thumbs for the visual selection
        /// </summary>
        private class CropThumb : Thumb
        {
            /// <summary>
            /// The size of the thumb
            /// </summary>
            private readonly int thumbWidth;

            /// <summary>
            /// The default color of the border
            /// </summary>
            private readonly Pen defaultThumbBorder = new Pen(Brushes.Black, 1);

            /// <summary>
            /// The default fill color of the thumb
            /// </summary>
            private readonly Brush defaultThumbFill = Brushes.White;

            /// <summary>
            /// Creates a thumb of the given size
            /// </summary>
            internal CropThumb(int thumbWidth)
            {
                this.thumbWidth = thumbWidth;
            }



            /// <summary>
            /// Required to override default Thumb behavior
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                // Returning null means no template child is shown, so the thumb appears only as
                // what OnRender draws.
                return null;
            }

            /// <summary>
            /// This method controls the rendering of the thumb
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {

                // Draws at the element's origin; SetPos offsets the thumb by half this width so
                // the square is centred on its target point.
                drawingContext.DrawRoundedRectangle(defaultThumbFill, defaultThumbBorder, new Rect(new System.Windows.Size(thumbWidth, thumbWidth)), 1, 1);
            }

            internal void SetPos(double X, double Y)
            {
                // Integer division: with width 6 the offset is 3, so a thumb set at (100,50) spans
                // 97..103 horizontally and 47..53 vertically.
                Canvas.SetTop(this, Y - (thumbWidth / 2));
                Canvas.SetLeft(this, X - (thumbWidth / 2));
            }
        }

        /// <summary>
        /// Used to drag the whole selected area
        /// </summary>
        private class CropArea : Thumb
        {
            /// <summary>
            /// The default fill color of the area
            /// </summary>
            private readonly Brush defaultThumbFill = Brushes.Transparent;



            /// <summary>
            /// Creates the area with the given size
            /// </summary>
            internal CropArea(double thumbWidth, double thumbHeight)
            {
                this.thumbWidth = thumbWidth;
                this.thumbHeight = thumbHeight;
                this.Cursor = Cursors.ScrollAll;
            }

            private double thumbWidth;
            private double thumbHeight;

            /// <summary>
            /// Required to override default Thumb behavior
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return null;
            }

            /// <summary>
            /// This method controls the rendering of the area
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {

                // A transparent fill, unlike a null brush, still takes part in hit testing, so the
                // whole region responds to drags. The default Pen has no brush and draws no
                // outline.
                drawingContext.DrawRoundedRectangle(defaultThumbFill, new Pen(), new Rect(new System.Windows.Size(thumbWidth, thumbHeight)), 1, 1);
            }

            internal void SetPos(Point point)
            {
                SetPos(point.X, point.Y);
            }

            internal void SetPos(double X, double Y)
            {
                // Unlike CropThumb, the area is placed by its top-left corner, so the region's
                // Location is used directly.
                Canvas.SetTop(this, Y);
                Canvas.SetLeft(this, X);
            }

            internal void SetSize(Size size)
            {
                SetSize(size.Width, size.Height);
            }

            internal void SetSize(double width, double height)
            {
                // The stored size defines the drawn and hit-tested rectangle; InvalidateVisual
                // makes OnRender redraw it at the new size.
                thumbWidth = width;
                thumbHeight = height;
                InvalidateVisual();
            }
        }
    }
}
