/*
 * Settings for drawing an animation: thickness, pulse rate, segment time and whether segment
 * orientation is shown; IKeyframedAnimationDataModel extends it.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    public interface IAnimationVisualizable
    {
        float VisualizationThickness { get; }
        float VisualizationPulseRate { get; }
        float VisualizationSegmentTime { get; }
        bool VisualizationDisplaySegmentOrientation { get; }
    }
}
