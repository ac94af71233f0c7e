namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled editor of three numbers (x, y, z); its parts come from its template.
    /// </summary>
    public class LabeledFloat3Control : LabeledControl
    {
    }
}
