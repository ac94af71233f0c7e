namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// The main library view model, as the main document context provides it.
    /// </summary>
    public interface IMainLibraryViewModel
    {
    }
}
