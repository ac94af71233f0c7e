/*
 * Names integer error codes, so callers can turn a raw numeric status into a readable member and
 * compare results by name rather than by number. The values fall into four numeric bands: zero for
 * no error, small negatives from -1 to -106, a band from -10000 to -10011, and positive values
 * from 50000 to 50049. Members are listed in alphabetical order and every value is set explicitly,
 * so their order in the source has no effect on any value.
 */
namespace Daldarix.Common.Licensing.FlexNet {
    /// <summary>
    /// The underlying type is the default int, which holds every value here. Casting an int that
    /// matches no member still succeeds. For example, (FlexNetErrorCode)(-46) is accepted,
    /// Enum.IsDefined returns false for it, and ToString yields "-46" instead of a name.
    /// </summary>
    public enum FlexNetErrorCode {
        /// <summary>
        /// Members prefixed Activation mostly sit in the 50000 band, from ActivationGenericError at
        /// 50000 up to 50049. That band has holes that no member names, such as 50009, 50013, 50015
        /// and 50022.
        /// </summary>
        ActivationAddAsrFailed = 50017,
        ActivationAsrAlreadyActivated = 50021,
        ActivationAsrNotFound = 50016,
        ActivationConfigurationError = 50047,
        ActivationConnectionFailed = 50041,
        ActivationConnectionTimedOut = 50032,
        ActivationCoundNotFindMatchingFulfillmentRecord = 50011,
        ActivationDeleteFailed = 50010,
        ActivationDisableFailed = 50031,
        ActivationGenericError = 50000,
        /// <summary>
        /// The Activation prefix does not decide the band. This member and
        /// BaseLicenseFeatureNotValid at -10011 belong to the -10000 group, so code that sorts a
        /// value by range must test the number, not the name.
        /// </summary>
        ActivationIdNotApplicableToThisProduct = -10010,
        ActivationIncorrectServer = 50037,
        ActivationInitializationFailed = 50005,
        ActivationInsufficientLIcenses = 50033,
        ActivationInsufficientMemory = 50002,
        ActivationInsufficientRepairCount = 50039,
        ActivationInternalCloseError = 50004,
        ActivationInternalOpenError = 50003,
        ActivationInternalOperationsServerError = 50040,
        ActivationInvalidIndex = 50014,
        ActivationInvalidParameter = 50001,
        ActivationInvalidRequest = 50036,
        ActivationInvalidRequestType = 50034,
        ActivationInvalidResponse = 50020,
        ActivationInvalidTrialPacksEntry = 50049,
        ActivationInvalidTrustedStorageOrAsr = 50012,
        ActivationLoadFailed = 50030,
        ActivationLocalRepairError = 50044,
        ActivationMaximumCountExceeded = 50038,
        ActivationNoMatchingFulfillmentRecord = 50035,
        ActivationNoProductSet = 50048,
        ActivationProcessResponseFailed = 50019,
        ActivationRepairRequestFailed = 50008,
        ActivationRequestFailed = 50006,
        ActivationReturnIncomplete = 50043,
        ActivationReturnRequestFailed = 50007,
        ActivationSendReceiveFailed = 50018,
        ActivationShortCodeActivationFailed = 50024,
        ActivationShortCodeCancelFailed = 50027,
        ActivationShortCodePending = 50023,
        ActivationShortCodeRepairFailed = 50025,
        ActivationShortCodeResponseFailed = 50028,
        ActivationShortCodeReturnFailed = 50026,
        ActivationShortCodeUnsupported = 50029,
        ActivationSslError = 50042,
        ActivationUnsupportedRequestVersion = 50045,
        ActivationUnsupportedResponse = 50046,
        /// <summary>
        /// From here the alphabetical run mixes the -1 to -106 band with the -10000 band. A value's
        /// sign alone separates the 50000 band from both negative bands, but telling the two
        /// negative bands apart needs a magnitude test, such as comparing against -10000.
        /// </summary>
        AllLicensesAreReserved = -101,
        AllLicensesInUse = -4,
        AllLicensesInUseOrQueued = -24,
        AttemptedToGenerateLicenseWithIncompatibleAttributes = -94,
        AttemptedToReadBeyondEndOfLicenseFilePath = -74,
        BadEncryptionHandshakeWithVendorDaemon = -33,
        BaseLicenseFeatureNotValid = -10011,
        BorrowError = -102,
        BorrowTimeExceedsLimit = -104,
        CannotAllocateDynamicMemory = -40,
        CannotComputeFeatureSetFromLicense = -56,
        CannotConnectToLicenseService = -15,
        CannotFindEthernetDevice = -29,
        CannotFindServerHostName = -14,
        CannotLocateLicenseFile = -1,
        CannotReadDataFromLicenseService = -16,
        CannotReadDevKmem = -27,
        CannotReadLicenseFile = -30,
        CannotReadLicenseFromLicenseService = -61,
        CannotReadVmUnix = -28,
        CannotRemoveLingerLicense = -100,
        CannotRunStandaloneOnLicenseService = -69,
        CannotWriteDataToLicenseService = -17,
        ChecksumFailed = -59,
        CheckoutExceedsMaxSpecifiedInOptionsFile = -87,
        CheckoutRequestRejectedByVendorFilter = -53,
        ClockSettingCheckNotAvailableInVendorDaemon = -47,
        ConnectionToThisHostFailed = -95,
        DateInvalidForBinaryFormat = -49,
        DeactivationOfLicenseTypeNotSupported = -10005,
        DuplicateSelectionMismatch = -37,
        EncryptionSeedsAreNotUnique = -91,
        ErrorInSelectSystemCall = -19,
        ExcessiveClockDifferenceBetweenClientAndLicenseServer = -34,
        FeatureCheckinFailed = -22,
        FeatureDatabaseCorruptedInLicenseService = -36,
        FeatureHasExpired = -10,
        FeatureIsSupportedByDifferenceLicensePool = -93,
        FeatureLineCannotBeConvertedToDecimalFormat = -98,
        FeatureNotSupportedByLicense = -5,
        FeatureNotSupportedByLicenseService = -18,
        FeatureNotSupportedUntilFutureDate = -31,
        FeatureRemovedDuringReread = -92,
        FeatureRequestQueued = -35,
        FeatureVersionNotSupportedByLicense = -21,
        FeatureVersionNotSupportedByLicenseService = -25,
        FeatureWasNeverCheckedOut = -41,
        FlexAdminApiFunctionsNotAvailable = -78,
        FunctionNotAvailableInThisVersion = -45,
        IncludeFileToLibraryMismatch = -66,
        IncorrectFeatureSetInLicense = -55,
        InternalFlexNetError = -76,
        InvalidAttributeValue = -42,
        InvalidDataReturnedFromLicenseService = -12,
        InvalidDateFormat = -11,
        InvalidDecimalFormatLicense = -99,
        InvalidHost = -9,
        InvalidKeyDataSupplied = -44,
        InvalidLicenseFileSyntax = -2,
        InvalidLicenseKey = -8,
        InvalidPackageLineInLicenseFile = -82,
        InvalidTzEnvironmentVariable = -71,
        InvalidVersionNumber = -77,
        JobNotInitialized = -51,
        KeyDataHasExpired = -50,
        LicenseBorrowingNotSupported = -68,
        LicenseAlreadyUnborrowed = -105,
        LicenseFileFormatNotSupported = -90,
        /// <summary>
        /// This is the smallest-magnitude member of the -10000 band. The band runs down to -10011,
        /// and every value in between is named.
        /// </summary>
        LicenseLocationNotSpecified = -10000,
        LicenseNotDeleteable = -10007,
        LicenseNotReturnable = -10008,
        LicenseServiceBusyNewServerConnecting = -23,
        LicenseServiceBusyNoMajority = -20,
        LicenseServiceIsNotResponding = -96,
        LicenseServiceIsOutOfNetworkConnections = -106,
        LocalCheckoutFilterRejectedRequest = -73,
        ManualActivationReponseOnlyContainedConfig = -10004,
        NetworkSoftwareNotAvailable = -62,
        NoFeatureSetInLicense = -54,
        NoKeyDataSupplied = -43,
        NoLicenseEntryFound = -10009,
        NoLicenseServiceForThisFeature = -3,
        NoLicensesAvailableToBorrow = -67,
        /// <summary>
        /// This is the only zero member and the only one outside the error bands. Because it is 0,
        /// default(FlexNetErrorCode) and an unassigned field of this type both read as None, so a
        /// result equal to None carries no error code.
        /// </summary>
        None = 0,
        NoPortNumberOrLicenseService = -6,
        NoServerSpecified = -13,
        NoSocketConnection = -7,
        NoSuchAttribute = -32,
        ObsoleteVendorCodeStructure = -72,
        ObsoleteVersionOfVendorDaemon = -83,
        OperationsServerUriNotSpecified = -10006,
        PlatformNotEnabled = -48,
        PlatformNotSupportedByLicense = -89,
        RemovedRequestTooSoon = -64,
        RemoteTerminalExecutionNotAllowed = -103,
        RequestedMoreLicensesThanArePresent = -26,
        RequestNotSupportedByLicenseService = -85,
        RequiresLicenseAdministrator = -63,
        SetSockOptFailed = -58,
        SocketCallFailed = -57,
        SpecifiedLicenseDaemonIsDown = -97,
        SystemClockHasBeenSetBack = -88,
        UnableToObtainFulfillmentInfo = -10003,
        UnableToObtainSystemLicensingInfo = -10002,
        UnableToOpenActivationHandle = -10001,
        UnknownVendorCodeStructure = -65,
        UserBasedLicenseHasNoSpecifiedUsers = -84,
        UserNotOnIncludeList = -39,
        UserOnExcludeList = -38,
        VendorDaemonDidNotRespond = -52,
        /// <summary>
        /// This member is last by name, not by value. The most negative member is -10011 and the
        /// largest is 50049, so code that needs a minimum or maximum must read the values rather
        /// than rely on member position.
        /// </summary>
        VmsSetSetimrCallFailed = -75,
    }
}
