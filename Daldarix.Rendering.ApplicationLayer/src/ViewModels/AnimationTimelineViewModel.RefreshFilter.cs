namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class AnimationTimelineViewModel
    {
        /// <summary>
        /// Runs the timeline's filters over its rows again.
        /// </summary>
        private void RefreshFilter()
        {
            CurrentAnimationsView.Filter = _internalFilter.FilterFunction;
        }
    }
}
