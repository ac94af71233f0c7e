/*
 * Supplies a prerelease watermark image when the rendering product settings ask for one. It
 * converts an embedded bitmap resource to the imaging Image type on first use and caches the
 * result.
 */
using System.Drawing;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Mapper.Properties;
using Microsoft.Practices.ObjectBuilder;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Raytrace.Neuray.Mapper.Render
{
    public class WatermarkImage : IWatermarkImage, IBuilderAware
    {
        private const int DefaultDPI = 96;

        private readonly ITranslator<Bitmap, Image> bitmapSourceToImageTranslator;
        private readonly IRenderingProductSettings productSettings;
        private Image watermark;

        public WatermarkImage(ITranslator<Bitmap, Image> bitmapSourceToImageTranslator, IRenderingProductSettings productSettings)
        {
            this.bitmapSourceToImageTranslator = bitmapSourceToImageTranslator;
            this.productSettings = productSettings;
        }
        /// <summary>
        /// Returns null when there are no product settings or the watermark flag is off, and checks
        /// both on every read, so a later change to the flag takes effect. Translation runs at 96
        /// DPI with a progress state nothing observes. If it throws, the exception is swallowed,
        /// the field stays null, and the next read tries again.
        /// </summary>
        public Image Watermark {
            get
            {
                if (productSettings == null)
                    return null;

                if (!productSettings.RenderingSettings.ApplyPrereleaseWatermark)
                    return null;

                if (watermark == null) {
                    try
                    {
                        watermark = bitmapSourceToImageTranslator.Translate(Resources.Watermark, new DummyProgressState(), DefaultDPI);
                    }
                    catch { }
                }
                
                return watermark;
            }

            private set { watermark = value; }
        }

        #region Implementation of IBuilderAware
        /// <summary>
        /// Builder lifecycle callbacks. Neither does anything, so building up or tearing down
        /// leaves the cached watermark untouched.
        /// </summary>
        public void OnBuiltUp(string id)
        {
        }

        public void OnTearingDown()
        {
            
        }
        #endregion
    }
}
