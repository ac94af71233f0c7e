/*
 * Stores a package thumbnail as a single-frame PNG at a fixed file path. The FileBasedDataStore
 * base class calls these two methods to read and write it.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Daldarix.Common.DataModel.DataStore
{
    public class PackageThumbnailStore : FileBasedDataStore<BitmapSource>
    {
        public PackageThumbnailStore(string filePath)
            : base(filePath)
        {
        }

        protected override BitmapSource DeserializeFile()
        {
            using (var file = File.OpenRead(FilePath))
            {
                // OnLoad decodes the pixels right away, so the image stays usable after the using
                // block closes the file.
                PngBitmapDecoder thumbnailDecoder = new PngBitmapDecoder(file, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                // A PNG without frames gives null.
                return thumbnailDecoder.Frames.Count > 0 ? thumbnailDecoder.Frames[0] : null;
            }
        }

        protected override void SerializeFile(BitmapSource thumbnail)
        {
            PngBitmapEncoder packageThumbnailEncoder = new PngBitmapEncoder();
            packageThumbnailEncoder.Frames.Add(BitmapFrame.Create(thumbnail));

            // File.OpenWrite does not truncate an existing file. Deleting it first stops a smaller
            // new image from leaving the old file's tail bytes behind it.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }

            using (var file = File.OpenWrite(FilePath))
            {
                packageThumbnailEncoder.Save(file);
            }
        }
    }
}
