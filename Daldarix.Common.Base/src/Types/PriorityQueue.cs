/*
 * Alias of MinHeap that adds nothing; all behavior is inherited.
 */
namespace Daldarix.Common.Base.Types
{
    public class PriorityQueue<T> : MinHeap<T>
    {
        public PriorityQueue()
        {
        }
    }
}
