using System.IO;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// Manages plugin loading. This manager is used to check file versioning and convert older objects / files to the latest supported file version
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IVersioningManager
    {
        /// <summary>
        /// Determines if conversion is possible between old and new versions. Typically, conversions can only go forward
        /// and not backward, so if versionIn &lt; versionOut then true is returned. But if versionIn is already at the newest
        /// version then false is returned since there is nothing to convert.
        /// </summary>
        /// <param name="versionIn">The incoming version number</param>
        /// <param name="versionOut">The outgoing version number</param>
        /// <returns><c>true</c> if [can convert] [the specified version in]; otherwise, <c>false</c>.</returns>
        bool CanConvert(float versionIn, float versionOut);

        /// <summary>
        /// Performs the conversion from the current version to the new version. Usually converts the input data from
        /// the input stream to the latest version and writes the results to the output stream
        /// </summary>
        /// <param name="streamIn">The stream in.</param>
        /// <param name="streamOut">The stream out.</param>
        /// <param name="versionIn">The version in.</param>
        /// <param name="versionOut">The version out.</param>
        void Convert(Stream streamIn, Stream streamOut, float versionIn, float versionOut);
    }
}
