// Stand-in for the CAD host's interop types (sldworks): the host's interfaces and event delegates the add-ins call, as the add-in embedded them, in one interop assembly.
namespace SolidWorks.Interop.sldworks
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Each delegate here carries only the name and signature of an event handler type of the host's
  /// type library.
  /// </summary>
  public delegate int DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object Component);

  /// <summary>
  /// The component name arrives as a BSTR, and both states are 16-bit shorts, so wider values
  /// cannot be passed through this signature.
  /// </summary>
  public delegate int DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object componentModel, [MarshalAs(UnmanagedType.BStr)] string CompName, short oldCompState, short newCompState);

  public delegate int DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object componentModel, short oldCompState, short newCompState);

  public delegate int DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler([MarshalAs(UnmanagedType.IDispatch)] object Component);

  public delegate int DAssemblyDocEvents_DestroyNotifyEventHandler();

  public delegate int DAssemblyDocEvents_NewSelectionNotifyEventHandler();

  public delegate int DDrawingDocEvents_DestroyNotifyEventHandler();

  public delegate int DDrawingDocEvents_NewSelectionNotifyEventHandler();

  /// <summary>
  /// DestroyType is an int passed straight from the host, with no range checked here.
  /// </summary>
  public delegate int DModelViewEvents_DestroyNotify2EventHandler(int DestroyType);

  public delegate int DModelViewEvents_RepaintNotifyEventHandler(int paintType);

  public delegate int DPartDocEvents_DestroyNotifyEventHandler();

  public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();

  public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();

  public delegate int DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler();

  /// <summary>
  /// Command and reason are plain ints whose meaning is defined by the host.
  /// </summary>
  public delegate int DSldWorksEvents_CommandCloseNotifyEventHandler(int Command, int reason);

  public delegate int DSldWorksEvents_CommandOpenPreNotifyEventHandler(int Command, int UserCommand);

  /// <summary>
  /// Title and path arrive as BSTRs marshaled to managed strings.
  /// </summary>
  public delegate int DSldWorksEvents_DocumentLoadNotify2EventHandler([MarshalAs(UnmanagedType.BStr)] string docTitle, [MarshalAs(UnmanagedType.BStr)] string docPath);

  /// <summary>
  /// NewDoc is late-bound through IDispatch, and DocType is an int code the host defines.
  /// </summary>
  public delegate int DSldWorksEvents_FileNewNotify2EventHandler([MarshalAs(UnmanagedType.IDispatch)] object NewDoc, int DocType, [MarshalAs(UnmanagedType.BStr)] string TemplateName);

  public delegate int DSldWorksEvents_FileOpenPostNotifyEventHandler([MarshalAs(UnmanagedType.BStr)] string FileName);

  /// <summary>
  /// ComImport declares only the members this code calls, and the Guid must
  /// match the host's interface for the cast to succeed.
  /// </summary>
  [ComImport]
  [Guid("FF545450-B559-400D-964C-A3811F209148")]
  public interface ICommandGroup
  {
    /// <summary>
    /// Calls dispatch by DispId, so every DispId must keep the host's value even if members are
    /// reordered or renamed.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    bool Activate();

    [DispId(13)]
    bool HasToolbar
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(13)]
      get;
      // The In parameter on the setter means the value only goes to the host.
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(13)]
      [param: In] set;
    }

    [DispId(14)]
    bool HasMenu
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(14)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(14)]
      [param: In] set;
    }

    /// <summary>
    /// The callback and enable method are passed by name as strings, so renaming the managed
    /// methods they point to breaks the lookup without any compile error.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(18)]
    int AddCommandItem2([In, MarshalAs(UnmanagedType.BStr)] string Name, [In] int Position, [In, MarshalAs(UnmanagedType.BStr)] string HintString, [In, MarshalAs(UnmanagedType.BStr)] string ToolTip, [In] int ImageListIndex, [In, MarshalAs(UnmanagedType.BStr)] string CallbackFunction, [In, MarshalAs(UnmanagedType.BStr)] string EnableMethod, [In] int UserID, [In] int MenuTBOption);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(19)]
    int AddSpacer2([In] int Position, [In] int MenuTBOption);

    /// <summary>
    /// The getter of the COM indexed property CommandID: it maps a command index to a command ID.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(20)]
    int get_CommandID([In] int CommandIndex);

    /// <summary>
    /// The icon lists are marshaled as VARIANTs, so any type the host accepts can be assigned.
    /// </summary>
    [DispId(24)]
    object IconList
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(24)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(24)]
      [param: In] [param: MarshalAs(UnmanagedType.Struct)] set;
    }

    [DispId(25)]
    object MainIconList
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(25)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(25)]
      [param: In] [param: MarshalAs(UnmanagedType.Struct)] set;
    }
  }

  /// <summary>
  /// Only these members of the host's command manager are declared, and every DispId must match the
  /// host.
  /// </summary>
  [ComImport]
  [Guid("F61069CF-2E42-4AC4-A517-6A95B79E45EE")]
  public interface ICommandManager
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    bool RemoveCommandGroup([In] int UserID);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(11)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CommandTab GetCommandTab([In] int DocumentType, [In, MarshalAs(UnmanagedType.BStr)] string TabName);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(12)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CommandTab AddCommandTab([In] int DocumentType, [In, MarshalAs(UnmanagedType.BStr)] string TabName);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(13)]
    bool RemoveCommandTab([In, MarshalAs(UnmanagedType.Interface)] CommandTab TabToRemove);

    /// <summary>
    /// Errors is passed by ref so the host can report a failure code next to the returned group.
    /// </summary>
    [DispId(14)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CommandGroup CreateCommandGroup2([In] int UserID, [In, MarshalAs(UnmanagedType.BStr)] string Title, [In, MarshalAs(UnmanagedType.BStr)] string ToolTip, [In, MarshalAs(UnmanagedType.BStr)] string Hint, [In] int Position, [In] bool IgnorePreviousVersion, [In, Out] ref int Errors);

    /// <summary>
    /// The IDs come back as a VARIANT through an out parameter, and the bool return reports
    /// success.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(21)]
    bool GetGroupDataFromRegistry([In] int UserGroupId, [MarshalAs(UnmanagedType.Struct)] out object UserIDs);
  }

  /// <summary>
  /// DispIds in the 65xxx range are copied as they are, and a wrong value calls a different host
  /// method.
  /// </summary>
  [Guid("B90793FB-EF3D-4B80-A5C4-99959CDB6CEB")]
  [ComImport]
  public interface IModelDoc2
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(65607)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetTitle();

    [DispId(65608)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetPathName();

    /// <summary>
    /// This declares a new GetType that hides object.GetType, so a call through this interface
    /// reaches the host and not the runtime type.
    /// </summary>
    [DispId(65609)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    int GetType();

    /// <summary>
    /// Views and documents are walked as linked lists: the first item, then GetNext on each.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(65982)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object GetFirstModelView();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(65985)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    dynamic GetNext();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(65986)]
    bool GetSaveFlag();

    /// <summary>
    /// Errors and Warnings are passed by ref so the host can write them back.
    /// </summary>
    [DispId(66297)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool Save3([In] int Options, [In, Out] ref int Errors, [In, Out] ref int Warnings);

    /// <summary>
    /// The active configuration comes back late-bound and is cast by the caller.
    /// </summary>
    dynamic GetActiveConfiguration();

    [DispId(66306)]
    ModelDocExtension Extension { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(66306)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }

  [Guid("83A33D4C-27C5-11CE-BFD4-00400513BB57")]
  [ComImport]
  public interface IModelView
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(45)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object GetNext();
  }

  /// <summary>
  /// ActiveDoc comes back as a late-bound IDispatch object and must be cast before its members are
  /// used.
  /// </summary>
  [Guid("83A33D22-27C5-11CE-BFD4-00400513BB57")]
  [ComImport]
  public interface ISldWorks
  {
    [DispId(1)]
    dynamic ActiveDoc
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      get;
    }

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(76)]
    int SendMsgToUser2([In, MarshalAs(UnmanagedType.BStr)] string Message, [In] int Icon, [In] int Buttons);

    [DispId(85)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    dynamic GetFirstDocument();

    [DispId(94)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetCurrentLanguage();

    /// <summary>
    /// The cookie passed here must be the one received on connect.
    /// </summary>
    [DispId(146)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    bool SetAddinCallbackInfo([In] int ModuleHandle, [In, MarshalAs(UnmanagedType.IDispatch)] object AddinCallbacks, [In] int Cookie);

    /// <summary>
    /// Arguments and result both travel as VARIANTs.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(190)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object Command([In] int Command, [In, MarshalAs(UnmanagedType.Struct)] object Args);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(220)]
    [return: MarshalAs(UnmanagedType.Interface)]
    CommandManager GetCommandManager([In] int Cookie);

    /// <summary>
    /// swApplicationType_e names the values 0, 1 and 2 that this read-only int is compared
    /// against.
    /// </summary>
    [DispId(330)]
    int ApplicationType { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(330)] get; }
  }
}
