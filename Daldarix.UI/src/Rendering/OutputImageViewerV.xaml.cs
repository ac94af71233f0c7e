/*
 * Exposes its inner image content element and raises its own DpiChanged event with the new scale
 * whenever WPF reports a DPI change.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Daldarix.UI.Rendering
{
	[Obfuscation(Exclude = true)]
	public partial class OutputImageViewerV : UserControl
	{
		public delegate void ReceiveDpiChangedDelegate(object sender, DpiScale newDpi);
		public event ReceiveDpiChangedDelegate DpiChanged;

		public OutputImageViewerV()
		{
			InitializeComponent();
		}

		public FrameworkElement ImageContentControl
		{
			get { return imageContentControl; }
		}

		protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
		{
			base.OnDpiChanged(oldDpi, newDpi);
			// Runs after the base handling, so subscribers see the updated control.
			DpiChanged?.Invoke(this, newDpi);
		}
	}
}
