namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// How rendering uses the devices: live (interactive) or in the background; creating one
    /// sets the device view model for it.
    /// </summary>
    public interface IRenderMode
    {
    }
}
