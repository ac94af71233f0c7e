// Stand-in for the CAD vault's client interop (EPDM.Interop.epdm, not served): the interfaces of the vault's files, folders, states, versions, users and batch utilities with the members the application and the data card view call; only the vault client implements them.
namespace EPDM.Interop.epdm
{
    public enum EdmUtility
    {
        EdmUtil_BatchGet = 4,
        EdmUtil_BatchUnlock = 5,
        EdmUtil_BatchChangeState = 7,
        EdmUtil_Search = 20
    }

    public struct EdmSelItem
    {
        public int mlDocID;
        public int mlProjID;
    }

    /// <summary>
    /// Empty in this stub and derived from nothing, whereas the vault client's IEdmVault6 extends
    /// IEdmVault5 and carries its members; the members called here sit on IEdmVault7 instead.
    /// </summary>
    public interface IEdmVault6
    {
    }

    public interface IEdmVault7 : IEdmVault6
    {
        void LoginAuto(string bsVaultName, int hParentWnd);

        bool IsLoggedIn { get; }

        int RootFolderID { get; }

        IEdmFile5 GetFileFromPath(string bsFilePath, out IEdmFolder5 ppoRetParentFolder);

        string GetVaultNameFromPath(string bsPath);

        object CreateUtility(EdmUtility eType);
    }

    public interface IEdmPos5
    {
        bool IsNull { get; }
    }

    public interface IEdmUser5
    {
        string Name { get; }
    }

    public interface IEdmUserMgr5
    {
        IEdmUser5 GetLoggedInUser();
    }

    public interface IEdmFile5
    {
        int ID { get; }

        string Name { get; }

        bool IsLocked { get; }

        IEdmUser5 LockedByUser { get; }

        string LockedOnComputer { get; }

        int CurrentVersion { get; }

        IEdmState5 CurrentState { get; }

        void LockFile(int lFolderID, int lParentWnd, int lEdmLockFlags);

        string GetLocalPath(int lFolderID);

        int GetLocalVersionNo(string bsPath);
    }

    public interface IEdmFile13 : IEdmFile5
    {
    }

    public interface IEdmFile14 : IEdmFile13
    {
    }

    public interface IEdmFolder5
    {
        int ID { get; }
    }

    public interface IEdmFolder9 : IEdmFolder5
    {
    }

    public interface IEdmFolder10 : IEdmFolder9
    {
        void Refresh();

        IEdmCardView5 CreateCardView2(int lFileID, int lParentWindow, int lX, int lY, EdmCallback poCallback = null, int lEdmCardViewFlags = 253);
    }

    public interface IEdmState5
    {
        string Name { get; }

        IEdmPos5 GetFirstTransitionPosition(bool bOnlyAllowed);

        IEdmTransition5 GetNextTransition(IEdmPos5 poPos);
    }

    public interface IEdmTransition5
    {
        string Name { get; }
    }

    public interface IEdmTransition10 : IEdmTransition5
    {
    }

    public interface IEdmVersion5
    {
        int VersionNo { get; }

        IEdmUser5 User { get; }

        object VersionDate { get; }

        string Comment { get; }

        void GetFileCopy(int lParentWnd, ref object poPathOrFolderID, int lEdmGetFlags, string bsReserved);
    }

    public interface IEdmVersion7 : IEdmVersion5
    {
    }

    public interface IEdmEnumeratorVersion5
    {
        IEdmPos5 GetFirstVersionPosition();

        IEdmVersion5 GetNextVersion(IEdmPos5 poPos);

        IEdmVersion5 GetVersion(int lVersionNo);
    }

    public interface IEdmSearch7
    {
        void LaunchApp(int lParentWnd, string bsReserved);
    }

    public interface IEdmBatchGet
    {
        void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);

        void CreateTree(int lParentWnd, int lEdmGetCmdFlags);

        bool ShowDlg(int lParentWnd);

        void GetFiles(int lParentWnd);
    }

    public interface IEdmBatchUnlock2
    {
        void AddSelection(EdmVault5 poVault, ref EdmSelItem[] ppoSelection);

        bool CreateTree(int lParentWnd, int lEdmUnlockBuildTreeFlags);

        bool ShowDlg(int lParentWnd);

        void UnlockFiles(int lParentWnd);
    }

    public interface IEdmBatchChangeState4
    {
        void AddFile(int lFileID, int lFolderID);

        bool CreateTree(string bsTransitionName);

        bool ShowDlg(int lParentWnd);

        void ChangeState(int lParentWnd, EdmCallback poCallback);
    }

    public interface IEdmCardView5
    {
    }

    public interface IEdmCardView61 : IEdmCardView5
    {
    }

    public interface IEdmCardView63 : IEdmCardView61
    {
        void GetCardSize(out int plWidth, out int plHeight);

        void ShowWindow(bool bShow = true);

        void SaveData();

        void SetFocus(ref object poVariableNameOrID);
    }

    /// <summary>
    /// Declared with no members in this stub, so nothing can call back through it, unlike the vault
    /// client's callback interface, which declares the methods the vault calls during a batch
    /// operation.
    /// </summary>
    public interface EdmCallback
    {
    }
}
