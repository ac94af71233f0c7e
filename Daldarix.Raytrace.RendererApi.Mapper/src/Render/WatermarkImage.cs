/*
 * Builds the watermark on first demand: the Watermark getter checks the product settings, draws
 * the text into a bitmap, passes it to the injected translator at 96 DPI and keeps the result for
 * later reads. The bitmap is disposed as soon as the translate call returns.
 */
using System.Drawing;
using System.Drawing.Text;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Raytrace.RendererApi.Mapper.Render
{
    /// <summary>
    /// Supplies the pre-release watermark image, or null when product settings are absent or the
    /// watermark setting is off.
    /// </summary>
    public class WatermarkImage : IWatermarkImage
    {
        private const int DefaultDPI = 96;
        private const string WatermarkText = "PRERELEASE";

        private readonly ITranslator<Bitmap, Image> bitmapToImageTranslator;
        private readonly IRenderingProductSettings productSettings;
        /// <summary>
        /// Null until a draw and translate both succeed.
        /// </summary>
        private Image watermark;

        public WatermarkImage(ITranslator<Bitmap, Image> bitmapToImageTranslator, IRenderingProductSettings productSettings)
        {
            this.bitmapToImageTranslator = bitmapToImageTranslator;
            this.productSettings = productSettings;
        }

        public Image Watermark
        {
            get
            {
                // The setting is checked before the cache on every read, so switching it off hides
                // a cached watermark and switching it back on returns it without redrawing.
                if (productSettings == null || !productSettings.RenderingSettings.ApplyPrereleaseWatermark)
                    return null;

                // Drawn and translated once, then cached; a failure leaves it null, so a later read tries again.
                if (watermark == null)
                {
                    // Any exception from drawing or translating is swallowed, so callers get null
                    // instead of an exception.
                    try
                    {
                        using (var bitmap = DrawWatermark())
                        {
                            watermark = bitmapToImageTranslator.Translate(bitmap, new DummyProgressState(), DefaultDPI);
                        }
                    }
                    catch { }
                }

                return watermark;
            }
        }

        /// <summary>
        /// The watermark: its text in half-transparent white on a transparent ground.
        /// </summary>
        private static Bitmap DrawWatermark()
        {
            // The caller owns this 512 by 128 pixel bitmap and must dispose it.
            var bitmap = new Bitmap(512, 128);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 48, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.FromArgb(128, Color.White)))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.Clear(Color.Transparent);
                // Anti-aliasing gives edge pixels partial coverage, so the text edges blend with
                // whatever the image is later laid over.
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
                // Using the full bitmap as the layout rectangle with centred alignment places the
                // text in the middle both ways.
                graphics.DrawString(WatermarkText, font, brush, new RectangleF(0, 0, bitmap.Width, bitmap.Height), format);
            }

            return bitmap;
        }
    }
}
