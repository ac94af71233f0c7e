/*
 * Lists palette windows, ending in a member used as a count.
 */
namespace Daldarix.UI.Palette.EasyMode;

public enum PaletteWindows
{
	Materials,
	Scenes,
	LibMaterials,
	LibScenes,
	Camera,
	RenderProfiles,
	HotKeys,
	/// <summary>
	/// This member takes the value 7, the number of members declared before it.
	/// </summary>
	NumViews
}
