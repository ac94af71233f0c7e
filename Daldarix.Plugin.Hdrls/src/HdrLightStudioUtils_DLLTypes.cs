using System;

namespace Daldarix.Plugin.Hdrls
{
  /// <summary>
  /// These are the interface version numbers exchanged with the library. HDRLS_LIVE_CURRENT_VERSION
  /// must follow the newest entry.
  /// </summary>
  public enum Versions
  {
    // Version 3 of the interface will dock into the HDRLS main window
    HDRLS_LIVE_V3 = 7,
    // Version 4 of the interface will be separate with added message
    // GET_CURRENT_NODE_POSITION
    HDRLS_LIVE_V4 = 8,
    // Version 4_2 of the interface added messages
    // GET_HOST_RENDERER_SETTINGS, SELECT_SCENE_FILE_CAMERA, SET_SCENE_FILE_ZUP
    // live updates can be MUCH larger as they use memory mapped files
    HDRLS_LIVE_V4_2 = 9,
    // Version 4_3 addded new notification: HDRLS_NOTIF_ENVMAP_UPDATE
    HDRLS_LIVE_V4_3 = 10,
    // also added real MATS layering to the HDRLS output.
    HDRLS_LIVE_V5 = 11,
    HDRLS_LIVE_CURRENT_VERSION = HDRLS_LIVE_V5
  };

  public enum Defines
  {
    /// <summary>
    /// The lengths exclude the terminator, so buffers need one extra element, e.g. 261 for
    /// filenames.
    /// </summary>
    MAX_PLUGIN_VERSION_LEN = 32,           // excluding zero terminator
    MAX_FILENAME_LEN = 260                 // excluding zero terminator // as tchar.
  };
}
