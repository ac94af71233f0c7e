using System;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Used for Logging the processor metrics.
    /// </summary>
    [Serializable]
    public class ProcessorMetrics
    {
        /// <summary>
        /// The name of the Processor, usually just typeof(this).FullName
        /// </summary>
        public string ProcessorType { get; private set; }

        /// <summary>The time that this processor started work on the job.</summary>
        public DateTime StartTime
        {
            // startTime is local DateTime.Now, so this returns UTC.
            get { return startTime.ToUniversalTime(); }
        }

        /// <summary>The time that this processor Completed work on the job.</summary>
        public DateTime EndTime
        {
            // EndTime must be set before reading; a default endTime gives a large negative
            // TotalProcessTime.
            get { return endTime.ToUniversalTime(); }
            set { endTime = value; }
        }

        /// <summary>The duration it took for this processor to process the job.</summary>
        public TimeSpan TotalProcessTime
        {
            // Both sides are UTC, so a daylight-saving change between start and end does not skew
            // the duration.
            get { return EndTime.Subtract(StartTime); }
        }

        /// <summary>
        /// The Exit status for this processor.
        /// </summary>
        public ProcessorExitStatus ExitStatus { get; set; }

        /// <summary>
        /// Custom metrics that the processor can store.
        /// </summary>
        public XDoc CustomMetrics { get; private set; }

        private DateTime startTime;
        private DateTime endTime;

        /// <param name="parentProcessorType">The type of processor that is creating this metric,
        /// usually just typeof(this) (the Processor's Type) </param>
        public ProcessorMetrics(Type parentProcessorType)
        {
            CustomMetrics = new XDoc("custom-metrics");
            ProcessorType = parentProcessorType.FullName;
            // Start time is taken at construction, so create this when the work begins.
            startTime = DateTime.Now;
        }

        /// <summary>Used in the Deserialization method</summary>
        public ProcessorMetrics(string processorType, DateTime startTime, DateTime endTime, ProcessorExitStatus exitStatus, XDoc customMetrics)
        {
            ProcessorType = processorType;
            this.startTime = startTime;
            EndTime = endTime;
            ExitStatus = exitStatus;
            CustomMetrics = customMetrics;
        }

        /// <returns>An XDoc that represents the <see cref="ProcessorMetrics"/> class</returns>
        public XDoc Serialize()
        {
            XDoc doc = new XDoc("processor");
            doc.Start("processor-type").Value(ProcessorType).End();
            doc.Start("start-time").Value(StartTime).End();
            doc.Start("end-time").Value(EndTime).End();
            doc.Start("total-process-time").Value(TotalProcessTime).End();
            // Written as the enum name so the Enum.Parse in DeSerialize can read it back.
            doc.Start("exit-status").Value(ExitStatus.ToString()).End();
            doc.Add(CustomMetrics);

            return doc;
        }

        /// <returns>A <see cref="ProcessorMetrics"/> object given an XDoc that represents the serialized version of this class</returns>
        public static ProcessorMetrics DeSerialize(XDoc processorMetricsDoc)
        {
            // Any parse failure gives null instead of throwing, so callers must check for null.
            try
            {
                var processorType = QueueEngineDreamParser.GetValue(processorMetricsDoc, "processor-type");
                // The stored UTC time is parsed back without a kind, so ToUniversalTime in the
                // getters can shift it again by the local offset.
                var startTime =
                    DateTime.Parse(QueueEngineDreamParser.GetValue(processorMetricsDoc, "start-time"));
                var endTime =
                    DateTime.Parse(QueueEngineDreamParser.GetValue(processorMetricsDoc, "end-time"));
                var exitStatus = (ProcessorExitStatus)
                    Enum.Parse(typeof (ProcessorExitStatus),
                               QueueEngineDreamParser.GetValue(processorMetricsDoc, "exit-status"));
                var customMetrics = processorMetricsDoc["custom-metrics"];

                return new ProcessorMetrics(processorType, startTime, endTime, exitStatus, customMetrics);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }
    }
}
