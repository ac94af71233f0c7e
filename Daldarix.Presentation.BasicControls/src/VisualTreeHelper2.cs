using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Depth-first walk over a visual and its descendants.
    /// </summary>
    public static class VisualTreeHelper2
    {
        /// <summary>
        /// Calls enumeratorCallback for every visual, the reference first. A filter that refuses a
        /// visual skips it and its subtree; the walk ends as soon as the callback returns Stop.
        /// </summary>
        public static void EnumerateTree(Visual reference, HitTestFilterCallback filterCallback,
            EnumerateTreeResultCallback enumeratorCallback, object misc)
        {
            Enumerate(reference, filterCallback, enumeratorCallback, misc);
        }

        private static bool Enumerate(Visual visual, HitTestFilterCallback filterCallback,
            EnumerateTreeResultCallback enumeratorCallback, object misc)
        {
            if (visual == null)
            {
                return true;
            }
            var filter = filterCallback?.Invoke(visual) ?? HitTestFilterBehavior.Continue;
            if (filter == HitTestFilterBehavior.Stop)
            {
                return false;
            }
            bool doSelf = filter == HitTestFilterBehavior.Continue || filter == HitTestFilterBehavior.ContinueSkipChildren;
            bool doChildren = filter == HitTestFilterBehavior.Continue || filter == HitTestFilterBehavior.ContinueSkipSelf;
            if (doSelf && enumeratorCallback(visual, misc) == HitTestResultBehavior.Stop)
            {
                return false;
            }
            for (int i = 0; doChildren && i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                if (!Enumerate(VisualTreeHelper.GetChild(visual, i) as Visual, filterCallback, enumeratorCallback, misc))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
