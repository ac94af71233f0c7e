namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    /// <summary>
    /// The document's progress view model, as the main document context provides it.
    /// </summary>
    public interface IProgressViewModel
    {
    }
}
