/*
 * Reads cookies for a URL as strings and sets a System.Net Cookie for a URL, reporting success as
 * a bool.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Daldarix.Common.Interfaces.PelbeTecWrapper
{
    public interface ICefCookieManager : IDisposable
    {
        IEnumerable<string> GetUrlCookies(string url);

        bool SetUrlCookie(string url, Cookie cookie);
        
    }
}
