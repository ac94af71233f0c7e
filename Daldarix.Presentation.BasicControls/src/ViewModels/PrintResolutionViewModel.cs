/*
 * Keeps a print's pixel size, physical size and pixels-per-unit resolution consistent under a
 * fixed aspect ratio and a cap on the total pixel count. Initialize sets the aspect and the
 * starting pixel size, and IsInitialized turns true only once it has run. Each setter writes its
 * own field and recomputes the related fields directly, raising notifications by name instead of
 * going through the other setters. Pixel entries are clamped to the largest width and height whose
 * product fits the cap, while the raw typed values are kept apart so the IDataErrorInfo indexer
 * can flag entries over the cap. Switching units rescales resolution and print size between inches
 * and centimetres without changing pixels.
 */
using Daldarix.Common.Base.General;
using Daldarix.LocalizationResources.BasicControlsResources;
using System.ComponentModel;
using System.Reflection;
using System;
using System.Windows;

namespace Daldarix.Presentation.BasicControls.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class PrintResolutionViewModel : BindableObject, IDataErrorInfo
    {
        private const double CENTIMETERS_PER_INCH = 2.54;
        /// <summary>
        /// A cap on width times height, not on either side; the Max…ForAspect properties split it
        /// between the two sides by the aspect ratio.
        /// </summary>
        private readonly int maximumResolution;
        private bool isInitialized;
        private int resolutionWidth;
        /// <summary>
        /// The user* fields hold the last value typed or derived before clamping; only the
        /// validation indexer reads them, so an over-cap entry can be flagged even though the
        /// stored resolution was clamped.
        /// </summary>
        private int userResolutionWidth;
        private int resolutionHeight;
        private int userResolutionHeight;
        private double printWidth;
        private double userPrintWidth;
        private double printHeight;
        private double userPrintHeight;
        private LinearUnits printUnits;
        /// <summary>
        /// Pixels per current print unit: 300 per inch until PrintUnits switches to centimetres.
        /// </summary>
        private double printResolution = 300.0;
        private string printResolutionLabel = "pixels/in";
        private string printSizeLabel = "in";
        /// <summary>
        /// Width over height, equal to 16/9 until Initialize replaces it.
        /// </summary>
        private double aspectRatio = 1.7777777777777777;

        [Obfuscation(Exclude = true)]
        public enum LinearUnits
        {
            Inches,
            Centimeters,
        }

        public PrintResolutionViewModel(int maximumResolution) => this.maximumResolution = maximumResolution;

        /// <summary>
        /// Clamps each default side to its per-aspect maximum, then fits the largest box of the
        /// current aspect inside it, keeping whichever side limits the fit, and derives print size
        /// at the current resolution.
        /// </summary>
        public void Initialize(double aspect, Size defaultResolution)
        {
            // The field is set directly, so the AspectRatio notification is raised by hand below.
            this.aspectRatio = aspect;
            defaultResolution.Width = Math.Min(defaultResolution.Width, (double)this.MaxResolutionWidthForAspect);
            defaultResolution.Height = Math.Min(defaultResolution.Height, (double)this.MaxResolutionHeightForAspect);
            // With 16/9 and 1920×1200, 1920/1200 = 1.6 is not above 1.778, so width stays 1920 and
            // height becomes round(1920 / 1.778) = 1080, or 6.4 × 3.6 in at 300 pixels/in; a wider
            // 2000×1000 takes this branch and gives 1778×1000.
            if (defaultResolution.Width / defaultResolution.Height > this.aspectRatio)
            {
                this.resolutionWidth = (int)Math.Round(defaultResolution.Height * this.aspectRatio);
                this.resolutionHeight = (int)Math.Round(defaultResolution.Height);
                this.printWidth = (double)this.resolutionWidth / this.printResolution;
                this.printHeight = (double)this.resolutionHeight / this.printResolution;
            }
            else
            {
                this.resolutionWidth = (int)Math.Round(defaultResolution.Width);
                this.resolutionHeight = (int)Math.Round(defaultResolution.Width / this.aspectRatio);
                this.printWidth = (double)this.resolutionWidth / this.printResolution;
                this.printHeight = (double)this.resolutionHeight / this.printResolution;
            }
            this.RaisePropertyChanged("AspectRatio");
            this.RaisePropertyChanged("ResolutionWidth");
            this.RaisePropertyChanged("ResolutionHeight");
            this.RaisePropertyChanged("PrintWidth");
            this.RaisePropertyChanged("PrintHeight");
            // Raised after every size is set, so listeners reacting to it read final values.
            this.IsInitialized = true;
        }

        public bool IsInitialized
        {
            get => this.isInitialized;
            private set
            {
                if (this.isInitialized == value)
                    return;
                this.isInitialized = value;
                this.RaiseThisPropertyChanged(nameof(IsInitialized));
            }
        }

        public int ResolutionWidth
        {
            get => this.resolutionWidth;
            set
            {
                // Recorded before the equality check and the clamp, so validation sees the typed
                // value even when it matches or exceeds the maximum.
                this.userResolutionWidth = value;
                if (this.resolutionWidth == value)
                    return;
                // Clamped to the per-aspect width, then the height follows the aspect: at 16/9,
                // width 1280 gives height round(1280 / 1.778) = 720, and at 300 pixels/in a print
                // size of 4.267 × 2.4 in.
                this.resolutionWidth = Math.Min(this.MaxResolutionWidthForAspect, value);
                this.RaiseThisPropertyChanged(nameof(ResolutionWidth));
                this.resolutionHeight = (int)Math.Round((double)this.resolutionWidth / this.AspectRatio);
                this.RaisePropertyChanged("ResolutionHeight");
                this.printWidth = (double)this.resolutionWidth / this.printResolution;
                this.printHeight = (double)this.resolutionHeight / this.printResolution;
                this.RaisePropertyChanged("PrintWidth");
                this.RaisePropertyChanged("PrintHeight");
            }
        }

        public int ResolutionHeight
        {
            get => this.resolutionHeight;
            set
            {
                this.userResolutionHeight = value;
                if (this.resolutionHeight == value)
                    return;
                // Mirror of the ResolutionWidth setter: clamp the height, derive the width from
                // the aspect, then rescale the print size.
                this.resolutionHeight = Math.Min(this.MaxResolutionHeightForAspect, value);
                this.RaiseThisPropertyChanged(nameof(ResolutionHeight));
                this.resolutionWidth = (int)Math.Round((double)this.ResolutionHeight * this.AspectRatio);
                this.RaisePropertyChanged("ResolutionWidth");
                this.printWidth = (double)this.resolutionWidth / this.printResolution;
                this.printHeight = (double)this.resolutionHeight / this.printResolution;
                this.RaisePropertyChanged("PrintWidth");
                this.RaisePropertyChanged("PrintHeight");
            }
        }

        public double PrintWidth
        {
            get => this.printWidth;
            set
            {
                this.userPrintWidth = value;
                if (this.printWidth == value)
                    return;
                // Capped at the width that the maximum pixel width reaches at the current
                // resolution, e.g. 3840 / 300 = 12.8 in. Pixels are derived from print size here,
                // so the user* fields are synced to the derived values, not the typed ones.
                this.printWidth = Math.Min((double)this.MaxResolutionWidthForAspect / this.printResolution, value);
                this.RaiseThisPropertyChanged(nameof(PrintWidth));
                this.printHeight = this.printWidth / this.AspectRatio;
                this.userPrintHeight = this.printHeight;
                this.RaisePropertyChanged("PrintHeight");
                this.resolutionWidth = (int)Math.Round(this.printWidth * this.printResolution);
                this.resolutionHeight = (int)Math.Round(this.printHeight * this.printResolution);
                this.userResolutionWidth = this.resolutionWidth;
                this.userResolutionHeight = this.resolutionHeight;
                this.RaisePropertyChanged("ResolutionWidth");
                this.RaisePropertyChanged("ResolutionHeight");
            }
        }

        public double PrintHeight
        {
            get => this.printHeight;
            set
            {
                this.userPrintHeight = value;
                if (this.printHeight == value)
                    return;
                // Same as PrintWidth with the roles swapped; the width is the height times the
                // aspect.
                this.printHeight = Math.Min((double)this.MaxResolutionHeightForAspect / this.printResolution, value);
                this.RaiseThisPropertyChanged(nameof(PrintHeight));
                this.printWidth = this.printHeight * this.AspectRatio;
                this.userPrintWidth = this.printWidth;
                this.RaisePropertyChanged("PrintWidth");
                this.resolutionWidth = (int)Math.Round(this.printWidth * this.printResolution);
                this.resolutionHeight = (int)Math.Round(this.printHeight * this.printResolution);
                this.userResolutionWidth = this.resolutionWidth;
                this.userResolutionHeight = this.resolutionHeight;
                this.RaisePropertyChanged("ResolutionWidth");
                this.RaisePropertyChanged("ResolutionHeight");
            }
        }

        public LinearUnits PrintUnits
        {
            get => this.printUnits;
            set
            {
                if (this.printUnits == value)
                    return;
                this.printUnits = value;
                this.RaiseThisPropertyChanged(nameof(PrintUnits));
                // The conversion is relative to the current values, which holds because the two
                // enum members alternate on each change past the equality guard. Pixels stay the
                // same: 300 pixels/in becomes 118.11 pixels/cm and 6.4 in becomes 16.256 cm, whose
                // product is still 1920.
                switch (this.printUnits)
                {
                    case LinearUnits.Inches:
                        this.printResolution *= CENTIMETERS_PER_INCH;
                        this.printResolutionLabel = "pixels/in";
                        this.printSizeLabel = "in";
                        this.printWidth /= CENTIMETERS_PER_INCH;
                        this.printHeight /= CENTIMETERS_PER_INCH;
                        break;
                    case LinearUnits.Centimeters:
                        this.printResolution /= CENTIMETERS_PER_INCH;
                        this.printResolutionLabel = "pixels/cm";
                        this.printSizeLabel = "cm";
                        this.printWidth *= CENTIMETERS_PER_INCH;
                        this.printHeight *= CENTIMETERS_PER_INCH;
                        break;
                }
                this.RaisePropertyChanged("PrintResolution");
                this.RaisePropertyChanged("PrintResolutionLabel");
                this.RaisePropertyChanged("PrintSizeLabel");
                this.RaisePropertyChanged("PrintWidth");
                this.RaisePropertyChanged("PrintHeight");
            }
        }

        public double PrintResolution
        {
            get => this.printResolution;
            set
            {
                if (this.printResolution == value)
                    return;
                this.printResolution = value;
                this.RaiseThisPropertyChanged(nameof(PrintResolution));
                // Keeps the print size and recomputes pixels at the new resolution; if either side
                // would exceed its maximum, pixels are pinned to the maximum box and the print
                // size shrinks instead. With a 3840×2160 maximum and 6.4 × 3.6 in, 600 pixels/in
                // gives exactly 3840×2160, while 700 would need 4480 wide, so pixels stay
                // 3840×2160 and the print size becomes 5.486 × 3.086 in.
                int pixelWidth = (int)Math.Round(this.printWidth * this.printResolution);
                int pixelHeight = (int)Math.Round(this.printHeight * this.printResolution);
                if (pixelHeight > this.MaxResolutionHeightForAspect || pixelWidth > this.MaxResolutionWidthForAspect)
                {
                    this.resolutionWidth = this.MaxResolutionWidthForAspect;
                    this.resolutionHeight = this.MaxResolutionHeightForAspect;
                    this.printWidth = (double)this.resolutionWidth / value;
                    this.printHeight = (double)this.resolutionHeight / value;
                    this.RaisePropertyChanged("PrintWidth");
                    this.RaisePropertyChanged("PrintHeight");
                }
                else
                {
                    // The user* values are updated only in this branch; the pinned branch leaves
                    // them as they were.
                    this.resolutionWidth = pixelWidth;
                    this.resolutionHeight = pixelHeight;
                    this.userResolutionWidth = pixelWidth;
                    this.userResolutionHeight = pixelHeight;
                }
                this.RaisePropertyChanged("ResolutionWidth");
                this.RaisePropertyChanged("ResolutionHeight");
            }
        }

        public string PrintResolutionLabel
        {
            get => this.printResolutionLabel;
            set
            {
                if (this.printResolutionLabel == value)
                    return;
                this.printResolutionLabel = value;
                this.RaiseThisPropertyChanged(nameof(PrintResolutionLabel));
            }
        }

        public string PrintSizeLabel
        {
            get => this.printSizeLabel;
            set
            {
                if (this.printSizeLabel == value)
                    return;
                this.printSizeLabel = value;
                this.RaiseThisPropertyChanged(nameof(PrintSizeLabel));
            }
        }

        public double AspectRatio
        {
            get => this.aspectRatio;
            set
            {
                if (this.aspectRatio == value)
                    return;
                this.aspectRatio = value;
                this.RaiseThisPropertyChanged(nameof(AspectRatio));
            }
        }

        /// <summary>
        /// Splits the pixel cap by the aspect so that width × height is close to maximumResolution:
        /// with a cap of 8,294,400 and 16/9, width = √14,745,600 = 3840 and height on the next line
        /// = √4,665,600 = 2160. The int cast truncates, so the product can fall slightly below the
        /// cap.
        /// </summary>
        public int MaxResolutionWidthForAspect => (int)Math.Sqrt(this.aspectRatio * (double)this.maximumResolution);

        public int MaxResolutionHeightForAspect => (int)Math.Sqrt(1.0 / this.aspectRatio * (double)this.maximumResolution);

        /// <summary>
        /// Per-property validation: both resolution columns test the same product of the last user
        /// values against the cap, and a negative product, from a negative entry or an int
        /// multiplication that wrapped, also fails. E.g. 5000 × 2160 = 10,800,000 exceeds
        /// 8,294,400, so both columns report an error with their own typed value; other columns get
        /// null, meaning valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string str = null;
                int pixelCount = this.userResolutionHeight * this.userResolutionWidth;
                if (columnName == "ResolutionWidth" && (pixelCount < 0 || pixelCount > this.maximumResolution))
                    str = string.Format(BasicControlsResource.PrintResolutionViewModel_Resolution_width_cannot_exceed_Message, this.userResolutionWidth);
                if (columnName == "ResolutionHeight" && (pixelCount < 0 || pixelCount > this.maximumResolution))
                    str = string.Format(BasicControlsResource.PrintResolutionViewModel_Resolution_height_cannot_exceed_Message, this.userResolutionHeight);
                return str;
            }
        }

        /// <summary>
        /// The object-level error is always empty; only the indexer reports problems.
        /// </summary>
        public string Error => "";

        /// <summary>
        /// Rounds each odd pixel dimension up to the next even number, e.g. 1279×720 becomes
        /// 1280×720. The fields change directly, so no notification is raised and print sizes are
        /// not recomputed.
        /// </summary>
        public void FixAnimationResolution()
        {
            if (this.resolutionWidth % 2 != 0)
                ++this.resolutionWidth;
            if (this.resolutionHeight % 2 != 0)
                ++this.resolutionHeight;
        }
    }
}
