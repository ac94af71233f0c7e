using Daldarix.Rendering.ApplicationLayer.FeaturePacks;

namespace Daldarix.Applications.Visualize
{
	/// <summary>
	/// The product's feature packs: all but the drive pack, which a separate licence adds; a trial
	/// is restricted.
	/// </summary>
	public class VisualizeFeatureSettings : CompositeBaseFeatureSettings
	{
		public VisualizeFeatureSettings(bool isTrial)
			: base(isTrial, true, true, false, true, true, true, true)
		{
		}
	}
}
