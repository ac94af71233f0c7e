/*
 * Declares two COM interfaces bound by GUID and a click handler delegate for HTML documents.
 */
#pragma warning disable

namespace mshtml
{
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// DefaultMember marks href as the default member, so late-bound access without a member name
    /// resolves to it.
    /// </summary>
    [ComImport, Guid("3050F1DA-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier, DefaultMember("href")]
    public interface IHTMLAnchorElement
    {
        [DispId(0)]
        string href
        {
            // The getter and setter share DispId 0 and pass the value as a BSTR.
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport, TypeIdentifier, Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLEventObj
    {
        /// <summary>
        /// Returns the element the event came from, marshalled as an interface.
        /// </summary>
        [DispId(0x3e9)]
        IHTMLElement srcElement
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// The handler receives the event object and returns a bool result to the event source.
    /// </summary>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onclickEventHandler")]
    public delegate bool HTMLDocumentEvents2_onclickEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
}
