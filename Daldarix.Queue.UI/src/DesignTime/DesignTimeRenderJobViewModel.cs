/*
 * Holds one render job's display data for design-time use. The constructor stores the job and
 * marks the item selected. ProjectName and ResolutionInfo read from the stored job each time they
 * are accessed, so RenderJob must be set before they are read.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using Daldarix.Cloud.Common;

namespace Daldarix.Queue.UI.DesignTime {
    [System.Reflection.Obfuscation(Exclude = true)]
    public class DesignTimeRenderJobViewModel {

        public DesignTimeRenderJobViewModel(JobInfo jobInfo) {
            RenderJob = jobInfo;
            // Every instance starts out selected.
            IsSelected = true;
        }

        public JobInfo RenderJob { get; set; }

        public DesignTimeQueueViewModel QueueViewModel { get; set; }

        public bool IsSelected { get; set; }

        public string ProjectName{get {return this.RenderJob.ProjectName;} }

        /// <summary>
        /// Joins the job's reference pixel sizes with "x": for example, a width of 1920 and a
        /// height of 1080 give "1920x1080".
        /// </summary>
        public string ResolutionInfo { get { return RenderJob.RenderOutputSettings.SizeSettings.ReferenceWidthPixels.ToString() + "x" + RenderJob.RenderOutputSettings.SizeSettings.ReferenceHeightPixels.ToString(); } }

        public string ElapsedTimeInfo { get; set; }
        public string JobStatusInfo { get; set; }

    }

}
