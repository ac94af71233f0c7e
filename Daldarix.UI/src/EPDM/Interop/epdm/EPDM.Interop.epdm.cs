/*
 * Declares COM interfaces that the runtime matches by GUID, each extending a base interface and
 * adding or redeclaring members. Calls go straight to the COM object, and the DispId values
 * identify each member when it is reached through dispatch. TypeIdentifier lets these declarations
 * count as the same type as others that carry the same GUID.
 */
#pragma warning disable

namespace EPDM.Interop.epdm
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    [ComImport, Guid("7B113301-7720-4A67-B894-04F190BE8E93"), TypeIdentifier]
    public interface IEdmCardView63 : global::EPDM.Interop.epdm.IEdmCardView61
    {
        /// <summary>
        /// Both dimensions come back through out parameters rather than a return value.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetCardSize(out int plWidth, out int plHeight);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ShowWindow([In] bool bShow = true);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveData();
        /// <summary>
        /// The argument is marshalled by reference as a VARIANT, so it can carry values of
        /// different types; its null default lets callers leave it out.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetFocus([In, MarshalAs(UnmanagedType.Struct), Optional, DefaultParameterValue((string) null)] ref object poVariableNameOrID);
    }

    [ComImport, TypeIdentifier, Guid("2980559F-5D4B-48BC-80BE-D952816D0284")]
    public interface IEdmFile14 : IEdmFile13
    {
        [DispId(1)]
        int ID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            get;
        }
    }

    [ComImport, Guid("600A5DBF-A1E5-47F7-8BBC-066250999B12"), TypeIdentifier]
    public interface IEdmFolder10 : IEdmFolder9
    {
        /// <summary>
        /// The new modifier hides the Refresh inherited from IEdmFolder9 and redeclares it on this
        /// interface.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void Refresh();
        /// <summary>
        /// The parent window travels as a plain int, and the flags fall back to 253 when they are
        /// not given.
        /// </summary>
        [DispId(37)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        IEdmCardView5 CreateCardView2([In] int lFileID, [In] int lParentWindow, [In] int lX, [In] int lY, [In, Optional, MarshalAs(UnmanagedType.Interface)] EdmCallback poCallback, [In] int lEdmCardViewFlags = 253);
    }

    [ComImport, TypeIdentifier, Guid("B5D65607-3FF0-40EB-8086-54A1C9E2F4AD")]
    public interface IEdmVault7 : global::EPDM.Interop.epdm.IEdmVault6
    {
        /// <summary>
        /// This redeclares the inherited LoginAuto and passes the vault name as a BSTR.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        new void LoginAuto([In, MarshalAs(UnmanagedType.BStr)] string bsVaultName, [In] int hParentWnd);
        [DispId(3)]
        bool IsLoggedIn
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
            get;
        }
        /// <summary>
        /// The file is returned, and its parent folder comes back through the optional out
        /// parameter.
        /// </summary>
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IEdmFile5 GetFileFromPath([In, MarshalAs(UnmanagedType.BStr)] string bsFilePath, [Out, MarshalAs(UnmanagedType.Interface), Optional] out global::EPDM.Interop.epdm.IEdmFolder5 ppoRetParentFolder);
    }
}
