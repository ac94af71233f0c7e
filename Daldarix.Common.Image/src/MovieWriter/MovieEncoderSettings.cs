/*
 * Holds the inputs for one MovieEncoder.EncodeMovie call: frame folder, a filter containing the
 * six-digit %06d frame token, frame rate, output path, and switches for 360 metadata and
 * top-bottom stereo.
 */
namespace Daldarix.Common.Image.MovieWriter
{
    public class MovieEncoderSettings
    {
        public MovieEncoderSettings()
        {
            Inject360Metadata = false;
            Is3DTopBottom = false;
            Width = 0;
            Height = 0;
        }

        public string RenderName { get; set; }
        public string ImagesPath { get; set; }
        public string Filter { get; set; }
        public int FramesPerSecond { get; set; }
        public string OutputFilePath { get; set; }
        public bool Inject360Metadata { get; set; }
        public bool Is3DTopBottom { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
