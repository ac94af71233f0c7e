namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled whole-number box with a slider; its parts come from its template.
    /// </summary>
    public class LabeledIntTextAndSlider : LabeledControl
    {
    }
}
