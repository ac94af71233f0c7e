/*
 * Immutable payload for a platform save: the constructor copies its seven arguments into get-only
 * properties of the same names, so handlers can read them but cannot reassign them after the event
 * is raised.
 */
using System;

namespace PowerByConnector
{
    /// <summary>
    /// Carries the data of a document that is saved to the platform.
    /// </summary>
    public class PlatformProjectDocumentEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments map one to one, in order, onto the properties below; the DependentFilePhIDs
        /// array is stored as passed, not copied.
        /// </summary>
        public PlatformProjectDocumentEventArgs(string fileName, string directory, string revisionComment, bool releaseReservationAfterSave, string[] dependentFilePhIDs, bool fileAlreadyInServer, bool newRevision)
        {
            FileName = fileName;
            Directory = directory;
            RevisionComment = revisionComment;
            ReleaseReservationAfterSave = releaseReservationAfterSave;
            DependentFilePhIDs = dependentFilePhIDs;
            FileAlreadyInServer = fileAlreadyInServer;
            NewRevision = newRevision;
        }

        #region Public Props

        public string FileName { get; }
        public string Directory { get; }

        public string RevisionComment { get; }
        public bool ReleaseReservationAfterSave { get; }

        public string[] DependentFilePhIDs { get; }

        public bool FileAlreadyInServer { get; }
        public bool NewRevision { get; }

        #endregion
    }
}
