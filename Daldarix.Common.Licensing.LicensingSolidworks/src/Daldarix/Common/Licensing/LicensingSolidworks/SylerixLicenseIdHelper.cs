/*
 * Translates between the program's licence enums and the numeric product and item ids the
 * licensing library expects. Product and item ids live in separate tables, so the shared value 166
 * (BimShare product, Generic item) does not clash. The To methods throw KeyNotFoundException for
 * an unmapped value. The From methods return the enum's default value for an unknown id, e.g.
 * FromItemId(-1).
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.Common.Licensing.LicensingSolidworks
{
    public static class SylerixLicenseIdHelper
    {
        private static readonly Dictionary<LicenseProduct, int> SylerixProductIds = new Dictionary<LicenseProduct, int>
        {
            { LicenseProduct.Visualize, 162 },
            { LicenseProduct.BimShare, 166 },
            { LicenseProduct.Boost, 165 }
        };
        private static readonly Dictionary<LicenseFlavor, int> SylerixItemIds = new Dictionary<LicenseFlavor, int>
        {
            { LicenseFlavor.Elite, 163 },
            { LicenseFlavor.VizProfessional, 164 },
            { LicenseFlavor.Generic, 166 },
            { LicenseFlavor.Boost, 165 }
        };

        /// <summary>
        /// Returns the SWL internal product id matching the given license product type.
        /// </summary>
        public static int ToProductId(LicenseProduct product)
        {
            return SylerixProductIds[product];
        }

        /// <summary>
        /// Returns the SWL internal item id matching the given license flavor.
        /// </summary>
        public static int ToItemId(LicenseFlavor flavor)
        {
            return SylerixItemIds[flavor];
        }

        public static LicenseProduct FromProductId(int productId)
        {
            return SylerixProductIds.FirstOrDefault(x => x.Value == productId).Key;
        }

        public static LicenseFlavor FromItemId(int itemId)
        {
            // AcquireLicense only passes an id taken from its own flavor list, so the lookup finds
            // a match there.
            return SylerixItemIds.FirstOrDefault(x => x.Value == itemId).Key;
        }
    }
}
