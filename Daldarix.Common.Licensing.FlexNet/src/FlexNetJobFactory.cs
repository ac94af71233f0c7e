/*
 * Stores a static license server location. Shutdown runs only when Module1.az is true: it passes
 * Module1.ay to lc_flexinit_cleanup, then clears both, so calling it again does nothing.
 */
using Daldarix.Common.Base.Logging;
using Daldarix.Common.Licensing.Data;

using Daldarix.Common.Base;

namespace Daldarix.Common.Licensing.FlexNet
{
    public class FlexNetJobFactory
    {
        private static string _licenseServerLocation;

        public static unsafe void Shutdown()
        {
            if (Module1.az)
            {
                Module1.lc_flexinit_cleanup(Module1.ay);
                Module1.ay = null;
                Module1.az = false;
            }
        }

        public static string LicenseServerLocation
        {
            get => _licenseServerLocation;
            set => _licenseServerLocation = value;
        }
    }
}
