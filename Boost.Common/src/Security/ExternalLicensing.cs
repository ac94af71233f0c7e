using System;

namespace Boost.Common.Security
{
    /// <summary>
    ///     Class to handle external licensing of Boost's Servers and Processes
    /// </summary>
    public static class ExternalLicensing
    {
        private static Func<string, string> _externalKeyGenerator;

        private static string Key => "YOUR_LICENSE_KEY";

        /// <summary>
        ///     Assigns a function to be used to create new data for license encryptor
        /// </summary>
        /// <param name="externalKeyGenerator">Function to assign as the external request generator</param>
        public static void AssignExternalKeyGenerator(Func<string, string> externalKeyGenerator)
        {
            // Must be called before any node launch; a later call replaces the earlier generator
            // for the whole process.
            _externalKeyGenerator = externalKeyGenerator;
        }

        /// <summary>
        ///     Forms an argument for Boost's Servers and Processes licensing
        /// </summary>
        /// <returns>Boost license request string</returns>
        public static string FormLicenseArgument()
        {
            // Invoking the generator with Key produces the request; a generator that is unassigned
            // or returns null both lead to the same exception.
            var licenseRequest = _externalKeyGenerator?.Invoke(Key);
            if (licenseRequest == null) throw new Exception("Failure to register ExternalKeyGenerator");
            return licenseRequest;
        }
    }

    /// <summary>
    ///     Class for managing the LicenseData
    /// </summary>
    public class LicenseData
    {
        public string Version { get; set; } = "1.0.0";

        /// <summary>
        /// Captured as Unix seconds in UTC each time an instance is created, not once per process.
        /// </summary>
        public string Time { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
    }
}
