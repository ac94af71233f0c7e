using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Adorners
{
    /// <summary>
    /// Shows the dragged items, drawn with a template, at the mouse position over the adorned
    /// element while a drag is in progress.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly ItemsControl content;
        private readonly AdornerLayer layer;
        private double left;
        private double top;

        public DragAdorner(IList items, DataTemplate itemTemplate, UIElement adornedElement, AdornerLayer layer, double maxWidth)
            : base(adornedElement)
        {
            this.layer = layer;
            IsHitTestVisible = false;
            content = new ItemsControl { ItemsSource = items, ItemTemplate = itemTemplate, Opacity = 0.7 };
            if (maxWidth > 0)
            {
                content.Width = maxWidth;
            }
            layer?.Add(this);
        }

        /// <summary>
        /// Moves the items so their top left corner is at the given point of the adorned element.
        /// </summary>
        public void SetPosition(double x, double y)
        {
            left = x;
            top = y;
            layer?.Update(AdornedElement);
        }

        public void Detach()
        {
            layer?.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            content.Measure(constraint);
            return content.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            content.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(left, top));
            return result;
        }
    }
}
