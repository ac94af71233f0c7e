using Daldarix.Common.Base.Events;
using Daldarix.Exchange._3DExperience;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Tracks unsaved edits against the collaboration server and hands server scripts to listeners
    /// through DispatchScript.
    /// </summary>
    public class MySessionController
    {
        #region Fields
        /// <summary>
        /// The connector plugin to use.
        /// </summary>
        private readonly IPowerByConnectorPlugin _iec;

        /// <summary>
        /// A counter to know how many modification needs to be saved.
        /// </summary>
        private int _modificationsSinceSaveToServer;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MySessionController"/> class.
        /// </summary>
        /// <param name="iec">The IEC bridge.</param>
        public MySessionController(IPowerByConnectorPlugin iec)
        {
            _iec = iec;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Return true if the document have been modified since it has been saved on the my session server.
        /// </summary>
        public bool IsModified
        {
            get { return _modificationsSinceSaveToServer > 0; }
        }
        #endregion

        private static readonly object _padlock = new object();

        #region Events
        /// <summary>
        /// Raised when the controller need to run script.
        /// </summary>
        public event EventHandler<RelayedMessageEventArgs> DispatchScript;

        /// <summary>
        /// Raised when the document has been modified, and need to be saved.
        /// </summary>
        public event EventHandler DocumentModified;
        #endregion

        #region Public Methods
        /// <summary>
        /// Save the scene on the server.
        /// </summary>
        /// <param name="filePath">The file to save (if any).</param>
        public void SendContentToMySession(string filePath, List<string> dependentFilePaths)
        {
            // The counter is cleared before flushing and building the send script, so edits made
            // after this point count as new changes.
            ResetModifications();

            FlushSessionObjects();

            bool   hasSessionObjects;
            string script = _iec.GetSendContentToMySessionScript(filePath, dependentFilePaths, out hasSessionObjects);

            DispatchScript?.Invoke(this, new RelayedMessageEventArgs(new[] { script }));

            // If we have objects send to server, we have to force the app to flush them
            if (hasSessionObjects)
                _modificationsSinceSaveToServer = int.MaxValue / 2;
        }

        /// <summary>
        /// Update the current session.
        /// </summary>
        public void UpdateMySession(string filePath, List<string> dependentFilePaths, bool updateFromServer, bool updateChildren = false)
        {
            List<string> scripts;
            // Pending objects are flushed without clearing the dictionary only when the session
            // script call returns true. The scripts are dispatched either way.
            if (_iec.GetUpdateMySessionScript(filePath, dependentFilePaths, updateFromServer, updateChildren, out scripts))
                FlushSessionObjects(false);

            DispatchScript?.Invoke(this, new RelayedMessageEventArgs(scripts.ToArray()));
        }

        /// <summary>
        /// Flush objects that must be sent to the server.
        /// </summary>
        public void FlushSessionObjects(bool clearDictionary = true)
        {
            // With no plugin or no connection, nothing is dispatched.
            if (_iec == null || _iec.IsConnected() == false)
                return;

            DispatchScript?.Invoke(this, new RelayedMessageEventArgs(new[] {_iec.GetFlushSessionObjectsScript(clearDictionary)}));
        }

        /// <summary>
        /// Reset the current modification counter.
        /// </summary>
        public void ResetModifications()
        {
            _modificationsSinceSaveToServer = 0;
        }

        /// <summary>
        /// Called when a command is done (to increment the modification counter).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public void CommandDone(object sender, EventArgs e)
        {
            // DocumentModified fires only on the change from 0 to 1, not on every command.
            if (++_modificationsSinceSaveToServer == 1 && _modificationsSinceSaveToServer - 1 == 0)
                DocumentModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a command have been undone.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public void CommandUndone(object sender, EventArgs e)
        {
            // Fires on the change from 1 back to 0, so listeners learn the document matches the
            // server again. Undoing below zero leaves the counter negative and raises nothing.
            if (--_modificationsSinceSaveToServer == 0 && _modificationsSinceSaveToServer + 1 == 1)
                DocumentModified?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
