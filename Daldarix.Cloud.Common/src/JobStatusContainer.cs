/*
 * Pairs a JobStatus with a free-text status string.
 */
namespace Daldarix.Cloud.Common
{
    public struct JobStatusContainer
    {
        public JobStatus JobStatus { get; set; }

        public string AdditionalStatus { get; set; }
    }
}
