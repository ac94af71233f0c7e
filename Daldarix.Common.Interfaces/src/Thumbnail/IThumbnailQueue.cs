using Daldarix.Common.Base.Events;
using Daldarix.Common.Interfaces.Progress;
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Thumbnail
{
	/// <summary>
	/// An object that constructs thumbnails.
	/// </summary>
	/// <typeparam name="ItemClass"> The item class for which thumbnails are being built.</typeparam>
	[Obfuscation(Exclude = true)]
	public interface IThumbnailQueue<ItemClass>
	{
		event EventHandler<ItemEventArgs<ItemClass>> ThumbnailBuildComplete;
		event EventHandler<ItemEventArgs<ItemClass>> ThumbnailBuildFailed;

		/// <summary>
		/// Lets callers avoid queueing an item twice.
		/// </summary>
		bool IsQueued(ItemClass item);
		/// <summary>
		/// The bool reports whether the item was actually added; callers should not expect
		/// completion events when it returns false.
		/// </summary>
		bool QueueThumbnail(ItemClass item);
		/// <summary>
		/// Clears or processes the pending items; the interface does not say which, and the caller
		/// should not rely on either.
		/// </summary>
		void Flush();
	}
}
