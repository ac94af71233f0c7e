/*
 * An empty view model that adds nothing beyond the inherited change notification.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	internal class CloudRenderingViewModel : BaseViewModel
	{
		public CloudRenderingViewModel()
		{
		}
	}
}
