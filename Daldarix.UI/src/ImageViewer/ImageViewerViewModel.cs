/*
 * Holds the state of one image viewer document for binding. Filename names the file, and Image
 * loads it anew on every read. Filenames, Zoom, Dpi and Size are stored values whose setters raise
 * PropertyChanged with their own name. Filename also raises Image, so the picture follows the
 * file.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Daldarix.UI
{
    /// <summary>
    /// One image viewer document: the file shown, the files it steps through, and the zoom.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImageViewerViewModel : INotifyPropertyChanged
    {
        private string filename;
        private ObservableCollection<string> filenames = new ObservableCollection<string>();
        /// <summary>
        /// Starts at 1.0, and Dpi at 1.0 on both axes; these setters raise even when the value is
        /// unchanged.
        /// </summary>
        private double zoom = 1.0;
        private DpiScale dpi = new DpiScale(1.0, 1.0);
        private Size size;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The file shown; setting it loads the image.
        /// </summary>
        public string Filename
        {
            get { return filename; }
            set
            {
                // An unchanged name raises nothing, so the image is not read again.
                if (filename == value)
                {
                    return;
                }

                filename = value;
                RaisePropertyChanged("Filename");
                // Image is computed on each read, so raising it makes bindings load the new file
                // from disk.
                RaisePropertyChanged("Image");
            }
        }

        public ObservableCollection<string> Filenames
        {
            get { return filenames; }
            set
            {
                filenames = value;
                RaisePropertyChanged("Filenames");
            }
        }

        /// <summary>
        /// The image of the file, or null when it cannot be read.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                if (string.IsNullOrEmpty(filename))
                {
                    return null;
                }

                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole image during EndInit, so read errors surface here and
                    // the file is not held open afterwards.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    // A relative path is not a valid absolute URI and throws; the catch below
                    // turns that into null.
                    image.UriSource = new Uri(filename);
                    image.EndInit();
                    return image;
                }
                catch (Exception)
                {
                    // Any failure, such as a missing file or an unknown format, yields null
                    // instead of an exception in the binding.
                    return null;
                }
            }
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                zoom = value;
                RaisePropertyChanged("Zoom");
            }
        }

        public DpiScale Dpi
        {
            get { return dpi; }
            set
            {
                dpi = value;
                RaisePropertyChanged("Dpi");
            }
        }

        public Size Size
        {
            get { return size; }
            set
            {
                size = value;
                RaisePropertyChanged("Size");
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
