namespace Daldarix.Common.Interfaces.Image
{
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Progress;

    /// <summary>
    /// Interface for the AVI writing implementation (open or closed source)
    /// </summary>
    public interface IAviWriter
    {
        // Returns a wrapper object.
        object StartBuildingAvi(string aviOutputFile, Int2 resolution, float framesPerSecond, IProgressState progressState);
        /// <summary>
        /// Takes the object returned by StartBuildingAvi as its context, so frames can only be
        /// added after the AVI has been started.
        /// </summary>
        void AddImageSequenceToAvi(object aviContext, string imageSequenceDirectory, string imageSequencePrefix, string extension, int startframe, int endframe, IProgressState progressState);
    }
}
