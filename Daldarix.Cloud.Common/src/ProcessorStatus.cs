/*
 * Holds a snapshot of a job's progress and converts it to and from an XDoc. Serialize writes a
 * "processor-status" element with one child per property, and DeSerialize reads the same child
 * names back. JobInfo embeds this element when serializing and passes it back here when it is
 * present. ElapsedTime and TimeRemaining are stored as their ToString text and read with
 * TimeSpan.Parse, so both sides rely on the same format.
 */
using System;

using MindTouch.Xml;
using Daldarix.Common.Base.Types;
using System.Reflection;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// The status of a job or processor
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ProcessorStatus
    {
        public ProcessorStatus() { }
        /// <summary>
        /// Percentage complete, where 0 is 0 and 100 is 100 percent.
        /// </summary>
        public int Progress { get; set; }

        public JobStatus JobStatus { get; set; }

        public TimeSpan ElapsedTime { get; set; }

        public TimeSpan TimeRemaining { get; set; }

        public int FramesRendered { get; set; }

        public int AnimationFramesCompleted { get; set; }

        public Int2 CurrentResolution { get; set; }

        /// <returns>An XDoc that represents the <see cref="ProcessorStatus"/> class</returns>
        public XDoc Serialize()
        {
            XDoc doc = new XDoc("processor-status");
            // DeSerialize reads this same camel-cased "jobStatus" name, so renaming one side means
            // renaming the other.
            doc.Start("jobStatus").Value(JobStatus).End();
            doc.Start("progress").Value(Progress).End();
            doc.Start("elapsed-time").Value(ElapsedTime.ToString()).End();
            doc.Start("time-remaining").Value(TimeRemaining.ToString()).End();
            doc.Start("frames-rendered").Value(FramesRendered).End();
            doc.Start("animation-frames-completed").Value(AnimationFramesCompleted).End();
            doc.Start("current-res").Value(CurrentResolution).End();
            return doc;
        }

        /// <returns>A ProcessorStatus object given an XDoc that represents the serialized version of this class</returns>
        public static ProcessorStatus DeSerialize(XDoc doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            // Enum.Parse throws ArgumentException for an unknown name; JobInfo.DeSerialize catches
            // that and returns null for the whole job.
            ProcessorStatus status = new ProcessorStatus {
                JobStatus = (JobStatus)Enum.Parse(typeof (JobStatus), doc["jobStatus"].AsInnerText) };

            // A missing or non-integer count falls back to 0, while missing time text makes
            // TimeSpan.Parse throw.
            status.Progress = doc["progress"].AsInt ?? 0;
            status.ElapsedTime = TimeSpan.Parse(doc["elapsed-time"].AsInnerText);
            status.TimeRemaining= TimeSpan.Parse(doc["time-remaining"].AsInnerText);
            status.FramesRendered = doc["frames-rendered"].AsInt ?? 0;
            status.AnimationFramesCompleted = doc["animation-frames-completed"].AsInt ?? 0;
            status.CurrentResolution = Int2.Parse(doc["current-res"].AsInnerText);
            return status;
        }
    }
}
