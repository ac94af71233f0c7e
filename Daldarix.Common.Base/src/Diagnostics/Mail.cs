using System;
using System.Diagnostics;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Hands a message to the user's mail program (a mailto link), which lets the user choose the recipient and send it.
    /// </summary>
    public static class Mail
    {
        public static void SendEmail(string subject, string body)
        {
            System.Diagnostics.Process.Start(string.Format("mailto:?subject={0}&body={1}", Uri.EscapeDataString(subject), Uri.EscapeDataString(body)));
        }
    }
}
