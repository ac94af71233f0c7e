/*
 * Code-behind for a view that exposes its image host element to callers and re-raises WPF's DPI
 * change notification as its own DpiChanged event, passing subscribers only the new scale.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Presentation.BasicControls.ContentControls;
using System.Reflection;
using Daldarix.Common.DataModel;
using Daldarix.Common.Interfaces;

namespace Daldarix.UI.Rendering
{
    [Obfuscation(Exclude = true)]
    public partial class RenderOutputView
    {
        public delegate void ReceiveDpiChangedDelegate(object sender, DpiScale newDpi);
        public event ReceiveDpiChangedDelegate DpiChanged;

        public RenderOutputView()
        {
            InitializeComponent();
        }

        public FrameworkElement ImageContentControl
        {
            get { return imageContentControl; }
        }

        /// <summary>
        /// Raises DpiChanged with the new display scale.
        /// </summary>
        /// <param name="oldDpi">old.</param>
        /// <param name="newDpi">new.</param>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            // The base handler runs first, so subscribers react only after WPF has processed the
            // change. The null-conditional call skips raising the event when nothing is
            // subscribed.
            DpiChanged?.Invoke(this, newDpi);
        }
    }
}
