using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Daldarix.Common.Asset.IO
{
  /// <summary>
  /// Wraps SHFileOperation for copy, move, recycle and delete. Each method turns relative paths
  /// into full paths first, and returns false if the shell call fails or the user aborts any part.
  /// </summary>
  public class WindowsShell : Interfaces.IO.IWindowsShell
  {
    #region Offending Code
    /// <summary>
    /// Field order and sizes must match the native SHFILEOPSTRUCT exactly, because the struct is
    /// passed by reference to shell32. Unicode charset matches the Unicode SHFileOperation import.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEOPSTRUCT
    {
      public IntPtr hwnd;
      public uint wFunc;
      /// <summary>
      /// pFrom and pTo point to unmanaged double-null-terminated lists built by
      /// StringArrayToMultiString. The caller allocates and frees them.
      /// </summary>
      public IntPtr pFrom;
      public IntPtr pTo;
      /// <summary>
      /// A 16-bit field, so every flag combination is cast to ushort before it is stored.
      /// </summary>
      public ushort fFlags;
      public int fAnyOperationsAborted;
      public IntPtr hNameMappings;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpszProgressTitle;
    }

    /// <summary>
    ///   Flags for controlling how file operations are performed.
    /// </summary>
    [Flags]
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ShellFileOperationFlags
    {
      /// <summary>
      ///   The destination specifies multiple destination files, one for each source file
      /// </summary>
      FOF_MULTIDESTFILES = 0x0001,

      /// <summary>
      ///   Not implemented
      /// </summary>
      FOF_CONFIRMMOUSE = 0x0002,

      /// <summary>
      ///   No progress dialog window during the operation
      /// </summary>
      FOF_SILENT = 0x0004,

      /// <summary>
      ///   Auto-rename the target files if there are name collisions
      /// </summary>
      FOF_RENAMEONCOLLISION = 0x0008,

      /// <summary>
      ///   Do not display any of the standard confirmation dialogs.  This includes any confirmation dialogs that
      ///   might result from the settings of any of the other flags.
      /// </summary>
      FOF_NOCONFIRMATION = 0x0010,

      /// <summary>
      ///   Fill in hNameMappings with a handle to the name mappings of renamed files.
      /// </summary>
      FOF_WANTMAPPINGHANDLE = 0x0020,

      /// <summary>
      ///   Preserve undo information; deleted files are placed in the Recycle Bin.
      /// </summary>
      FOF_ALLOWUNDO = 0x0040,

      /// <summary>
      ///   Only operate on simple file objects, not containers like zip files or directories.
      /// </summary>
      FOF_FILESONLY = 0x0080,

      /// <summary>
      ///   Display a progress dialog box but do not show the file names.
      /// </summary>
      FOF_SIMPLEPROGRESS = 0x0100,

      /// <summary>
      ///   Do not confirm directory creation.
      /// </summary>
      FOF_NOCONFIRMMKDIR = 0x0200,

      /// <summary>
      ///   Do not display file operation errors in the user interface.
      /// </summary>
      FOF_NOERRORUI = 0x0400,

      /// <summary>
      ///   When copying or moving files, this flags combination should be specified
      ///   if you do not wish for security attributes to be moved or copied with the
      ///   target files.
      /// </summary>
      FOF_NOCOPYSECURITYATTRIBS = 0x0800,

      /// <summary>
      ///   Only perform the operation on the files of the local folder— do not operate
      ///   recursively into subfolders.
      /// </summary>
      FOF_NORECURSION = 0x1000,

      /// <summary>
      ///   Do not move connected files as a group; only process the specified files.
      /// </summary>
      FOF_NO_CONNECTED_ELEMENTS = 0x2000,

      /// <summary>
      ///   Send a warning if a file or folder is being permanently destroyed, for example
      ///   by a delete operation that cannot place the target in the Recycle Bin.
      /// </summary>
      FOF_WANTNUKEWARNING = 0x4000,

      /// <summary>
      ///   Treat reparse points as objects, not containers.
      /// </summary>
      FOF_NORECURSEREPARSE = 0x8000,
    }

    /// <summary>
    ///   File Operation Function Type for SHFileOperation
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum FileOperations
    {
      /// <summary>
      ///   Move the file(s).
      /// </summary>
      FO_MOVE = 0x0001,

      /// <summary>
      ///   Copy the file(s).
      /// </summary>
      FO_COPY = 0x0002,

      /// <summary>
      ///   Delete the file(s).
      /// </summary>
      FO_DELETE = 0x0003,

      /// <summary>
      ///   Rename the file.
      /// </summary>
      FO_RENAME = 0x0004
    }



    /// <summary>
    ///   Native shell declarations used by the wrappers in this class.
    /// </summary>
    internal static class NativeMethods
    {
      /// <summary>
      /// CharSet.Unicode binds to the wide-character entry point, which matches the UTF-16 buffers
      /// made with StringToHGlobalUni.
      /// </summary>
      [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
      public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

      [DllImport("shell32.dll")]
      public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);
    }
    #endregion

    /// <summary>
    /// Sources and destinations pair up by position, because FOF_MULTIDESTFILES is set. Give the
    /// same number of entries in the same order.
    /// </summary>
    public bool CopyFiles(IWin32Window owner, IEnumerable<string> sourceFiles, IEnumerable<string> destinationFiles, string progressTitle, bool renameOnCollision)
    {
      // Paths are made absolute against the current directory. The shell's handling of relative
      // paths does not follow the process current directory.
      sourceFiles = MakeFullPathnames(sourceFiles);
      destinationFiles = MakeFullPathnames(destinationFiles);

      SHFILEOPSTRUCT fileOperation = new SHFILEOPSTRUCT();
      string src = StringArrayToMultiString(sourceFiles);
      string dest = StringArrayToMultiString(destinationFiles);

      // copy input/output data to the SHFILEOPSTRUCT structure.
      fileOperation.pFrom = Marshal.StringToHGlobalUni(src);
      fileOperation.pTo = Marshal.StringToHGlobalUni(dest);
      // FOF_NOCONFIRMATION suppresses overwrite prompts, so existing targets are replaced unless
      // renameOnCollision adds FOF_RENAMEONCOLLISION.
      fileOperation.fFlags = (ushort)(ShellFileOperationFlags.FOF_MULTIDESTFILES | ShellFileOperationFlags.FOF_NOCONFIRMATION | ShellFileOperationFlags.FOF_ALLOWUNDO | ShellFileOperationFlags.FOF_NO_CONNECTED_ELEMENTS | ShellFileOperationFlags.FOF_WANTNUKEWARNING);
      if (renameOnCollision)
        fileOperation.fFlags |= (ushort)ShellFileOperationFlags.FOF_RENAMEONCOLLISION;
      fileOperation.wFunc = (uint)FileOperations.FO_COPY;
      // A zero handle leaves any progress or error UI without an owner window.
      fileOperation.hwnd = owner != null ? owner.Handle : IntPtr.Zero;
      fileOperation.lpszProgressTitle = progressTitle;
      fileOperation.fAnyOperationsAborted = 0;
      fileOperation.hNameMappings = IntPtr.Zero;

      // The struct is passed by value here, so DoFileOperation works on its own copy. The pointers
      // freed below are still the ones allocated above.
      bool retVal = DoFileOperation(fileOperation);
      // Both buffers must be freed after the call. An exception thrown from DoFileOperation would
      // skip these frees, since there is no try/finally.
      Marshal.FreeHGlobal(fileOperation.pFrom);
      Marshal.FreeHGlobal(fileOperation.pTo);

      return retVal;
    }

    /// <summary>
    /// Same contract as CopyFiles, except with FO_MOVE: entries pair by position and existing
    /// targets are overwritten without a prompt.
    /// </summary>
    public bool MoveFiles(IWin32Window owner, IEnumerable<string> sourceFiles, IEnumerable<string> destinationFiles, string progressTitle, bool renameOnCollision)
    {
      sourceFiles = MakeFullPathnames(sourceFiles);
      destinationFiles = MakeFullPathnames(destinationFiles);

      SHFILEOPSTRUCT fileOperation = new SHFILEOPSTRUCT();
      string src = StringArrayToMultiString(sourceFiles);
      string dest = StringArrayToMultiString(destinationFiles);

      // copy input/output data to the SHFILEOPSTRUCT structure.
      fileOperation.pFrom = Marshal.StringToHGlobalUni(src);
      fileOperation.pTo = Marshal.StringToHGlobalUni(dest);
      fileOperation.fFlags = (ushort)(ShellFileOperationFlags.FOF_MULTIDESTFILES | ShellFileOperationFlags.FOF_NOCONFIRMATION | ShellFileOperationFlags.FOF_ALLOWUNDO | ShellFileOperationFlags.FOF_NO_CONNECTED_ELEMENTS | ShellFileOperationFlags.FOF_WANTNUKEWARNING);
      if (renameOnCollision)
        fileOperation.fFlags |= (ushort)ShellFileOperationFlags.FOF_RENAMEONCOLLISION;
      fileOperation.wFunc = (uint)FileOperations.FO_MOVE;
      fileOperation.hwnd = owner != null ? owner.Handle : IntPtr.Zero;
      fileOperation.lpszProgressTitle = progressTitle;
      fileOperation.fAnyOperationsAborted = 0;
      fileOperation.hNameMappings = IntPtr.Zero;

      bool retVal = DoFileOperation(fileOperation);
      Marshal.FreeHGlobal(fileOperation.pFrom);
      Marshal.FreeHGlobal(fileOperation.pTo);

      return retVal;
    }

    public bool RecycleFiles(IWin32Window owner, IEnumerable<string> filenames, string progressTitle)
    {
      return RecycleOrDeleteFiles(filenames, owner, progressTitle, true);
    }

    public bool DeleteFiles(IWin32Window owner, IEnumerable<string> filenames, string progressTitle)
    {
      return RecycleOrDeleteFiles(filenames, owner, progressTitle, false);
    }

    /// <summary>
    /// Without FOF_NOCONFIRMATION the shell shows its usual confirmation prompts. FOF_ALLOWUNDO is
    /// the only thing that separates recycling from permanent deletion.
    /// </summary>
    private static bool RecycleOrDeleteFiles(IEnumerable<string> filenames, IWin32Window owner, string progressTitle, bool recycle)
    {
      filenames = MakeFullPathnames(filenames);

      SHFILEOPSTRUCT fileOperation = new SHFILEOPSTRUCT();
      string src = StringArrayToMultiString(filenames);

      // pTo stays IntPtr.Zero because a delete has no destination.
      fileOperation.pFrom = Marshal.StringToHGlobalUni(src);
      fileOperation.fFlags = (ushort)(ShellFileOperationFlags.FOF_MULTIDESTFILES | ShellFileOperationFlags.FOF_NO_CONNECTED_ELEMENTS | ShellFileOperationFlags.FOF_WANTNUKEWARNING);
      if (recycle)
        fileOperation.fFlags |= (ushort)ShellFileOperationFlags.FOF_ALLOWUNDO;
      fileOperation.wFunc = (uint)FileOperations.FO_DELETE;
      fileOperation.hwnd = owner != null ? owner.Handle : IntPtr.Zero;
      fileOperation.lpszProgressTitle = progressTitle;
      fileOperation.fAnyOperationsAborted = 0;
      fileOperation.hNameMappings = IntPtr.Zero;

      bool retVal = DoFileOperation(fileOperation);
      Marshal.FreeHGlobal(fileOperation.pFrom);

      return retVal;
    }

    /// <summary>
    /// Copies into a new list, so the input sequence is enumerated once. Path.GetFullPath throws on
    /// null, empty or invalid paths before any shell work starts.
    /// </summary>
    private static IEnumerable<string> MakeFullPathnames(IEnumerable<string> filenames)
    {
      List<string> newFileList = new List<string>();
      foreach (string filename in filenames)
      {
        newFileList.Add(Path.GetFullPath(filename));
      }
      return newFileList;
    }

    /// <summary>
    ///   This is what will do the file operation
    /// </summary>
    private static bool DoFileOperation(SHFILEOPSTRUCT fileOperation)
    {
      int retVal = NativeMethods.SHFileOperation(ref fileOperation);
      // Broadcasts a change notification for every event type (0x7FFFFFFF) to all shell views,
      // whether or not the operation succeeded. The flag value 3 selects the form in which both
      // item pointers are allowed to be zero.
      NativeMethods.SHChangeNotify(0x7FFFFFFF, 3, IntPtr.Zero, IntPtr.Zero);
      if (retVal != 0)
        return false;
      // A user cancel can still return 0 from SHFileOperation, so the abort flag is checked
      // separately.
      if (fileOperation.fAnyOperationsAborted != 0)
        return false;
      return true;
    }

    /// <summary>
    ///   The windows shell functions expect a null-seperated multi-string
    /// </summary>
    private static string StringArrayToMultiString(IEnumerable<string> strings)
    {
      // Example: ["a","b"] becomes "a\0b\0\0". The final extra null ends the list.
      string multiString = "";
      // Null input gives an empty string. StringToHGlobalUni still appends its own terminator, but
      // an empty list has no second null.
      if (strings == null)
        return "";

      foreach (string s in strings)
        multiString += s + '\0';

      multiString += '\0';
      return multiString;
    }
  }
}
