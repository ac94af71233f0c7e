namespace Daldarix.Common.Interfaces.Import
{
    using Progress;

    /// <summary>
    /// The import pipeline is a communication means to a background thread which is the data store and
    /// services and host platform to retrieve background services such as retrieving and manipulating
    /// a hoops model. These services may be thread relevant or not.
    /// </summary>
    public interface IImportPipeline
    {
        /// <summary>
        /// If true, a session can be created.
        /// </summary>
        bool SessionAvailable { get; }

        /// <summary>
        /// Initiates and builds a session for HOOPS exchange requests.
        /// </summary>
        /// <returns></returns>
        IImportSession InitiateSession();
    }
}
