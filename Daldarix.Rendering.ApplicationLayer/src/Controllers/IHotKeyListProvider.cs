/*
 * Declares how hotkey profile sets are saved and exported to a file, and how stock, user or
 * imported sets are obtained, with each loader keyed by a LicenseFlavor.
 */
using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    public interface IHotKeyListProvider
    {
        void SaveHotkeyProfileLicenseSet(HotKeyProfileLicenseSet profiles);
        void ExportHotkeyFile(string fileName, HotKeyProfileLicenseSet licenseSet);
        HotKeyProfileLicenseSet LoadStockHotKeyProfileLicenseSet(LicenseFlavor productLicenseFlavor);
        HotKeyProfileLicenseSet LoadUserHotKeyProfileLicenseSet(LicenseFlavor productLicenseFlavor);
        HotKeyProfileLicenseSet ImportUserHotKeyProfileLicenseSet(LicenseFlavor productLicenseFlavor, string filePath);
    }
}
