// Stand-in for the CAD vault's client interop (EPDM.Interop.epdm, not served): the vault object; the vault client is not installed here, so creating it fails as the COM class is not registered.
using System;
using System.Runtime.InteropServices;

namespace EPDM.Interop.epdm
{
    public class EdmVault5 : IEdmVault7
    {
        public EdmVault5()
        {
            throw new COMException("The vault client is not installed: its COM class is not registered.", unchecked((int)0x80040154));
        }

        public bool IsLoggedIn => false;

        public int RootFolderID => 0;

        public void LoginAuto(string bsVaultName, int hParentWnd)
        {
            throw new InvalidOperationException("No vault client.");
        }

        public IEdmFile5 GetFileFromPath(string bsFilePath, out IEdmFolder5 ppoRetParentFolder)
        {
            throw new InvalidOperationException("No vault client.");
        }

        public string GetVaultNameFromPath(string bsPath)
        {
            throw new InvalidOperationException("No vault client.");
        }

        public object CreateUtility(EdmUtility eType)
        {
            throw new InvalidOperationException("No vault client.");
        }
    }

    public class EdmVault5Class : EdmVault5
    {
    }
}
