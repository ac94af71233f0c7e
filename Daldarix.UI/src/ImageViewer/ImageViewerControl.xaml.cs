using System.Reflection;
using System.Windows;

namespace Daldarix.UI
{
    /// <summary>
    /// Shows the image of an image viewer view model; the image viewer controller binds its
    /// commands and drops.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public partial class ImageViewerControl
    {
        public delegate void ReceiveDpiChangedDelegate(object sender, DpiScale newDpi);
        public event ReceiveDpiChangedDelegate DpiChanged;

        public ImageViewerControl()
        {
            InitializeComponent();
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            DpiChanged?.Invoke(this, newDpi);
        }
    }
}
