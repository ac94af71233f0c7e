namespace Daldarix.Common.Interfaces.Offline
{
    /// <summary>
    /// How the frames of an AVI are encoded; handed to the AVI writer when the file is created.
    /// </summary>
    public class AviEncodingOptions
    {
    }
}
