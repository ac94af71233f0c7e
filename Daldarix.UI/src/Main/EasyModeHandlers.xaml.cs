/*
 * Code-behind for a resource dictionary; its constructor does no work.
 */
using System.Windows;

namespace Daldarix.UI.Main
{
    public partial class EasyModeHandlers : ResourceDictionary
    {
        public EasyModeHandlers()
        {
        }
    }
}
