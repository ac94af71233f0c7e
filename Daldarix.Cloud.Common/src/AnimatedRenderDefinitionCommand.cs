using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// A command that renders a range of frames, optionally encoded into a movie.
    /// </summary>
    [Serializable]
    public class AnimatedRenderDefinitionCommand : RenderDefinitionCommand
    {
        /// <summary>
        /// The first frame to render, zero based.
        /// </summary>
        public int StartFrame { get; set; }

        /// <summary>
        /// The last frame to render, inclusive.
        /// </summary>
        public int EndFrame { get; set; }

        /// <summary>
        /// The number of frames of the whole animation.
        /// </summary>
        public int TotalFrames { get; set; }

        /// <summary>
        /// Frames per second of the output.
        /// </summary>
        public float OutputFPS { get; set; }

        /// <summary>
        /// Whether the frames are encoded into a movie.
        /// </summary>
        public bool DoMovieEncoding { get; set; }

        /// <summary>
        /// The movie format.
        /// </summary>
        public AnimationOutputFormats AnimationExtension { get; set; }

        /// <summary>
        /// The stereo type of the rendering camera.
        /// </summary>
        public CameraStereoTypes CameraStereoType { get; set; }

        /// <summary>
        /// The folder the frame images are written to.
        /// </summary>
        public string AnimationOutputFolder { get; set; }

        /// <summary>
        /// Whether the movie is encoded within the render itself; otherwise it is encoded when the
        /// job completes.
        /// </summary>
        public bool SynchronousEncoding { get; set; }
    }
}
