/*
 * Holds the text, screen position and color of one overlay label for binding. Each setter raises a
 * change notification only when it gets a different value. Source2D and Source3D are plain links
 * back to the source datum and raise nothing; ViewportTextViewModel sets exactly one of them when
 * it creates an entry.
 */
using System.Windows;
using System.Windows.Media;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class TextOverlayViewModel : BaseViewModel
    {
        private string text;
        private Point viewPoint;
        /// <summary>
        /// Labels stay black until a source color is copied in.
        /// </summary>
        private Color foregroundColor = Colors.Black;

        public string Text
        {
            get { return text; }
            set
            {
                // Returning early on an equal value means the per-frame reassignment from the
                // viewport raises no notification while nothing changes.
                if (text == value)
                    return;
                text = value;
                RaiseThisPropertyChanged("Text");
            }
        }
        public Point ViewPoint
        {
            get { return viewPoint; }
            set
            {
                if (viewPoint == value)
                    return;
                viewPoint = value;
                RaiseThisPropertyChanged("ViewPoint");
            }
        }
        public Color ForegroundColor
        {
            get { return foregroundColor; }
            set
            {
                if (foregroundColor == value)
                    return;
                foregroundColor = value;
                RaiseThisPropertyChanged("ForegroundColor");
            }
        }

        /// <summary>
        /// Set once at creation and never notified, so the view should not bind to these.
        /// </summary>
        public TextOverlayDatum2D Source2D { get; set; }
        public TextOverlayDatum3D Source3D { get; set; }
    }
}
