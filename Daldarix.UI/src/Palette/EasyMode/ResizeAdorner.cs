/*
 * Adds one invisible drag handle at the bottom-right corner of an element so the user can resize
 * it. The handle is created in the constructor, shown and hidden along with the element, and
 * placed by ArrangeOverride. Each drag step first gives the element an explicit Width, Height and
 * maximum size, then changes its size by the drag distance and raises Resized.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Daldarix.UI.Palette.EasyMode
{
    public class ResizeAdorner : Adorner
    {
        /// <summary>
        /// Holds the adorner's own visuals; WPF reaches the thumb only through VisualChildrenCount
        /// and GetVisualChild, which read this collection.
        /// </summary>
        private readonly VisualCollection visualChildren;

        private readonly Thumb bottomRight;

        /// <summary>
        /// When both maxima are nonzero they cap the element's size; if either is zero, the
        /// parent's current size is used instead.
        /// </summary>
        public double CtrlMaxHeight { get; set; }
        public double CtrlMaxWidth { get; set; }

        public ResizeAdorner(UIElement adornedElement) : base(adornedElement)
        {
            visualChildren = new VisualCollection(this);
            BuildAdornerCorner(ref bottomRight, Cursors.SizeNWSE);
            bottomRight.DragDelta += HandleBottomRight;
            // Hidden at first; VisibilityChanged shows it once the adorned element becomes
            // visible.
            bottomRight.Visibility = Visibility.Collapsed;
            adornedElement.IsVisibleChanged += VisibilityChanged;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            bottomRight.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Handler for resizing from the bottom-right.
        /// </summary>
        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            if (AdornedElement is not FrameworkElement adornedElement || sender is not Thumb resizeThumb)
            {
                return;
            }

            EnforceSize(adornedElement);

            // Change width and height based on change of mouse location.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, resizeThumb.DesiredSize.Width);
            // Math.Max keeps each side at least as large as the thumb's desired size; for example,
            // a width of 100 dragged by -95 gives max(5, 10) = 10 when the thumb measures 10 wide.
            adornedElement.Height = Math.Max(adornedElement.Height + args.VerticalChange, resizeThumb.DesiredSize.Height);
            Resized?.Invoke(this, adornedElement);
        }

        public delegate void ResizedHandler(object sender, UIElement resized);

        public event ResizedHandler Resized;

        /// <summary>
        /// Ensures that an element has Width and Height. If it's not set, sets it to the desired size.
        /// Also limits the maximum size of the element.
        /// </summary>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            // Equals is needed because NaN == NaN is false while Double.Equals treats NaN as equal
            // to itself; an auto-sized element has a NaN Width, and adding a drag distance to NaN
            // would stay NaN.
            if (adornedElement.Width.Equals(Double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(Double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            if (CtrlMaxHeight != 0 && CtrlMaxWidth != 0)
            {
                adornedElement.MaxHeight = CtrlMaxHeight;
                adornedElement.MaxWidth = CtrlMaxWidth;
            }
            else
            {
                // With no FrameworkElement parent, the element keeps whatever maxima it already
                // had.
                if (adornedElement.Parent is not FrameworkElement parent)
                {
                    return;
                }

                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;

            }
        }

        /// <summary>
        /// Builds a single thumb according to strategies about the Cursors.
        /// </summary>
        private void BuildAdornerCorner(ref Thumb thumb, Cursor customizedCursor)
        {
            // The ref parameter lets the constructor assign the readonly field through this
            // method; calling it for a thumb that already exists does nothing.
            if (thumb != null)
                return;
            thumb = new Thumb {Cursor = customizedCursor};
            thumb.Height = thumb.Width = 10;
            // Fully transparent but still hit-testable, so the corner reacts to the mouse without
            // drawing anything.
            thumb.Opacity = 0.00;
            visualChildren.Add(thumb);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {

            double desiredWidth = AdornedElement.DesiredSize.Width;
            double desiredHeight = AdornedElement.DesiredSize.Height;
            double adornerWidth = this.DesiredSize.Width;
            double adornerHeight = this.DesiredSize.Height;

            // Centres the thumb on the element's bottom-right corner: with a desired size of 200
            // by 100 and an adorner desired size of 10 by 10, the rectangle starts at (195, 95).
            bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

            return finalSize;
        }

        protected override int VisualChildrenCount => visualChildren.Count;

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }
    }

}
