using System.Collections.Generic;
using System.Linq;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	/// <summary>
	/// Holds the extensions that add to the viewport's world pass, in three lists; each list gives
	/// its extensions ordered by priority, and by registration where priorities are equal.
	/// </summary>
	public class ViewportDrawingExtensionManager : IViewportDrawingExtensionManager
	{
		private readonly List<IViewportDrawingExtension> extensions = new List<IViewportDrawingExtension>();

		private readonly List<IViewportDrawingExtension> preExtensions = new List<IViewportDrawingExtension>();

		private readonly List<IViewportDrawingExtension> postExtensions = new List<IViewportDrawingExtension>();

		public IEnumerable<IViewportDrawingExtension> Extensions
		{
			get { return Ordered(extensions); }
		}

		public IEnumerable<IViewportDrawingExtension> PreExtensions
		{
			get { return Ordered(preExtensions); }
		}

		public IEnumerable<IViewportDrawingExtension> PostExtensions
		{
			get { return Ordered(postExtensions); }
		}

		public void RegisterExtension(IViewportDrawingExtension extension)
		{
			Register(extensions, extension);
		}

		public void UnregisterExtension(IViewportDrawingExtension extension)
		{
			Unregister(extensions, extension);
		}

		public void RegisterPreExtension(IViewportDrawingExtension extension)
		{
			Register(preExtensions, extension);
		}

		public void UnregisterPreExtension(IViewportDrawingExtension extension)
		{
			Unregister(preExtensions, extension);
		}

		public void RegisterPostExtension(IViewportDrawingExtension extension)
		{
			Register(postExtensions, extension);
		}

		public void UnregisterPostExtension(IViewportDrawingExtension extension)
		{
			Unregister(postExtensions, extension);
		}

		/// <summary>
		/// A copy, so an extension may register or unregister while the pass is being built.
		/// </summary>
		private static IEnumerable<IViewportDrawingExtension> Ordered(List<IViewportDrawingExtension> list)
		{
			lock (list)
			{
				return list.OrderBy(extension => extension.Priority).ToList();
			}
		}

		private static void Register(List<IViewportDrawingExtension> list, IViewportDrawingExtension extension)
		{
			lock (list)
			{
				if (!list.Contains(extension))
				{
					list.Add(extension);
				}
			}
		}

		private static void Unregister(List<IViewportDrawingExtension> list, IViewportDrawingExtension extension)
		{
			lock (list)
			{
				list.Remove(extension);
			}
		}
	}
}
