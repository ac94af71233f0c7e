namespace Daldarix.Plugin.Hdrls
{
  /// <summary>
  /// Every error carries HDRLS_ERRORBIT, so test with (value &amp; HDRLS_ERRORBIT) != 0 instead of
  /// comparing against HDRLS_FAILED.
  /// </summary>
  public enum eDllReturn
  {
    HDRLS_ERRORBIT = 0x10000000, // bit included in all error messages to differentiate from positive returns

    HDRLS_OK = 0,                // no error
    /// <summary>
    /// This equals HDRLS_ERRORBIT, so the two names share one value and formatting may print
    /// either.
    /// </summary>
    HDRLS_FAILED = 0x10000000,   // general fail or misc error
    /// <summary>
    /// Values count up from 0x10000001, ending at 0x10000019 for HDRLS_PROCESS_NOT_RUNNING.
    /// </summary>
    HDRLS_NOT_INTIALISED,        // message is being used when not intialised
    HDRLS_NO_INTERFACE,          // message being sent with a bad reference to LightPaint
    HDRLS_PARAM_ERROR,           // passed a bad message or bad parameters
    HDRLS_STRING_TOO_LONG,       // string too long to process - cant copy it
    HDRLS_BUFFER_TOO_SHORT,      // passed buffer size too short for internal transfers
    HDRLS_UNSUPPORTED_VERSION,   // dll version isn't correct compatible with requested interface version
    HDRLS_OUTOFMEMORY,           // failed to allocate enough memory for something
    HDRLS_UNKNOWN_MESSAGE,       // given message not recognised.
    HDRLS_CRITICAL_INTERNAL_ERR, // Something has gone badly wrong
    HDRLS_BAD_SETTINGS,          // Failed to correctly set dll settings
    HDRLS_CANNOT_DO_FUNCTION_NOW,// Host renderer is upset.  The given function isn't allowed to do
    HDRLS_UNLICENSED,            // couldn't check out a license for the interface dll
    HDRLS_FILE_NOT_FOUND,        // given filename wasn't found
    HDRLS_INVALID_FILE_FORMAT,   // given file isn't correctly formed
    HDRLS_COMMS_TIMEOUT,
    HDRLS_INVALID_PROJECT_ASSET,
    HDRLS_FAILED_TO_LOAD_ASSET,
    HDRLS_NO_NODE_SELECTED,      // tried to export without a node being selected (ie current node index is -ve)
    HDRLS_NO_COMMS,              // tried to send a message to the slave but it isn't running
    HDRLS_BAD_COMMS_REPLY,       // slave process sent back a message that didn't make sense in reply
    HDRLS_COMMS_ERROR,
    HDRLS_CANNOT_START_PROCESS,  // can't find or start the slave process exe
    HDRLS_ALREADY_INITIALISED,
    HDRLS_UNKNOWN_HOSTRENDERER,
    HDRLS_PROCESS_NOT_RUNNING,
    /// <summary>
    /// The numbering jumps here, so HDRLS_INTERNAL_EXT_MEM_ERR is 0x10000021.
    /// </summary>
    HDRLS_UNKNOWN_CAMERA = 0x10000020,
    HDRLS_INTERNAL_EXT_MEM_ERR,

    HDRLS_UNKNOWN_ERROR = 0x100000FF // All else failed - but the code knows it has an error - this is so can initialise as an intentional error
  }
}
