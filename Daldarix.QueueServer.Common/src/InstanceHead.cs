/*
 * Wraps a single InstanceHandle. The handle is set only through the constructor, stays read-only
 * afterwards, and may be null.
 */
#region Namespaces




#endregion Namespaces

namespace Daldarix.QueueServer.Common
{
    internal class InstanceHead
    {
        #region Constructors

        public InstanceHead(InstanceHandle headNodeHandle)
        {
            Handle = headNodeHandle;
        }

        #endregion Constructors

        #region Properties

        public InstanceHandle Handle { get; private set; }

        #endregion Properties
    }
}
