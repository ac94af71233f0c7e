using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Exchange.Imaging.Types
{
    /// <summary>
    /// An image as image plug-ins load and save it.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class Image
    {
        public ImageBuffer PrimaryImageBuffer { get; set; }

        /// <summary>
        /// Metadata items carried along with the pixels, e.g. System.Drawing property items; may be null.
        /// </summary>
        public List<object> Metadata { get; set; }

        /// <summary>
        /// Width of the primary buffer.
        /// </summary>
        public int Width
        {
            get { return this.PrimaryImageBuffer.Width; }
        }

        /// <summary>
        /// Height of the primary buffer.
        /// </summary>
        public int Height
        {
            get { return this.PrimaryImageBuffer.Height; }
        }
    }
}
