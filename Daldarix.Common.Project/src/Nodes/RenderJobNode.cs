namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Serialization;

    using Daldarix.Cloud.Common;
    using Daldarix.RenderOutputSettings.Settings;

    /// <summary>
    /// This node type is different. The <see cref="Guid"/> of the node is the <see cref="RenderJob.JobId"/>
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class RenderJobNode : BaseNode
    {
        /// <summary>
        /// Gets or sets the file list.
        /// </summary>
        /// <value>
        /// The file list.
        /// </value>
        public List<FileInfoSerializable> FileList { get; set; } = new List<FileInfoSerializable>();
       
        /// <summary>
        /// Gets or sets the render output settings.
        /// </summary>
        /// <value>The render output settings.</value>
        public RenderOutputSettings RenderOutputSettings { get; set; }

        /// <summary>
        /// Gets or sets the device configuration.
        /// </summary>
        /// <value>The device configuration.</value>
        public RenderDeviceConfiguration DeviceConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the original submission date.
        /// </summary>
        /// <value>The original submission date.</value>
        public DateTime OriginalSubmissionDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// Gets or sets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public int Progress { get; set; }

        /// <summary>
        /// Gets or sets the job status.
        /// </summary>
        /// <value>The job status.</value>
        public JobStatus JobStatus { get; set; }

        /// <summary>
        /// This value is only ser/ded in brwoser friendly format
        /// </summary>
        /// <value>
        /// The elapsed time.
        /// </value>
        [XmlIgnore]
        public TimeSpan ElapsedTime { get; set; }

        /// <summary>
        /// This will be serialized as an XML duration string: http://books.xmlschemata.org/relaxng/ch19-77049.html
        /// </summary>
        /// <value>
        /// The elapsed time string.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        [XmlElement(DataType = "duration", ElementName = nameof(ElapsedTime))]
        public string ElapsedTimeString
        {
            // Written as an XML duration. For example, 1 h 30 min becomes "PT1H30M".
            get => XmlConvert.ToString(this.ElapsedTime);
            // A null or empty element loads as zero instead of failing to parse. Any other text
            // that is not a valid duration throws.
            set => this.ElapsedTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        /// <summary>
        /// Gets or sets the time remaining.
        /// </summary>
        /// <value>
        /// The time remaining.
        /// </value>
        [XmlIgnore]
        public TimeSpan TimeRemaining { get; set; }

        /// <summary>
        /// This will be serialized as an XML duration string: http://books.xmlschemata.org/relaxng/ch19-77049.html
        /// </summary>
        /// <value>
        /// The time remaining string.
        /// </value>
        [System.ComponentModel.Browsable(false)]
        [XmlElement(DataType = "duration", ElementName = nameof(TimeRemaining))]
        public string TimeRemainingString
        {
            // Same duration format as ElapsedTimeString. For example, 45 s becomes "PT45S".
            get => XmlConvert.ToString(this.TimeRemaining);
            // A null or empty element loads as TimeSpan.Zero.
            set => this.TimeRemaining = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        /// <summary>
        /// Gets or sets the frames rendered.
        /// </summary>
        /// <value>
        /// The frames rendered.
        /// </value>
        public int FramesRendered { get; set; }

        /// <summary>
        /// Gets or sets the animation frames completed.
        /// </summary>
        /// <value>
        /// The animation frames completed.
        /// </value>
        public int AnimationFramesCompleted { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderJobNode" /> class.
        /// </summary>
        public RenderJobNode()
        {
        }

        /// <summary>
        /// Adds the specified m.
        /// </summary>
        /// <param name="m">The m.</param>
        public void Add(FileInfoSerializable m)
        {
            // Appends with no duplicate or null check.
            this.FileList.Add(m);
        }
    }
}
