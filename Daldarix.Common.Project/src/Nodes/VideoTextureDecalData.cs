namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Data describing a video texture decal.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class VideoTextureDecalData : ICloneable
    {
        /// <summary>
        /// Duration of the video.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public float Duration { get; set; }

        /// <summary>
        /// Frame rate for displaying the imae sequence. formats
        /// </summary>
        /// <value>
        /// The FPS.
        /// </value>
        public float FPS { get; set; } = 1.0f;

        /// <summary>
        /// Indicates whether or not the source data is a video or an image sequence
        /// </summary>
        public bool IsImageSequence { get; set; }

        /// <summary>
        /// Gets or sets the names and dictionaries for the frames.
        /// </summary>
        /// <value>
        /// The frames texture information dictionary.
        /// </value>
        public List<InventoryTextureNode> FramesTextureInfoDictionary { get; set; }

        /// <summary>
        /// The width of the video.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public int Width { get; set; }

        /// <summary>
        /// The height of the video
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public int Height { get; set; }

        /// <summary>
        /// Extension of the video file.
        /// </summary>
        public string VideoExtension { get; set; }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            // A shallow copy, so the clone shares the same FramesTextureInfoDictionary list with
            // the source.
            return this.MemberwiseClone();
        }
    }
}
