using System;
using System.Xml;
using System.Xml.Serialization;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Statistics about a job processor and the jobs it has handled.
    /// </summary>
    public class JobProcessorStatus
    {
        /// <summary>
        /// Plain settable properties so XmlSerializer can build and fill this type.
        /// </summary>
        public JobProcessorStatus() { }

        public Guid Id { get; set; }

        /// <summary>
        /// The parser sends this whole object through XmlSerializer, so renaming a property changes
        /// the element name on the wire.
        /// </summary>
        public int NumJobsProcessed { get; set; }

        public int NumJobsFailed { get; set; }

        public int NumJobsAborted { get; set; }

        public int NumJobsCompleted { get; set; }

        public WorkFlowStep WorkFlowSpecialty { get; set; }

        public DateTime LastJobDispatchTime { get; set; }

        [XmlIgnore]
        public TimeSpan AverageJobTime { get; set; }

        /// <summary>
        /// XmlSerializer cannot write a TimeSpan, so AverageJobTime travels under its own element name as a duration string.
        /// </summary>
        [XmlElement("AverageJobTime")]
        public string AverageJobTimeXml
        {
            get { return XmlConvert.ToString(AverageJobTime); }
            set { AverageJobTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }
    }
}
