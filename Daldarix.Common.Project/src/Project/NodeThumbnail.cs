/*
 * Holds a node's thumbnail image in a BitmapImageSerializable, together with a flag telling
 * whether the thumbnail is current.
 */
using System.Windows.Media.Imaging;

namespace Daldarix.Common.Project.Project
{
    public class NodeThumbnail
    {
        public BitmapImage Bitmap
        {
            get { return this.bitmap.BitmapImage; }
            set { this.bitmap.BitmapImage = value; }
        }

        public bool IsCurrent
        {
            get { return this.isCurrent; }
            set { this.isCurrent = value; }
        }

        #region Attributes

        /// <summary>
        /// Created once and never replaced, so Bitmap always reads and writes through the same
        /// wrapper.
        /// </summary>
        private readonly BitmapImageSerializable bitmap = new BitmapImageSerializable();
        private bool isCurrent;

        #endregion Attributes
    }
}
