/*
 * Declares the image services a host context exposes: the image manager, with ImageManager named
 * as its implementation, and three translator objects. Each translator carries two Provides
 * attributes naming both directions of one ITranslator pair, so a single object covers a
 * conversion and its reverse between Image, the System.Drawing Bitmap and the WPF BitmapSource.
 */
using System.Reflection;


using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

using Daldarix.MetadataInjector;

using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Image;

namespace Daldarix.Common.Image
{
	[Obfuscation(Exclude=true)]
	public interface IImageShellContext
	{
		[Implementation(typeof(ImageManager))]
		IImageManager ImageManager { get; }


		// Image <-> Bitmap
		[Provides(typeof(ITranslator<System.Drawing.Bitmap, Exchange.Imaging.Types.Image>))]
		[Provides(typeof(ITranslator<Exchange.Imaging.Types.Image, System.Drawing.Bitmap>))]
		ImageTranslatorBitmap ImageTranslatorBitmap { get; }

		// Image <-> BitmapSource
		[Provides(typeof(ITranslator<System.Windows.Media.Imaging.BitmapSource, Exchange.Imaging.Types.Image>))]
		[Provides(typeof(ITranslator<Exchange.Imaging.Types.Image, System.Windows.Media.Imaging.BitmapSource>))]
		ImageTranslatorBitmapSource ImageTranslatorBitmapSource { get; }

		// Bitmap <-> BitmapSource
		[Provides(typeof(ITranslator<System.Drawing.Bitmap, System.Windows.Media.Imaging.BitmapSource>))]
		[Provides(typeof(ITranslator<System.Windows.Media.Imaging.BitmapSource, System.Drawing.Bitmap>))]
		BitmapToBitmapSourceTranslator BitmapToBitmapSourceTranslator { get; }
	}
}
