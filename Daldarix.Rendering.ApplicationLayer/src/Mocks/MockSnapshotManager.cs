/*
 * Implements the snapshot manager with members that take no snapshots: every snapshot and refresh
 * method throws NotImplementedException. Its only other behaviour is an attempt to raise the
 * file-name event during construction.
 */
namespace Daldarix.Rendering.ApplicationLayer.Mocks
{
    using System;

    using Daldarix.Rendering.ApplicationLayer.Controllers;

    public class MockSnapshotManager : ISnapshotManager
    {
        #region Events

        public event EventHandler<System.EventArgs> CurrentSnapshotFileNameChanged;

        #endregion Events

        #region Constructors

        public MockSnapshotManager()
        {
            // The delegate is copied to a local before the test, so the null check and the call
            // see the same value. The event is raised with a null sender and null arguments.
            var handler = CurrentSnapshotFileNameChanged;
            if(null != handler)
            {
                handler(null, null);
            }
        }

        #endregion Constructors

        #region Implementation of ISnapshotManager

        public void TakeDrawingSnapshot(string outputFolder)
        {
            throw new NotImplementedException();
        }

        public void TakeRenderSnapshot(string outputFolder)
        {
            throw new NotImplementedException();
        }

        public void RefreshSnapshotFileName()
        {
            throw new System.NotImplementedException();
        }

        public void RefreshSnapshotFileName(string outputFolder)
        {
            throw new NotImplementedException();
        }

        #endregion Implementation of ISnapshotManager
    }
}
