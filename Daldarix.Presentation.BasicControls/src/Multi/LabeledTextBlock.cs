namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled read-only text (the Content); its parts come from its template.
    /// </summary>
    public class LabeledTextBlock : LabeledControl
    {
    }
}
