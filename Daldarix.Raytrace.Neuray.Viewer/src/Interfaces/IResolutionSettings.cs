#region Using

using System.ComponentModel;

using Daldarix.Common.Base.Types;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	/// <summary>
	/// This simply retains and caches the current and small mode resolutions.  Used exclusively for small mode.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface IResolutionSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// Gives the full resolution of the view.
		/// </summary>
		Int2 Resolution { get; set; }

		/// <summary>
		/// Gives the resolution of the small mode.  Set this to a value to enable small mode.  The width is intentionaly wider.
		/// </summary>
		int SmallModeResolution { get; set; }

		/// <summary>
		/// Persists the current resolutions.
		/// </summary>
		void Save();
	}
}
