namespace Daldarix.Plugin.Hdrls
{
  /// <summary>
  /// These values are shared with the native library. Unnumbered members take the previous value
  /// plus one, so inserting or reordering a member shifts every value after it.
  /// </summary>
  public enum eDllMsg
  {
    // msgs between host and HDRLS
    HDRLS_MSG_INIT = 0x100,           // 256 - result in one of eDllReturn, eg HDRLS_ALREADY_INITIALISED
    HDRLS_MSG_SET_SETTINGS,           // 257 length of settings + sizeof(size_t) tells what it is, reply is the same message - if the same message is to be sent later, use the reply version (contains new information like volume heights)
    HDRLS_MSG_ISRUNNING,              // 258 tells lighting studio if other host is busy (can't use cos rendering in other process) - won't change the running state.  is error if HDRLS_NO_INIT
    HDRLS_MSG_SHOW,                   // 259 brings HDRLS window to the front
    HDRLS_MSG_HIDE,                   // 260 hide window, but keeps all settings and maintains background rendering
    HDRLS_MSG_INIT_SHOW = HDRLS_MSG_SHOW, // the show and hide messages under the names the wrappers send
    HDRLS_MSG_INIT_HIDE = HDRLS_MSG_HIDE,
    /// <summary>
    /// Pinned at 262, so 261 is unused.
    /// </summary>
    HDRLS_MSG_LOAD_PROJECT = 262,     // 262 loads a project file (.hdrlp) for setting the props and lights, etc.
    HDRLS_MSG_SAVE_PROJECT,           // 263 saves the current state into a project file (.hdrlp) for setting the props and lights, etc.
    HDRLS_MSG_ENABLE,                 // 264 enable all renders and updates
    HDRLS_MSG_DISABLE,                // 265 disable all renders and updates
    HDRLS_MSG_EXIT,                   // 266
    HDRLS_MSG_FORCE_RENDER,           // 267 force a render cycle
    // messages from the DLL to the host to manage the host's projects
    HDRLS_MSG_UPDATE_BACKGROUND = 0x301, // 769
    HDRLS_MSG_POSITION_NODE,             // 770 fX, fU, fV, forc node position in HDRi
    HDRLS_MSG_SELECT_NODE,               // 771 fX, fU, fV select node at position matching HDRi
    HDRLS_MSG_SET_HOSTRENDERER,          // 772 set the rstrHostRenderer
    HDRLS_MSG_GET_HOSTRENDERERS,         // 773 get array of strings of host renderers - returns length and size of buffer in extra parameters as a size_t
    HDRLS_MSG_SET_HOSTRENDERER_TRANSFORM,// 774 set the renderer pan, tilt and roll for the rstrHostRenderer
    HDRLS_MSG_IS_VISIBLE,                // 775 is the HDRLS GUI window visible?
    HDRLS_MSG_TOGGLE_LIGHTPAINT,         // 776 toggle lightpainting on and off
    // parameter should be -1, 0 or 1 to say how to change it.
    // callbacks from HDRLS into host
    HDRLS_MSG_FREE_HDRLS_ALLOCATED_MEMORY = 0x400,// 1024 - free the pointer given in parameter1 (used for data allocated in settings etc.)

    /// <summary>
    /// Implicitly 1025 and 1026, following the 0x400 entry.
    /// </summary>
    HDRLS_MSG_LOAD_SCENE_FILE,
    HDRLS_MSG_SHOW_RENDER_DIALOG,
    // messages from DLL to host to update the host with requested information
    HDRLS_MSG_GET_CURRENT_NODE_POSITION = 0x501, // 1281 given host x return U and V
    HDRLS_MSG_GET_HOSTRENDERER_SETTINGS,         // 1282 given the hostrenderer, send back the settings - returns length and size of buffer in extra parameters as a size_t
    HDRLS_MSG_SELECT_SCENE_FILE_CAMERA,          // 1283 set the scene file to use the given camera
    HDRLS_MSG_SET_SCENE_FILE_ZUP,                // 1284 given UI bool, tells the scene translator to export with Z-up or not (must be done for a scene file prior to calling HDRLS_MSG_LOAD_SCENE_FILE)
    HDRLS_MSG_SET_PROXY_FORMAT,                  // 1285 given contents of a file as ascii chars (NOT UNICODE), create the proxy objects that are above/below.
  };

  /// <summary>
  /// These codes overlap eDllMsg numerically: 770 to 772 here equal POSITION_NODE, SELECT_NODE and
  /// SET_HOSTRENDERER there. Never cast between the two enums.
  /// </summary>
  public enum eDllNotification
  {
    // msgs from the HDRLS to host
    HDRLS_REQ_INFO_VERSION = 0x200, // 512
    HDRLS_REQ_INFO_HOST,            // 513

    HDRLS_NOTIF_INIT_RAW_FORMAT = 0x300, // 768 Request raw buffer send to shared memory - given new buffer pointer and width, height, num chans and channel data type
    /// <summary>
    /// 0x301 is skipped, so LIVEUPDATE_FILE is 771, ENVMAP_UPDATE 772 and CURRENT_NODE_MOVED 773.
    /// </summary>
    HDRLS_NOTIF_LIVEUPDATE_RAW = 0x302,  // 770 send back raw image into shared memory - given buffer pointer and width, height, num chans and channel data type
    HDRLS_NOTIF_LIVEUPDATE_FILE,         // 771 save image to file - given filename
    HDRLS_NOTIF_ENVMAP_UPDATE,           // 772 save off environment map
    HDRLS_NOTIF_CURRENT_NODE_MOVED,      // 773 current node moved
    // Notifications between the HDRLS and the Wrapper
    HDRLS_NOTIF_HIDE_CLOSE = 0x500,      // 1280 to close the Wrapper window
  };
}
