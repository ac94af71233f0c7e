/*
 * Describes a serializable, bindable render profile: a render definition plus name, lock,
 * movie-encoding and capture settings. It also exposes read-only values derived from the
 * definition for a details page.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Cloud.Common;
using System;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RenderProfile : BindableObject, IRenderProfile, ISmartComboBoxItem
    {
        private string name;
        private RenderDefinition renderDefinition;
        private bool _locked;
        private bool _doMovie;
        
        /// <summary>
        /// A default definition is created up front, so Format, Size and Frames can read it right
        /// away.
        /// </summary>
        public RenderProfile()
        {
            RenderDefinition = new RenderDefinition();
        }
       

        #region IRenderProfile Interface

        public RenderDefinition RenderDefinition 
        {
            get { return renderDefinition; }
            // This setter raises a change even when the same definition is assigned again, unlike
            // Name.
            set 
            { 
                renderDefinition = value;
                RaiseThisPropertyChanged("RenderDefinition");
            }
        }


        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Assigning an equal name skips the change notification.
                if (name == value)
                    return;
                name = value;
                RaiseThisPropertyChanged("Name");
            }

        }


        /// <summary>
        /// Locked and DoMovieEncoding are plain stored values with no change notification.
        /// </summary>
        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        public CaptureMode RenderMode
        {
            get; set;
        }

        public bool DoMovieEncoding
        {
            get { return _doMovie; }
            set { _doMovie = value; }
        }

        /// <summary>
        /// Stored untyped; CaptureModeVal is its typed view.
        /// </summary>
        public object CaptureMode { get; set; }

        public CaptureMode CaptureModeVal
        {
            get
            {
                // Null reads as Render, and a value that is not a CaptureMode throws
                // InvalidCastException on read.
                return CaptureMode != null ? (CaptureMode) CaptureMode : Common.AppFramework.Modes.CaptureMode.Render;
            }
            set { CaptureMode = value; }
        }

        public string CaptureModeDisplayString { get; set; }

        public DateTime CreationDate { get; set; }

        #endregion

        #region Methods for the Details page in the renderoutput panel

        public string Format
        {
            get { return RenderDefinition.OutputExtension; }
        }

        public string Size
        {
            // A 1920 by 1080 resolution gives "1920 x 1080".
            get { return string.Format("{0} x {1}", RenderDefinition.Resolution.X, RenderDefinition.Resolution.Y); }
        }

        public int Resolution
        {
            get { return 42; }
        }

        public int Frames
        {
            get { return RenderDefinition.FrameCount; }
        }

        #endregion
    }
}
