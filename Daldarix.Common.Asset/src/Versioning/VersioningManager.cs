using System;
using System.Collections.Generic;
using System.Text;
using Daldarix.Common.Interfaces.Asset;
using System.IO;
using Daldarix.Common.Base.Exceptions;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.Asset.Versioning
{
    /// <summary>
    /// Performs conversions between different asset versions.
    /// Maintains a list of asset converters, figures out the conversion path
    /// for a desired conversion, then performs the conversion.
    /// </summary>
    public class VersioningManager : IVersioningManager
    {
        #region Fields

        /// <summary>
        /// List of available Asset Version Converters.
        /// </summary>
        /// <value>List of available Asset Version Converters.</value>
        private readonly List<IVersionConverter> versionConverters;

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Adds an Asset Version Converter to this manager.
        /// </summary>
        /// <param name="converter">Asset Version Converter to add.</param>
        public void AddVersionConverter(IVersionConverter converter)
        {
            // Insertion order matters. GetConversionChain takes the first converter whose
            // VersionIn matches, so of two converters from one version the earlier one always
            // wins. Duplicates are kept.
            this.versionConverters.Add(converter);
        }

        /// <summary>
        /// Gets a copy of the available Asset Version Converters.
        /// </summary>
        /// <returns>A copy of the available Asset Version Converters.</returns>
        public List<IVersionConverter> GetVersionConverters()
        {
            // A new list is returned so callers cannot add or remove converters. The converter
            // objects themselves are shared.
            List<IVersionConverter> copy_of_version_converters = new List<IVersionConverter>();
            copy_of_version_converters.AddRange(versionConverters);

            return copy_of_version_converters;
        }

        /// <summary>
        /// Gets the latest version for which an Asset Version Converter exists.
        /// </summary>
        /// <returns>Latest version for which an Asset Version Converter exists.</returns>
        public float GetLatestVersion()
        {
            // With no converters the result is -1. Only VersionOut counts: with 1.0→1.1 and
            // 1.1→1.3 registered, the result is 1.3.
            float version_max = -1;

            foreach (IVersionConverter converter in versionConverters)
            {
                if (converter.VersionOut > version_max)
                {
                    version_max = converter.VersionOut;
                }
            }

            return version_max;
        }

        /// <summary>
        /// Reports if an Asset Version Converter chain exists that can convert from
        /// the given input version to the given output version.
        /// </summary>
        /// <param name="versionIn">Version to convert from.</param>
        /// <param name="versionOut">Version to convert to.</param>
        /// <returns><code>true</code> if conversion is possible, <code>false</code> otherwise.</returns>
        public bool CanConvert(float versionIn, float versionOut)
        {
            // This never returns false. A missing chain (ApplicationException) becomes
            // FutureVersionException, and any other failure is wrapped in ApplicationException
            // with the same newer-version message.
            try
            {
                GetConversionChain(versionIn, versionOut);
            }
            catch (ApplicationException)
            {
                throw new FutureVersionException(ApplicationLayerResource.VM_ProjectFileIsFromANewerVersion);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ApplicationLayerResource.VM_ProjectFileIsFromANewerVersion, ex);
            }
            
            return true;
        }

        /// <summary>
        /// Performs conversions between versions of an asset.
        /// </summary>
        /// <param name="streamIn">Stream to read asset in the old or source version.</param>
        /// <param name="streamOut">Stream to write asset in the new or destination versoin.</param>
        /// <param name="versionIn">Version of the given input asset stream.</param>
        /// <param name="versionOut">Version of the desired output asset stream.</param>
        public void Convert(Stream streamIn, Stream streamOut, float versionIn, float versionOut)
        {
            // Equal versions are refused up front because they would give an empty chain.
            if (MathHelpers.FloatingEqual(versionIn, versionOut))
            {
                throw new ApplicationException("Attempted to convert to same version number.");
            }

            // The input is rewound at the start and the output written and rewound at the end, so
            // one stream cannot fill both roles.
            if (streamIn == streamOut)
            {
                throw new ApplicationException("Cannot use same stream for in and out.");
            }

            List<IVersionConverter> conversion_chain = GetConversionChain(versionIn, versionOut);

            Stream stream_chain_in = streamIn;
            Stream stream_chain_out = null;

            foreach (IVersionConverter converter in conversion_chain)
            {
                // Each step reads from the start, so the caller's stream must be seekable. Later
                // inputs are the previous step's MemoryStream, which was left at its end after
                // writing.
                stream_chain_in.Position = 0;

                // Set up out stream for this iteration
                stream_chain_out = new MemoryStream();

                // Every step holds the whole intermediate asset in memory.
                converter.Convert(stream_chain_in, stream_chain_out);

                // Set the in stream to the next iteration.
                stream_chain_in = stream_chain_out;
            }

            // Stays null only when the chain had no steps.
            if (stream_chain_out == null)
            {
                throw new ApplicationException("Unable to perform requested conversion.");
            }

            stream_chain_out.Position = 0;

            StreamOperations.WriteStreamToStream(stream_chain_out, streamOut, 0);

            // The caller gets streamOut at position 0, ready to read back, so it must be seekable.
            streamOut.Position = 0;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the chain of Asset Version Converters to convert the given input version to
        /// the given output version.
        /// </summary>
        /// <param name="versionIn">Source Version.</param>
        /// <param name="versionOut">Destination Version.</param>
        /// <returns>List of Asset Version Converters to convert the given input version to
        /// the given output version.</returns>
        private List<IVersionConverter> GetConversionChain(float versionIn, float versionOut)
        {
            // This is a greedy walk from versionIn: each step takes the first converter starting
            // at the current version, with no backtracking. With 1.0→1.1 and 1.1→1.2, asking for
            // 1.0 to 1.2 gives [1.0→1.1, 1.1→1.2]. If 1.0→1.5 were registered first, the walk
            // continues from 1.5 and throws when nothing starts there, even if another route
            // exists.
            List<IVersionConverter> converters = new List<IVersionConverter>();

            float current_out_version = versionIn;

            while (!MathHelpers.FloatingEqual(current_out_version, versionOut)) // Not yet finished
            {
                bool next_step_found = false;

                foreach (IVersionConverter converter in versionConverters)
                {
                    if (MathHelpers.FloatingEqual(converter.VersionIn, current_out_version))
                    {
                        converters.Add(converter);
                        current_out_version = converter.VersionOut;
                        next_step_found = true;
                        break;
                    }
                }

                // Reached when no converter starts at the current version. CanConvert turns this
                // into FutureVersionException.
                if (!next_step_found)
                {
                    throw new ApplicationException("Unable to build conversion chain between the given versions.");
                }
            }

            return converters;
        }
        
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public VersioningManager()
        {
            versionConverters = new List<IVersionConverter>();
        }

        #endregion
    }
}
