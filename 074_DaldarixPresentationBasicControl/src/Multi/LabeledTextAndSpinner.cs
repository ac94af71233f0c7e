namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled number box with a spinner; its parts come from its template.
    /// </summary>
    public class LabeledTextAndSpinner : LabeledControl
    {
    }
}
