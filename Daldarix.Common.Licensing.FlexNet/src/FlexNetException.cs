using System;
using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.Common.Licensing.FlexNet
{
    /// <summary>
    /// Holds the toolkit error code along with an optional feature name and license info.
    /// Constructors that take no message build one from the code through FlexNetErrorMessages.
    /// </summary>
    public class FlexNetException : ApplicationException
    {
        private FlexNetErrorCode _errorCode;
        private string _featureName;
        private ILicenseInfo _licenseInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexNetException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="featureName">Name of the feature.</param>
        /// <param name="licenseInfo">The license info.</param>
        public FlexNetException(string message, FlexNetErrorCode errorCode, string featureName, ILicenseInfo licenseInfo)
            : base(message)
        {
            ErrorCode = errorCode;
            FeatureName = featureName;
            LicenseInfo = licenseInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexNetException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCode">The error code.</param>
        public FlexNetException(string message, FlexNetErrorCode errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexNetException" /> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="featureName">Name of the feature.</param>
        /// <param name="licenseInfo">The license info.</param>
        public FlexNetException(FlexNetErrorCode errorCode, string featureName, ILicenseInfo licenseInfo)
            : base(FlexNetErrorMessages.GetErrorMessage(errorCode))
        {
            ErrorCode = errorCode;
            FeatureName = featureName;
            LicenseInfo = licenseInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexNetException" /> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="featureName">Name of the feature.</param>
        public FlexNetException(FlexNetErrorCode errorCode, string featureName)
            : base(FlexNetErrorMessages.GetErrorMessage(errorCode))
        {
            ErrorCode = errorCode;
            FeatureName = featureName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexNetException" /> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public FlexNetException(FlexNetErrorCode errorCode)
            : base(FlexNetErrorMessages.GetErrorMessage(errorCode))
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public FlexNetErrorCode ErrorCode { get => _errorCode;
            set => _errorCode = value;
        }

        /// <summary>
        /// Gets or sets the name of the feature.
        /// </summary>
        /// <value>The name of the feature.</value>
        public string FeatureName { get => _featureName;
            set => _featureName = value;
        }

        /// <summary>
        /// Gets or sets the license info.
        /// </summary>
        /// <value>The license info.</value>
        public ILicenseInfo LicenseInfo { get => _licenseInfo;
            set => _licenseInfo = value;
        }
    }
}
