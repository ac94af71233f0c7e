namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Integer box for an animation time of LabeledAnimationTimeRange.
    /// </summary>
    public class AnimationTimeTextBox : IntNumericTextBox
    {
    }
}
