using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Adorners
{
    /// <summary>
    /// Shows a hint, such as what a drop will do, beside the mouse while something is dragged over
    /// the adorned element. Setting content shows it; clearing it hides it.
    /// </summary>
    public class CursorAdorner : Adorner
    {
        private const double CursorOffset = 16.0;
        private readonly ContentPresenter presenter = new ContentPresenter();
        private Point position;

        public CursorAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            Visibility = Visibility.Hidden;
            AddVisualChild(presenter);
            adornedElement.PreviewDragOver += (sender, e) => MoveTo(e.GetPosition(adornedElement));
            adornedElement.PreviewMouseMove += (sender, e) => MoveTo(e.GetPosition(adornedElement));
        }

        public object Content
        {
            get { return presenter.Content; }
            set
            {
                presenter.Content = value;
                Visibility = value == null ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private void MoveTo(Point point)
        {
            position = point;
            (Parent as AdornerLayer)?.Update(AdornedElement);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return presenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            presenter.Measure(constraint);
            return presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            presenter.Arrange(new Rect(presenter.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(position.X + CursorOffset, position.Y + CursorOffset));
            return result;
        }
    }
}
