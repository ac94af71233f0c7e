using System;
using System.Windows;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Drag-and-drop rules shared by the controls.
    /// </summary>
    public class DragDropController
    {
        public static DragDropController Instance { get; } = new DragDropController();

        /// <summary>
        /// True while a drag started through BeginDragDrop runs.
        /// </summary>
        public bool DragDropInProgress { get; private set; }

        /// <summary>
        /// Drags the data from the source until it is dropped or the drag is cancelled, when it
        /// holds data of the given format; the image of the dragged data is not drawn here.
        /// </summary>
        public DragDropEffects BeginDragDrop(DependencyObject source, ImageSource image, IDataObject data, string dataFormat, DragDropEffects allowedEffects)
        {
            if (!data.GetDataPresent(dataFormat))
                return DragDropEffects.None;
            DragDropInProgress = true;
            try
            {
                return DragDrop.DoDragDrop(source, data, allowedEffects);
            }
            finally
            {
                DragDropInProgress = false;
            }
        }

        /// <summary>
        /// Drags the data from the source until it is dropped or the drag is cancelled; the visual
        /// of the dragged data is not drawn here.
        /// </summary>
        public DragDropEffects BeginDragDrop(DependencyObject source, FrameworkElement dragVisual, IDataObject data, DragDropEffects allowedEffects)
        {
            DragDropInProgress = true;
            try
            {
                return DragDrop.DoDragDrop(source, data, allowedEffects);
            }
            finally
            {
                DragDropInProgress = false;
            }
        }

        /// <summary>
        /// True once the mouse has moved from the press point at least the system's minimum drag
        /// distance on either axis.
        /// </summary>
        public static bool IsMovementBigEnoughToDrag(Point start, Point current)
        {
            return Math.Abs(current.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(current.Y - start.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// True once the mouse has moved from the press point at least the system's minimum
        /// horizontal drag distance.
        /// </summary>
        public static bool IsMovementBigEnoughToDragHorizontally(Point start, Point current)
        {
            return Math.Abs(current.X - start.X) >= SystemParameters.MinimumHorizontalDragDistance;
        }
    }
}
