/*
 * Holds one render profile as a bindable object: a name, a capture mode and a RenderDefinition
 * with the rendering parameters. Only the Name and RenderDefinition setters raise change
 * notifications. Setting CaptureModeVal also sets DoMovieEncoding. Format, Size and Frames read
 * through RenderDefinition, so it must not be null.
 */
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Cloud.Common;
using System;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer.RenderProfiles
{
    [Serializable]
    [Obfuscation(Exclude = true)]
	public class RenderProfile : BindableObject, IRenderProfile, ISmartComboBoxItem
    {
        private string name;
        private RenderDefinition renderDefinition;
        private bool _locked = false;
        private bool _doMovie = false;

        public RenderProfile()
        {
            // Assigning through the property means a new profile already has parameters for
            // Format, Size and Frames to read.
            RenderDefinition = new RenderDefinition();
        }

        public string Name
        {
            get { return name; }
            set
            {
                // Returning early when the value is unchanged means bindings get no notification
                // for an assignment that changes nothing.
                if (name == value)
                {
                    return;
                }

                name = value;
                this.RaiseThisPropertyChanged("Name");
            }
        }

        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        public CaptureMode RenderMode { get; set; }

        public bool DoMovieEncoding
        {
            get { return _doMovie; }
            set { _doMovie = value; }
        }

        /// <summary>
        /// This is typed as object, so CaptureModeVal must cast it, and a value that is not a
        /// CaptureMode makes that getter throw.
        /// </summary>
        public object CaptureMode { get; set; }

        public CaptureMode CaptureModeVal
        {
            get
            {
                // When nothing has been set, the profile reads as Render.
                if (CaptureMode != null)
                {
                    return (CaptureMode)CaptureMode;
                }

                return Common.AppFramework.Modes.CaptureMode.Render;
            }
            set
            {
                CaptureMode = value;

                // Animation, Turntable and SunStudy switch movie encoding on and every other mode
                // switches it off, overwriting any value set earlier through DoMovieEncoding.
                if (value == Common.AppFramework.Modes.CaptureMode.Animation
                  || value == Common.AppFramework.Modes.CaptureMode.Turntable
                  || value == Common.AppFramework.Modes.CaptureMode.SunStudy)
                    DoMovieEncoding = true;
                else
                    DoMovieEncoding = false;
            }
        }

        public string CaptureModeDisplayString { get; set; }

        public DateTime CreationDate { get; set; }

        public string Format { get { return RenderDefinition.OutputExtension; } }
        /// <summary>
        /// A resolution of 1920 by 1080 gives "1920 x 1080".
        /// </summary>
        public string Size { get { return string.Format("{0} x {1}", RenderDefinition.Resolution.X, RenderDefinition.Resolution.Y); } }
        public int Resolution { get { return 42; } }
        public int Frames { get { return RenderDefinition.FrameCount; } }

        /// <summary>
        /// Gets or sets the parameters to use when rendering.
        /// </summary>
        public RenderDefinition RenderDefinition
        {
            get { return renderDefinition; }
            set
            {
                // There is no equality check here, so assigning the same instance again still
                // raises a notification.
                renderDefinition = value;
                this.RaiseThisPropertyChanged("RenderDefinition");
            }
        }
    }
}
