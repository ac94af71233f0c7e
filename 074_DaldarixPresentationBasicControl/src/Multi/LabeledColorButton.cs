namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled colour button; its parts come from its template.
    /// </summary>
    public class LabeledColorButton : LabeledControl
    {
    }
}
