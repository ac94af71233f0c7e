/*
 * Declares clipboard copy and paste for the current selection, each with a query method, plus a
 * delete check.
 */
using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface ICopyPasteManager
    {
        bool CanCopySelectedToClipboard();

        bool CanPasteClipboardToSelected();

        bool CanDeleteSelected();

        void CopySelectedToClipboard();

        void PasteClipboardToSelected();
    }
}
