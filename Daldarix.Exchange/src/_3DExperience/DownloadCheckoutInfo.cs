/*
 * Checkout result type that adds no members to FileCheckoutInfo.
 */
namespace Daldarix.Exchange._3DExperience {
	public class DownloadCheckoutInfo : FileCheckoutInfo {
	}
}
