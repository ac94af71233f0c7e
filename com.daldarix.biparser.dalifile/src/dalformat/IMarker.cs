/*
 * Defines a saved read position that can be returned to, discarded, or named in messages.
 */
namespace com.daldarix.biparser.dalifile.dalformat {
    public interface IMarker {
        void Return();
        void Discard();
        string GetHumanReadableName();
    }
}
