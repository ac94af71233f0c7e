/*
 * Separate type for the expand checkout step, adding no members.
 */
namespace Daldarix.Exchange._3DExperience {
	public class ExpandCheckoutInfo : FileCheckoutInfo {
	}
}
