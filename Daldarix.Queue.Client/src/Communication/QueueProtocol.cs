/*
 * Holds the queue connection constants and one shared set of message types, which the static
 * constructor builds once with the protocol version and fills with the three request and
 * acknowledgement types and the binary job-data type.
 */
using Daldarix.Common.Base.Net;

namespace Daldarix.Queue.Client.Communication
{
    public static class QueueProtocol
    {
        public const int QueuePort = 41321;
        public const int ProtocolVersion = 4;
        public static readonly NetGlobSet QueueNetGlobSet;

        static QueueProtocol()
        {
            QueueNetGlobSet = new NetGlobSet(ProtocolVersion);

            // Messages/structures
            QueueNetGlobSet.AddType<CRequestEnqueueJobFromFile>();
            QueueNetGlobSet.AddType<CRequestEnqueueJobWithData>();
            QueueNetGlobSet.AddType<SDataAcknowledged>();
            QueueNetGlobSet.AddBinarySerializableType<CRenderJobData>();
        }
    }
}
