/*
 * Declares an empty internal class with no members.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
	class IncludeUtils {
	}
}
