namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using Daldarix.Exchange.Scene;

    /// <summary>
    /// A unit of work passed to IImportSession.ProcessRequest.
    /// </summary>
    public interface IImportRequest
    {
        /// <summary>
        /// Identifies this request.
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Used for logging purposes
        /// </summary>
        string OperationDescription { get; }
    }
}
