using Daldarix.Common.Base.Events;
using Daldarix.Common.Interfaces.Progress;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Daldarix.Common.Interfaces.Thumbnail
{
	/// <summary>
	/// An object capable of constructing thumbnails.
	/// </summary>
	/// <typeparam name="ItemClass">The item class for which thumbnails are being built.</typeparam>
	[Obfuscation(Exclude = true)]
	public interface IThumbnailBuilder<ItemClass>
	{
		/// <summary>
		/// Called on work for one item; the progress state lets a long build report how far it has
		/// got.
		/// </summary>
		BitmapSource BuildThumbnail(ItemClass item, IProgressState progressState);
	}
}
