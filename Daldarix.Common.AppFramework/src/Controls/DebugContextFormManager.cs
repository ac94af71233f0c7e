/*
 * Keeps at most one DebugContextForm open. A repeat call only brings the existing form to the
 * front and ignores the new rootContext. The Disposed handler clears the field, so a later call
 * creates a fresh form.
 */
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.AppFramework.Controls
{
    public static class DebugContextFormManager
    {
        private static DebugContextForm debugContextForm;

        public static void Show(IHierarchicalContext rootContext)
        {
            if (debugContextForm != null)
            {
                debugContextForm.BringToFront();
                return;
            }
            debugContextForm = new DebugContextForm(rootContext);
            debugContextForm.Disposed += (e, p) => debugContextForm = null;
            debugContextForm.Show();
        }
    }
}
