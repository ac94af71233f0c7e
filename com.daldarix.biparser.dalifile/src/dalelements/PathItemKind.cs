/*
 * Enumerates the kinds a path value can be tagged with.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
    public enum PathItemKind {
        General, Texture, Output, Cache, Binary, Include
    }
}
