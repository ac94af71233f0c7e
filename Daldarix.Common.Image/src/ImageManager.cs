/*
 * Routes image loading and saving to registered plugins chosen by file pattern, and converts
 * between the exchange Image type and WPF BitmapSource. The constructor creates two built-in
 * adapters, one for the Windows bitmap codecs and one for DDS, and reads the LoadImagePlugins
 * setting. OnBuiltUp registers those adapters and then, if enabled, the plugins found on the
 * plugin path. Each registration stores per-plugin load and save pattern info in two dictionaries
 * and rebuilds the combined support info, so plugin lookup and the FileLoadSupportInfo and
 * FileSaveSupportInfo properties depend on OnBuiltUp having run. Saves fall back to a
 * System.Drawing path when the plugin save throws TypeLoadException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image.DirectDraw;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Imaging;
using Daldarix.Exchange.Imaging.Interfaces;
using Daldarix.Exchange.Imaging.Types;
using Microsoft.Practices.ObjectBuilder;
using Color = System.Windows.Media.Color;
using Encoder = System.Drawing.Imaging.Encoder;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Size = System.Windows.Size;

namespace Daldarix.Common.Image
{
    /// <summary>
    /// Provides access to all image loading and saving routines for program.
    /// </summary>
    public class ImageManager : IImageManager, IBuilderAware
    {
        // Build up the image load and save file support info.
        private FileSupportInfo fileLoadSupportInfo;
        /// <summary>
        /// Both aggregates are rebuilt from scratch after every registration, and they stay null
        /// until a plugin supporting that direction is registered.
        /// </summary>
        private FileSupportInfo fileSaveSupportInfo;

        // whether or not to load image plugins.  This can be configured in the application config file.
        private readonly bool loadPlugins;

        /// <summary>
        /// Define dictionary mapping image plugin to file load support info.
        /// </summary>
        private readonly Dictionary<IImagePlugin, FileSupportInfo> imagePluginToFileLoadSupportInfoDictionary = new Dictionary<IImagePlugin, FileSupportInfo>();

        /// <summary>
        /// Define dictionary mapping image plugin to file save support info.
        /// </summary>
        private readonly Dictionary<IImagePlugin, FileSupportInfo> imagePluginToFileSaveSupportInfoDictionary = new Dictionary<IImagePlugin, FileSupportInfo>();
        /// <summary>
        /// The two translators convert between the exchange Image and WPF BitmapSource, and are
        /// shared with the Windows bitmap adapter.
        /// </summary>
        private readonly ITranslator<Exchange.Imaging.Types.Image, BitmapSource> imageToBitmapSourceTranslator;
        private readonly ITranslator<BitmapSource, Exchange.Imaging.Types.Image> bitmapSourceToImageTranslator;
        /// <summary>
        /// Supplies the directory searched for plugin assemblies in LoadImagePlugins.
        /// </summary>
        private readonly IPluginPathProvider pluginPathProvider;

        /// <summary>
        /// The built-in adapters are created in the constructor but only become usable for lookups
        /// once OnBuiltUp registers them.
        /// </summary>
        private readonly DirectDrawImagePluginAdapter directDrawImagePluginAdapter;
        private readonly WindowsBitmapImagePluginAdapter windowsBitmapImagePluginAdapter;

        /// <summary>
        /// Set by every constructor call, so it refers to the most recently constructed manager.
        /// </summary>
        public static ImageManager Instance { get; private set; }

        /// <summary>
        /// Takes no action on the plugin dictionaries; registration waits for OnBuiltUp so that a
        /// container can finish building the object first.
        /// </summary>
        public ImageManager(ITranslator<Exchange.Imaging.Types.Image, BitmapSource> imageToBitmapSourceTranslator, ITranslator<BitmapSource, Exchange.Imaging.Types.Image> bitmapSourceToImageTranslator, IPluginPathProvider pluginPathProvider)
        {
            this.pluginPathProvider = pluginPathProvider;
            this.imageToBitmapSourceTranslator = imageToBitmapSourceTranslator;
            this.bitmapSourceToImageTranslator = bitmapSourceToImageTranslator;

            directDrawImagePluginAdapter = new DirectDrawImagePluginAdapter();
            windowsBitmapImagePluginAdapter = new WindowsBitmapImagePluginAdapter(bitmapSourceToImageTranslator, imageToBitmapSourceTranslator);
            Instance = this;

            // A missing setting or one that doesn't parse as a bool leaves plugin loading on; only
            // a parseable "false" turns it off.
            if (!bool.TryParse(ConfigurationManager.AppSettings.Get("LoadImagePlugins"), out loadPlugins))
            {
                loadPlugins = true;
            }
        }

        #region IImageManager Implementation

        /// <summary>
        /// Combined load patterns of every registered plugin, as assembled by
        /// BuildFileLoadSupportInfo.
        /// </summary>
        public FileSupportInfo FileLoadSupportInfo { get { return fileLoadSupportInfo; } }

        public FileSupportInfo FileSaveSupportInfo { get { return fileSaveSupportInfo; } }

        // sets up built up values
        public virtual void OnBuiltUp(string id)
        {
            #region Register Hard Coded Atomic Image Plugins

            // Registration order fixes the order of dictionary keys, which decides both which
            // plugin GetImagePlugin settles on and the order in which
            // TryLoadImageWithUnrecognizedExtension tries plugins.
            RegisterImagePlugin(windowsBitmapImagePluginAdapter);
            RegisterImagePlugin(directDrawImagePluginAdapter);
            #endregion

            // Discovered plugins are registered after the built-in adapters.
            if (loadPlugins)
            {
                LoadImagePlugins();
            }
        }

        /// <summary>
        /// Each found plugin token creates a new instance, which is registered under its own load
        /// and save patterns like the built-in adapters.
        /// </summary>
        private void LoadImagePlugins()
        {
            // Now lets find any plugins.
            var plugInTokens = PlugInStore.FindPlugIns(typeof (IImagePlugin), pluginPathProvider.PluginPath);

            // ... and register each plugin.
            foreach (var plugInToken in plugInTokens)
            {
                RegisterImagePlugin(plugInToken.CreateInstance<IImagePlugin>());
            }
        }

        // used to clean up
        public virtual void OnTearingDown()
        {
        }

        /// <summary>
        /// Loads an image used by texture.
        /// </summary>
        /// <param name="filename">
        /// The filename of the image.
        /// </param>
        /// <returns>
        /// The texture representing the image.
        /// </returns>
        public Exchange.Imaging.Types.Image LoadImage(string filename, IProgressState progressState)
        {
            // First picks a plugin by file pattern; only when no pattern matches does it try every
            // load plugin on the file's content.
            var imagePlugin = GetImagePlugin(filename, false);
            if(imagePlugin != null)
            {
                return imagePlugin.Load(filename, (currentProgress, message) => ReportProgress(progressState, currentProgress, message));
            }
            else
            {
                // Files whose name matches no registered pattern still get a chance, e.g. an image
                // saved under a wrong extension.
                var image = TryLoadImageWithUnrecognizedExtension(filename, progressState);
                if (image == null)
                {
                    throw new NotSupportedException(string.Format("Could not load given file with any registered image plugin: {0}.", filename));
                }
                return image;
            }
        }

        /// <summary>
        /// Builds a 2x1 ARGB8 image: two pixels of four bytes each need the 8-byte buffer, and both
        /// pixels receive the same color.
        /// </summary>
        public Exchange.Imaging.Types.Image CreateImageFromColor(Color4F color)
        {
            var image = new Exchange.Imaging.Types.Image
                            {
                                PrimaryImageBuffer = new ImageBuffer
                                                         {
                                                             Format = ImageBufferFormat.ARGB8,
                                                             Width = 2,
                                                             Height = 1,
                                                             PixelData = new byte[8]
                                                         }
                            };
            // PixelAccessor writes the color into the buffer at column x, row 0, for each of the
            // two pixels.
            PixelAccessor.SetPixel(image.PrimaryImageBuffer, 0, 0, color);
            PixelAccessor.SetPixel(image.PrimaryImageBuffer, 1, 0, color);
            return image;
        }

        /// <summary>
        /// A missing file throws FileNotFoundException here rather than falling through to the
        /// NotSupportedException in LoadImage.
        /// </summary>
        private Exchange.Imaging.Types.Image TryLoadImageWithUnrecognizedExtension(string filename, IProgressState progressState)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Image file not found", filename);
            }
            // Exceptions from a plugin are swallowed so the next one can be tried; the first Load
            // call that returns, even with null, ends the search.
            foreach (var imagePlugin in imagePluginToFileLoadSupportInfoDictionary.Keys)
            {
                try
                {
                    // The progress callback is wrapped so each plugin report goes through
                    // ReportProgress into the caller's progress state.
                    return imagePlugin.Load(filename, (currentProgress, message) => ReportProgress(progressState, currentProgress, message));
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Loads a file directly through WPF, bypassing the plugins and the exchange Image type.
        /// </summary>
        private BitmapImage LoadBitmapFromFile(string filename)
        {
            // Need to do this to require whole file.
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(Path.GetFullPath(filename));
            // OnLoad makes EndInit decode the whole image into memory, so the returned bitmap
            // doesn't keep reading from the file later.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Files with an extension the Windows adapter can encode (bmp, gif, jpg, jpeg, png, tif,
        /// tiff) are loaded straight by WPF; any other file goes through LoadImage and is then
        /// translated at 96 DPI.
        /// </summary>
        public BitmapSource LoadBitmapSource(string filename, IProgressState progressState)
        {
            // SupportsFile looks only at the extension, not at the file content.
            if(windowsBitmapImagePluginAdapter.SupportsFile(filename))
            {
                return LoadBitmapFromFile(filename);
            }

            // Read in actual image file.
            Exchange.Imaging.Types.Image image;
            // The load runs inside a progress task created with 0.7 and the translation inside one
            // created with 1, splitting progress between the two stages.
            using (progressState.CreateTask(0.7f))
            {
                image = LoadImage(filename, progressState);
                if (image == null)
                {
                    return null;
                }
            }
            using (progressState.CreateTask(1f))
            {
                return imageToBitmapSourceTranslator.Translate(image, progressState, DefaultDPI);
            }
        }

        /// <summary>
        /// Reads the whole file into memory, returning null when the file doesn't exist.
        /// </summary>
        private static byte[] LoadImageData(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            byte[] content;
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (var br = new BinaryReader(fs))
            {
                // The file length is cast to int for ReadBytes, so the read is bounded by the int
                // range.
                content = br.ReadBytes((int)fs.Length);
            }

            return content;
        }

        /// <summary>
        /// Decodes image bytes from memory, optionally at a reduced size.
        /// </summary>
        private static BitmapSource CreateImage(byte[] imageData, int pixelWidth, int pixelHeight)
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();

            // A zero width or height leaves that decode size unset; setting only one of the two
            // lets WPF keep the aspect ratio.
            if (pixelWidth != 0)
                bitmapImage.DecodePixelWidth = pixelWidth;
            if (pixelHeight != 0)
                bitmapImage.DecodePixelHeight = pixelHeight;

            bitmapImage.StreamSource = new MemoryStream(imageData);
            bitmapImage.CreateOptions = BitmapCreateOptions.None;
            bitmapImage.CacheOption = BitmapCacheOption.Default;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Returns a reduced-width bitmap and reports the full-size dimensions through
        /// originalSize, using either a direct WPF decode or a plugin load plus resampling.
        /// </summary>
        public BitmapSource LoadBitmapSourceThumbnail(string filename, IProgressState progressState, int targetResolutionWidth, out Size originalSize)
        {
            if (windowsBitmapImagePluginAdapter.SupportsFile(filename))
            {
                var imageData = LoadImageData(filename);
                // Only the width is passed, so a 4000x3000 file with a target of 200 decodes at
                // 200x150.
                var img = CreateImage(imageData, targetResolutionWidth, 0);
                // The original dimensions are read from the frame header without a full decode.
                var frame = BitmapFrame.Create(new MemoryStream(imageData), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                originalSize = new Size(frame.PixelWidth, frame.PixelHeight);
                return img;
            }

            // Read in actual image file.
            Exchange.Imaging.Types.Image image;
            // As in LoadBitmapSource, the plugin load and the resize run in tasks created with 0.7
            // and 1.
            using (progressState.CreateTask(0.7f))
            {
                image = LoadImage(filename, progressState);
                if (image == null)
                {
                    // The out parameter must be assigned on every path, so a failed load reports a
                    // zero size.
                    originalSize = new Size(0, 0);
                    return null;
                }
            }
            using (progressState.CreateTask(1f))
            {
                return DoResize(image, progressState, targetResolutionWidth, out originalSize);
            }
        }

        /// <summary>
        /// Resamples the primary buffer so its longer side equals targetResolutionWidth, then
        /// translates the result at 96 DPI.
        /// </summary>
        public BitmapSource DoResize(Exchange.Imaging.Types.Image image, IProgressState progressState, int targetResolutionWidth, out Size originalSize)
        {
            //Save the original image size
            originalSize = new Size(image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height);

            //Get a new height and width that is restricted to being no larger than the targetResolutionWidth, but maintains proper aspect ratio
            int newHeight;
            int newWidth;
            // Square images take this branch, so both sides become the target width.
            if (originalSize.Height <= originalSize.Width)
            {
                newWidth = targetResolutionWidth;
                // Size holds doubles, so the ratio is fractional before the cast: 800x600 with
                // target 200 gives 200x150, while a 600x800 portrait takes the else branch and
                // gives 150x200.
                newHeight = (int)(targetResolutionWidth * (originalSize.Height / originalSize.Width));
            }
            else
            {
                newWidth = (int)(targetResolutionWidth * (originalSize.Width / originalSize.Height));
                newHeight = targetResolutionWidth;
            }

            // The original image is left untouched; the sampled buffer goes into a new Image
            // holding only a primary buffer.
            var resizedBuffer = ImageBufferResizer.ResizeBySampling(image.PrimaryImageBuffer, newWidth, newHeight, progressState);
            var smallImage = new Exchange.Imaging.Types.Image
            {
                PrimaryImageBuffer = resizedBuffer
            };

            return imageToBitmapSourceTranslator.Translate(smallImage, progressState, DefaultDPI);
        }

        /// <summary>
        /// Used as the DPI for every translation and as the default print DPI for saves.
        /// </summary>
        private const int DefaultDPI = 96;

        public void SaveImage(Exchange.Imaging.Types.Image image, string filename, float compressionQuality, IProgressState progressState)
        {
            // Forwards with the default DPI and no metadata.
            SaveImage(image, filename, compressionQuality, progressState, DefaultDPI);
        }

        public void SaveImage(Exchange.Imaging.Types.Image image, string filename, float compressionQuality, IProgressState progressState, int printDPI=DefaultDPI, BitmapMetadata metadata = null)
        {
            // A null progress state is replaced so the ReportProgress callbacks can always call
            // CreateTask.
            progressState = progressState ?? new DummyProgressState();

            // Get an appropriate image plugin for the given file.
            var imagePlugin = GetImagePlugin(filename, true);
            // Save lookup uses only save patterns, with no content-based fallback as loading has.
            if (imagePlugin == null)
            {
                throw new NotSupportedException(string.Format("Could not save given file with any registered image plugin: {0}.", filename));
            }

            // Save the image using the found image plugin.
            try
            {
                // Format index 0 is passed, which is the only index both built-in adapters accept.
                imagePlugin.Save(filename, image, 0, (currentProgress, message) => ReportProgress(progressState, currentProgress, message), printDPI, metadata);
            }
            // TypeLoadException thrown when WPF cannot be loaded
            catch (TypeLoadException)
            {
                // Not very graceful, but it will get the job done
                SaveImageWithoutWPF(filename, image);
            }
        }

        /// <summary>
        /// Writes the image through System.Drawing with the encoder matched to the file extension
        /// at quality 100.
        /// </summary>
        private void SaveImageWithoutWPF(string filename, Exchange.Imaging.Types.Image image)
        {
            // The bitmap is 32 bits per pixel ARGB, matching four bytes per pixel in the image
            // buffer.
            var bitmap = new Bitmap(image.PrimaryImageBuffer.Width, image.PrimaryImageBuffer.Height, PixelFormat.Format32bppArgb);
            var bmpdata = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            // The pixel bytes are copied straight into the locked bitmap memory, so their layout
            // must already match the bitmap's rows.
            Marshal.Copy(image.PrimaryImageBuffer.PixelData, 0, bmpdata.Scan0, image.PrimaryImageBuffer.PixelData.Length);
            bitmap.UnlockBits(bmpdata);

            // Create directory if need be
            var directoryName = Path.GetDirectoryName(filename);
            // Missing parent directories are created before saving; a bare file name has no
            // directory and skips this.
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            // GetEncoderInfo returns null when no installed encoder lists the extension.
            var imageCodecInfo = GetEncoderInfo(filename);
            Encoder anEncoder = System.Drawing.Imaging.Encoder.Quality;
            // Quality 100 is requested regardless of the compressionQuality passed to SaveImage.
            EncoderParameter anEncodeParameter = new EncoderParameter(anEncoder, 100L);
            EncoderParameters anEncodeParameters = new EncoderParameters(1);
            anEncodeParameters.Param[0] = anEncodeParameter;

            bitmap.Save(filename, imageCodecInfo, anEncodeParameters);
        }

        /// <summary>
        /// Finds the GDI+ encoder whose extension list contains the file's extension.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(string fileName)
        {
            // get codec
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            // Extension includes the dot, e.g. ".png"; encoder lists look like "*.PNG", so a
            // case-insensitive match starts at index 1 and the check is for an index greater than
            // 0.
            string fileExtension = new FileInfo(fileName).Extension;

            // find codec fitting for the specified file type
            return encoders.FirstOrDefault(t => t.FilenameExtension.IndexOf(fileExtension, StringComparison.InvariantCultureIgnoreCase) > 0);
        }

        /// <summary>
        /// Translates the BitmapSource to an exchange Image at 96 DPI and saves it through
        /// SaveImage, so the save picks a plugin by file name just like a direct Image save.
        /// </summary>
        public void SaveBitmapSource(BitmapSource bitmapSource, string filename, float compressionQuality, IProgressState progressState)
        {
            // Translate to image.
            Exchange.Imaging.Types.Image image;
            // Translation runs in a progress task created with 0.5 and the save in one created
            // with 1.
            using (progressState.CreateTask(0.5f))
            {
                image = bitmapSourceToImageTranslator.Translate(bitmapSource, progressState, DefaultDPI);
            }

            // Save using overload.
            using (progressState.CreateTask(1f))
            {
                SaveImage(image, filename, compressionQuality, progressState);
            }
        }

        public void SaveLayers(string outputFilename, List<Bitmap> bitmapLayers, IProgressState progressState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Merges every load-capable plugin's patterns into a fresh combined info each time it
        /// runs.
        /// </summary>
        private void BuildFileLoadSupportInfo()
        {
            fileLoadSupportInfo = new FileSupportInfo();
            foreach (IImagePlugin imagePlugin in imagePluginToFileLoadSupportInfoDictionary.Keys)
            {
                // Each plugin's info is assimilated in turn into the combined set.
                fileLoadSupportInfo.Assimilate(imagePluginToFileLoadSupportInfoDictionary[imagePlugin], true);
            }
        }

        private void BuildFileSaveSupportInfo()
        {
            fileSaveSupportInfo = new FileSupportInfo();
            foreach (IImagePlugin imagePlugin in imagePluginToFileSaveSupportInfoDictionary.Keys)
            {
                fileSaveSupportInfo.Assimilate(imagePluginToFileSaveSupportInfoDictionary[imagePlugin], true);
            }
        }

        /// <summary>
        /// Adds the plugin to the load and/or save dictionaries according to its declared support,
        /// then rebuilds the matching aggregate.
        /// </summary>
        private void RegisterImagePlugin(IImagePlugin imagePlugin)
        {
            if (imagePlugin.ImagePluginInfo.SupportsLoad)
            {
                var fileLoadSupportInfo = BuildFileSupportInfo(imagePlugin.ImagePluginInfo.LoadFileTypeDescriptionToFilePatternListDictionary);
                // Dictionary.Add throws if the same plugin instance is registered twice.
                imagePluginToFileLoadSupportInfoDictionary.Add(imagePlugin, fileLoadSupportInfo);
                BuildFileLoadSupportInfo();
            }
            if (imagePlugin.ImagePluginInfo.SupportsSave)
            {
                var fileSaveSupportInfo = BuildFileSupportInfo(imagePlugin.ImagePluginInfo.SaveFileTypeDescriptionToFilePatternListDictionary);
                imagePluginToFileSaveSupportInfoDictionary.Add(imagePlugin, fileSaveSupportInfo);
                BuildFileSaveSupportInfo();
            }
        }

        /// <summary>
        /// Every plugin whose patterns match is checked, and the last match in key order is kept;
        /// null means no plugin claims the file.
        /// </summary>
        private IImagePlugin GetImagePlugin(string filename, bool forSave)
        {
            IImagePlugin desiredPlugin = null;
            Dictionary<IImagePlugin, FileSupportInfo> imagePluginToFileSupportInfoDictionary = forSave ? imagePluginToFileSaveSupportInfoDictionary : imagePluginToFileLoadSupportInfoDictionary;
            foreach (IImagePlugin imagePlugin in imagePluginToFileSupportInfoDictionary.Keys)
            {
                // Matching is done by FileSupportInfo.SupportsFilePath on the whole path.
                if (imagePluginToFileSupportInfoDictionary[imagePlugin].SupportsFilePath(filename))
                {
                    desiredPlugin = imagePlugin;
                }
            }
            return desiredPlugin;
        }

        /// <summary>
        /// Copies each description's pattern sequence into its own list, so the stored info doesn't
        /// depend on the plugin's enumerables.
        /// </summary>
        private static FileSupportInfo BuildFileSupportInfo(IDictionary<string, IEnumerable<string>> fileTypeDescriptionToFilePatternListDictionary)
        {
            var imagePluginFileSupportInfo = new FileSupportInfo();
            foreach (string fileTypeDescription in fileTypeDescriptionToFilePatternListDictionary.Keys)
            {
                imagePluginFileSupportInfo.Add(fileTypeDescription, new List<string>(fileTypeDescriptionToFilePatternListDictionary[fileTypeDescription]));
            }
            // The per-plugin info is locked before it is stored and assimilated.
            imagePluginFileSupportInfo.Lock();
            return imagePluginFileSupportInfo;
        }

        /// <summary>
        /// Reports one progress point by creating a task with the plugin's progress and message and
        /// disposing it at once.
        /// </summary>
        private static void ReportProgress(IProgressState progressState, float progress, string message)
        {
            progressState.CreateTask(progress, message).Dispose();
        }


        #endregion

        #region Built-in Image Plugins

        /// <summary>
        /// Image plugin loading and saving DirectX DDS images.
        /// </summary>
        private class DirectDrawImagePluginAdapter : IImagePlugin
        {
            /// <summary>
            /// Declares load and save support for "*.dds" under the same description.
            /// </summary>
            private readonly ImagePluginInfo imagePluginInfo;

            /// <summary>
            /// Both support flags are set, so RegisterImagePlugin puts this adapter in both
            /// dictionaries.
            /// </summary>
            public DirectDrawImagePluginAdapter()
            {
                imagePluginInfo = new ImagePluginInfo(true, true);
                imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("DirectX DDS Image", "*.dds");
                imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("DirectX DDS Image", "*.dds");
            }

            public ImagePluginInfo ImagePluginInfo { get { return imagePluginInfo; } }

            /// <summary>
            /// Delegates to DirectDrawImageLoadSave; the progress delegate isn't passed on.
            /// </summary>
            public Exchange.Imaging.Types.Image Load(string filename, ProgressReportDelegate progressReportDelegate)
            {
                return DirectDrawImageLoadSave.Load(filename);
            }

            public void Save(string filename, Exchange.Imaging.Types.Image image, int formatIndex, ProgressReportDelegate progressReportDelegate, int printDPI, BitmapMetadata metadata)
            {
                // Only format index 0 is accepted; anything else throws
                // ArgumentOutOfRangeException.
                if (formatIndex != 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                DirectDrawImageLoadSave.Save(image, filename);
            }
        }

        /// <summary>
        /// Image plugin loading and saving the common bitmap formats through the Windows imaging codecs.
        /// </summary>
        private class WindowsBitmapImagePluginAdapter : IImagePlugin
        {
            /// <summary>
            /// Pattern info covers the same five formats that GetBitmapSourceEncoder can encode.
            /// </summary>
            private readonly ImagePluginInfo imagePluginInfo;
            private readonly ITranslator<BitmapSource, Exchange.Imaging.Types.Image> bitmapSourceToImageTranslator;
            private readonly ITranslator<Exchange.Imaging.Types.Image, BitmapSource> imageToBitmapSourceTranslator;

            /// <summary>
            /// The translators come from ImageManager, so this adapter converts with the same
            /// instances as the manager.
            /// </summary>
            public WindowsBitmapImagePluginAdapter(ITranslator<BitmapSource, Exchange.Imaging.Types.Image> bitmapSourceToImageTranslator, ITranslator<Exchange.Imaging.Types.Image, BitmapSource> imageToBitmapSourceTranslator)
            {
                this.bitmapSourceToImageTranslator = bitmapSourceToImageTranslator;
                this.imageToBitmapSourceTranslator = imageToBitmapSourceTranslator;

                imagePluginInfo = new ImagePluginInfo(true, true);
                imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("BMP Image", new[] { "*.bmp" });
                imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("GIF Image", new[] { "*.gif" });
                imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("JPEG Image", new[] { "*.jpg", "*.jpeg" });
                imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("PNG Image", new[] { "*.png" });
                imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("TIFF Image", new[] { "*.tif", "*.tiff" });
                imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("BMP Image", new[] { "*.bmp" });
                imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("GIF Image", new[] { "*.gif" });
                imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("JPEG Image", new[] { "*.jpg", "*.jpeg" });
                imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("PNG Image", new[] { "*.png" });
                imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("TIFF Image", new[] { "*.tif", "*.tiff" });
            }

            public ImagePluginInfo ImagePluginInfo { get { return imagePluginInfo; } }

            /// <summary>
            /// Decodes through WPF from the absolute path, then translates to an exchange Image at
            /// 96 DPI.
            /// </summary>
            public Exchange.Imaging.Types.Image Load(string filename, ProgressReportDelegate progressReportDelegate)
            {
                var bitmapImage = new BitmapImage(new Uri(Path.GetFullPath(filename)));
                // A new DummyProgressState stands in for the caller's progress during translation.
                return bitmapSourceToImageTranslator.Translate(bitmapImage, new DummyProgressState(), DefaultDPI);
            }

            public void Save(string filename, Exchange.Imaging.Types.Image image, int formatIndex, ProgressReportDelegate progressReportDelegate, int printDPI = DefaultDPI, BitmapMetadata metadata = null)
            {
                if (formatIndex != 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // The encoder is chosen by lowercase extension; a file with an unlisted extension
                // throws ArgumentException.
                var encoder = GetBitmapSourceEncoder(filename);
                if (encoder == null)
                {
                    throw new ArgumentException("Could not use bitmap saver to save specified file.");
                }

                var bitmapSource = imageToBitmapSourceTranslator.Translate(image, new DummyProgressState(), printDPI);
                // With metadata, the frame is built with that metadata and no thumbnail or color
                // contexts; otherwise from the bitmap alone.
                encoder.Frames.Add(metadata != null
                                       ? BitmapFrame.Create(bitmapSource, null, metadata, (ReadOnlyCollection<ColorContext>)null)
                                       : BitmapFrame.Create(bitmapSource));

                // Create directory if need be
                var directoryName = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                // FileMode.Create replaces any existing file at the path.
                using (var fileStream = new FileStream(filename, FileMode.Create))
                {
                    encoder.Save(fileStream);
                }
            }

            /// <summary>
            /// Creates an encoder only to test whether the extension is one of the five supported
            /// formats.
            /// </summary>
            public bool SupportsFile(string filename)
            {
                return GetBitmapSourceEncoder(filename) != null;
            }

            /// <summary>
            /// Lowercases so ".PNG" and ".png" pick the same encoder.
            /// </summary>
            private static string GetExtension(string filename)
            {
                // The null-conditional keeps a null extension from throwing here; null then hits
                // the default case and yields no encoder.
                return Path.GetExtension(filename)?.ToLowerInvariant();
            }

            /// <summary>
            /// Returns a fresh encoder each call, since a WPF encoder holds its own frame list.
            /// </summary>
            private static BitmapEncoder GetBitmapSourceEncoder(string filename)
            {
                switch (GetExtension(filename))
                {
                    case ".bmp":
                        return new BmpBitmapEncoder();
                    case ".gif":
                        return new GifBitmapEncoder();
                    case ".jpg":
                    case ".jpeg":
                        // JPEG output is always written at the highest quality level.
                        return new JpegBitmapEncoder { QualityLevel = 100 };
                    case ".png":
                        return new PngBitmapEncoder();
                    case ".tif":
                    case ".tiff":
                        return new TiffBitmapEncoder();
                    default:
                        return null;
                }
            }
        }

        #endregion
    }
}
