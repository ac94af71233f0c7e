/*
 * Pairs the hash code of an object, fixed at construction, with a mutable flag saying whether work
 * for that object should be cancelled.
 */
namespace Daldarix.Cloud.Common
{
    internal class CancellationToken
    {
        public int ObjectToCancelHashCode { get; private set; }
        public bool ShouldCancel { get; set; }

        public CancellationToken(int hashCode, bool cancel = false)
        {
            this.ObjectToCancelHashCode = hashCode;
            this.ShouldCancel = cancel;
        }

        public override string ToString()
        {
            return $"HashCode: {ObjectToCancelHashCode} ShouldCancel {ShouldCancel}";
        }
    }
}
