/*
 * A display that shows a progress job, hides it, and reports which categories it supports.
 */
namespace Daldarix.Common.Interfaces.Progress
{
    using global::System;

    public delegate void AbortionDelegate();

    public interface IProgressDisplay
    {
        void ShowProgress(ProgressJob progressJob);
        void HideProgress();
        bool SupportsCategory(ProgressCategories progressCategory);
    }
}
