/*
 * Holds the settings of one render job, such as output size, engine and method, how long to
 * refine, output file naming, passes and thumbnail, as a serializable and cloneable object. The
 * default constructor fills in starting values, and the second constructor copies them from any
 * IRenderDefinition and attaches a RenderDefinitionCommand. The properties with backing fields
 * raise PropertyChanged through a helper so bound views can follow edits, while the
 * auto-properties raise nothing. Equals and GetHashCode work over a chosen subset of the settings,
 * and Clone makes a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Offline;
using RenderLocation = Daldarix.Common.Interfaces.Offline.RenderLocation;
using RenderApplication = Daldarix.Common.Interfaces.Offline.RenderApplication;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Base.General;

namespace Daldarix.Cloud.Common
{

    [Serializable]
    [Obfuscation(Exclude = true)]
    public class RenderDefinition : IRenderDefinition, ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for RendererSelection, the only notifying property whose setter skips
        /// unchanged values.
        /// </summary>
        private RenderingMethodEnum _renderingMethodEnum;
        private string _clusterHeadNode;
        /// <summary>
        /// Starts at 1 under the default constructor; the copy constructor overwrites it from its
        /// source.
        /// </summary>
        private int maxClusterNodesToReserve = 1;
        /// <summary>
        /// Starts at 10 under the default constructor; the copy constructor overwrites it from its
        /// source.
        /// </summary>
        private float _updateInterval = 10;
        private RenderLocation renderLocation;
        private RefineUntils refineUntil;
        private bool irtInteractiveMode;
        private double printDPI;
        private int frameCount;
        private bool denoiserEnabled;

        /// <summary>
        /// Starts a job at 640x480 that refines until 100 frames, with a 128x72 thumbnail and 96
        /// DPI. Settings not assigned here, such as ClusterHeadNode, Filename and Command, stay
        /// null. Assigning through the properties runs the notifying setters, but no handler can be
        /// subscribed yet.
        /// </summary>
        public RenderDefinition()
        {
            RenderEngine = RenderEngine.Stellar;
            RendererSelection = RenderingMethodEnum.Accurate;
            DeleteFileWhenComplete = false;
            Resolution = new Int2(640, 480);
            RefineUntil = RefineUntils.FrameCount;
            FrameCount = 100;
            DenoiserEnabled = false;
            AnimationTime = 0;
            ShowAlpha = true;
            EnableRenderPasses = false;
            RenderPassesOptions = RenderLayers.None;
            EnableFinalThumbnail = false;
            ThumbnailResolution = new Int2(128, 72);
            IrtInteractiveMode = false;
            PrintDPI = 96.0;
        }

        /// <summary>
        /// Copies settings one by one and does not chain to the default constructor. EnableStellar,
        /// AllCameras, AllConfigurations, TilingStrategy and the three Materials settings are not
        /// copied and keep their type defaults. Reference-typed values are shared with the source
        /// rather than duplicated.
        /// </summary>
        public RenderDefinition(IRenderDefinition renderDef, RenderDefinitionCommand command)
        {
            Resolution = renderDef.Resolution;
            RenderEngine = renderDef.RenderEngine;
            RendererSelection = renderDef.RendererSelection;
            ClusterHeadNode = renderDef.ClusterHeadNode;
            MaxClusterNodesToReserve = renderDef.MaxClusterNodesToReserve;
            UpdateInterval = renderDef.UpdateInterval;
            RenderLocation = renderDef.RenderLocation;
            RefineUntil = renderDef.RefineUntil;
            RenderTime = renderDef.RenderTime;
            FrameCount = renderDef.FrameCount;
            DenoiserEnabled = renderDef.DenoiserEnabled;
            Filename = renderDef.Filename;
            ProjectName = renderDef.ProjectName;
            DeleteFileWhenComplete = renderDef.DeleteFileWhenComplete;
            OutputPath = renderDef.OutputPath;
            OutputPrefix = renderDef.OutputPrefix;
            OutputExtension = renderDef.OutputExtension;
            FrameComplexityEstimate = renderDef.FrameComplexityEstimate;
            AnimationTime = renderDef.AnimationTime;
            ShowAlpha = renderDef.ShowAlpha;
            EnableRenderPasses = renderDef.EnableRenderPasses;
            RenderPassesOptions = renderDef.RenderPassesOptions;
            EnableFinalThumbnail = renderDef.EnableFinalThumbnail;
            ThumbnailResolution = renderDef.ThumbnailResolution;
            RenderApplication = renderDef.RenderApplication;
            IrtInteractiveMode = renderDef.IrtInteractiveMode;
            PrintDPI = renderDef.PrintDPI;

            // Command comes from the argument, not from renderDef, so the copy can carry a
            // different command than its source.
            Command = command;
         }

        public Int2 Resolution { get; set; }

        public RenderEngine RenderEngine { get; set; }

        public bool EnableStellar { get; set; }

        public RenderingMethodEnum RendererSelection
        {
            get { return _renderingMethodEnum;}
            // Returns early on an equal value, so reassigning the same method raises no
            // notification. The other notifying setters raise on every assignment.
            set { if (_renderingMethodEnum==value){return;} _renderingMethodEnum=value; PropertyChanged.RaiseThisPropertyChanged(this, "RendererSelection"); }
        }

        public string ClusterHeadNode { get { return _clusterHeadNode; } set { _clusterHeadNode = value; PropertyChanged.RaiseThisPropertyChanged(this, "ClusterHeadNode"); } }
        public int MaxClusterNodesToReserve { get { return maxClusterNodesToReserve; } set { maxClusterNodesToReserve = value; PropertyChanged.RaiseThisPropertyChanged(this, "MaxClusterNodesToReserve"); } }
        public float UpdateInterval { get { return _updateInterval; } set { _updateInterval = value; PropertyChanged.RaiseThisPropertyChanged(this, "UpdateInterval"); } }
        public RenderLocation RenderLocation { get { return renderLocation; } set { renderLocation = value; PropertyChanged.RaiseThisPropertyChanged(this, "RenderLocation"); } }

        public RefineUntils RefineUntil
        {
            get { return refineUntil;}
            set { refineUntil = value; PropertyChanged.RaiseThisPropertyChanged(this, "RefineUntil"); }
        }

        public bool IrtInteractiveMode { get { return irtInteractiveMode; } set { irtInteractiveMode = value; PropertyChanged.RaiseThisPropertyChanged(this, "IrtInteractiveMode"); } }
        public double PrintDPI { get { return printDPI; } set { printDPI = value; PropertyChanged.RaiseThisPropertyChanged(this, "PrintDPI"); } }
        /// <summary>
        /// The cast in RenderTimeInMilli truncates toward zero, so a RenderTime of 1500.7 ms
        /// round-trips through XML as 1500 ms.
        /// </summary>
        [XmlIgnore]
        public TimeSpan RenderTime { get; set; }
        /// <summary>
        /// RenderTime is skipped by XmlSerializer, so this property carries it, in milliseconds.
        /// </summary>
        public long RenderTimeInMilli { get { return (long)RenderTime.TotalMilliseconds; } set{ RenderTime = TimeSpan.FromMilliseconds(value);} }
        public int FrameCount
        {
            get { return frameCount; }
            set
            {
                frameCount = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "FrameCount");

            }
        }

        public bool DenoiserEnabled
        {
            get { return denoiserEnabled; }
            set
            {
                denoiserEnabled = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "DenoiserEnabled");
            }
        }

        public string Filename { get; set; }
        public string ProjectName { get; set; }

        public bool DeleteFileWhenComplete { get; set; }
        public string OutputPath { get; set; }
        public string OutputPrefix { get; set; }
        public string OutputExtension { get; set; }
        public bool ShowAlpha { get; set; }

        /// <summary>
        /// Equals compares this by reference, and RenderType reads its runtime type.
        /// </summary>
        public RenderDefinitionCommand Command { get; set; }

        // LETS ASSUME ONE SAMPLE COST ONE MULTIPLIER
        public float FrameComplexityEstimate { get; set; }
        public float AnimationTime { get; set; }
        public bool EnableRenderPasses { get; set; }
        // Not a comprehensive list, just those we need to know remotely
        public RenderLayers RenderPassesOptions { get; set; }

        public bool EnableFinalThumbnail { get; set; }
        public Int2 ThumbnailResolution { get; set; }
        public RenderApplication RenderApplication { get; set; }
        public bool AllCameras { get; set; }
        public bool AllConfigurations { get; set; }
        public TilingStrategy TilingStrategy { get; set; }
        /// <summary>
        /// Gives the full runtime type name of Command. It needs Command to be set: after the
        /// default constructor it is null, and this getter then throws NullReferenceException.
        /// </summary>
        public string RenderType { get { return Command.GetType().ToString(); } }
        public string MaterialsFile { get; set; }
        public string MaterialsLocation { get; set; }
        public string MaterialsTarget { get; set; }

        // PropertyChanged does not follow an open/closed principle.  Pushing changes to the UI is a responsibility of
        // the UI.
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Requires an exact type match, so an instance of a subclass never equals a
        /// RenderDefinition even with the same values. Settings not listed in the comparison, such
        /// as RenderEngine, MaxClusterNodesToReserve, RenderLocation, RenderTime and
        /// RenderApplication, do not affect equality. Two definitions that differ only there
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != typeof(RenderDefinition))
            {
                return false;
            }
            var renderDef = (RenderDefinition)obj;
            // String settings compare by value, but Command must be the very same object. Two
            // definitions built with separate but identical command instances are therefore
            // unequal.
            return renderDef.Resolution == Resolution &&
                   renderDef.RendererSelection == RendererSelection &&
                   renderDef.ClusterHeadNode == ClusterHeadNode &&
                   renderDef.UpdateInterval == UpdateInterval &&
                   renderDef.RefineUntil == RefineUntil &&
                   renderDef.DeleteFileWhenComplete == DeleteFileWhenComplete &&
                   renderDef.FrameCount == FrameCount &&
                   renderDef.DenoiserEnabled == DenoiserEnabled &&
                   renderDef.Filename == Filename &&
                   renderDef.ProjectName == ProjectName &&
                   renderDef.OutputPath == OutputPath &&
                   renderDef.OutputPrefix == OutputPrefix &&
                   renderDef.OutputExtension == OutputExtension &&
                   renderDef.FrameComplexityEstimate == FrameComplexityEstimate &&
                   renderDef.ShowAlpha == ShowAlpha &&
                   renderDef.AnimationTime == AnimationTime &&
                   renderDef.EnableRenderPasses == EnableRenderPasses &&
                   renderDef.RenderPassesOptions == RenderPassesOptions &&
                   ReferenceEquals(renderDef.Command, Command) &&
                   renderDef.ThumbnailResolution == ThumbnailResolution &&
                   renderDef.EnableFinalThumbnail == EnableFinalThumbnail &&
                   renderDef.IrtInteractiveMode == irtInteractiveMode;
        }

        /// <summary>
        /// XORs hashes of fields that Equals also compares, so equal definitions always get equal
        /// hashes. FrameComplexityEstimate, ShowAlpha and IrtInteractiveMode are compared but left
        /// out of the hash, which keeps that rule intact. Leaving them out only makes definitions
        /// that differ in just those fields collide.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = Resolution.GetHashCode()
                   ^ RendererSelection.GetHashCode()
                   ^ RefineUntil.GetHashCode()
                   ^ DeleteFileWhenComplete.GetHashCode()
                   ^ FrameCount.GetHashCode()
                   ^ DenoiserEnabled.GetHashCode()
                   ^ AnimationTime.GetHashCode()
                   ^ EnableRenderPasses.GetHashCode()
                   ^ RenderPassesOptions.GetHashCode()
                   ^ ThumbnailResolution.GetHashCode()
                   ^ EnableFinalThumbnail.GetHashCode()
                   ^ UpdateInterval.GetHashCode();               

            // A null string contributes nothing and leaves the hash unchanged. This matches
            // Equals, where two nulls compare equal.
            if (ClusterHeadNode != null)
            {
                hashCode ^= ClusterHeadNode.GetHashCode();
            }
            if (Filename != null)
            {
                hashCode ^= Filename.GetHashCode();
            }
            if (ProjectName != null)
            {
                hashCode ^= ProjectName.GetHashCode();
            }
            if (OutputPath != null)
            {
                hashCode ^= OutputPath.GetHashCode();
            }
            if (OutputPrefix != null)
            {
                hashCode ^= OutputPrefix.GetHashCode();
            }
            if (OutputExtension != null)
            {
                hashCode ^= OutputExtension.GetHashCode();
            }
            // Equal definitions hold the same Command reference, so this term is identical for
            // both, whatever Command's own hashing does.
            if (Command != null)
            {
                hashCode ^= Command.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Shallow copy: strings, Command and other reference values are shared with the original.
        /// The PropertyChanged backing field is copied too, so the clone starts with the same
        /// subscribers as its source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
