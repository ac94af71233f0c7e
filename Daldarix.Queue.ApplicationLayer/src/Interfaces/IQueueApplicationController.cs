namespace Daldarix.Queue.ApplicationLayer.Interfaces
{
    /// <summary>
    /// What the queue window's handlers ask of the queue application.
    /// </summary>
    public interface IQueueApplicationController
    {
        /// <summary>
        /// Sends a project package to the local queue.
        /// </summary>
        void AddProjectFileToQueue(string filename);
    }
}
