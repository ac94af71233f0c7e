/*
 * Helpers that map drawing-format and antialiasing settings onto Direct3D/DXGI values for the
 * drawing code. The multisample helper reads the device context's list of available antialiasing
 * levels, while the format helpers work from the format value alone.
 */
namespace Daldarix.LorbeTra.Drawing.Low
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;

    using SharpDX.IO;


    using Daldarix.Common.Graphics.Interfaces.Draw;
    using SharpDX.DXGI;
    using Daldarix.Common.Graphics.Framework;
    using Daldarix.Common.Interfaces.Drawing;
    using Daldarix.Common.Interfaces.Framework;

    public class D3DHelpers
    {
        public static string GetChannels(Daldarix.Common.Interfaces.Draw.Format format)
        {
            return format.ToString();
        }

        public static int GetFormatBitSize(Daldarix.Common.Interfaces.Draw.Format format)
        {
            return 32;
        }

        /// <summary>
        /// Treats multisamplelevel as an index into
        /// GlobalDrawingSettings.AvailableAntialiasingLevels.
        /// </summary>
        public static SharpDX.DXGI.SampleDescription DetermineMultisampleSettingsFromMultisampleLevel(Daldarix.Common.Interfaces.Framework.IDeviceContext deviceContext, int multisamplelevel)
        {
            SharpDX.DXGI.SampleDescription desc = new SharpDX.DXGI.SampleDescription(1, 0);
            // A negative or past-the-end index falls back to one sample at quality 0, which means
            // no multisampling.
            if (multisamplelevel < 0 || multisamplelevel >= deviceContext.GlobalDrawingSettings.AvailableAntialiasingLevels.Count)
            {
                return desc;
            }

            Daldarix.Common.Graphics.Framework.AntialiasingMode level = deviceContext.GlobalDrawingSettings.AvailableAntialiasingLevels[multisamplelevel];
            // The stored quality level is lowered by one, so an entry with SampleCount 4 and
            // QualityLevel 1 yields SampleDescription(4, 0).
            return new SharpDX.DXGI.SampleDescription(level.SampleCount, level.QualityLevel - 1);
        }
    }
}
