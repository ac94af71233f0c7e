/*
 * Holds a NotificationWindow so a caller can close it later through Close or Dispose. The first
 * Close clears the reference, so later Close calls do nothing, and the _disposed flag makes
 * repeated Dispose calls return early.
 */
using Daldarix.Common.Interfaces.UI;
using System;

namespace Daldarix.Presentation.BasicControls.Notifications
{
  /// <summary>Implementation of <see cref="IPersistentNotificationHandle"/> that can be used to close a <see cref="NotificationWindow"/></summary>
  public class PersistentNotificationHandle : IPersistentNotificationHandle
  {
    private NotificationWindow notificationWindow;

    public PersistentNotificationHandle(NotificationWindow notificationWindow)
    {
      this.notificationWindow = notificationWindow;
    }

    /// <summary>Close the notfiication window</summary>
    public void Close()
    {
      // Null either because the constructor received null or because the window was already
      // closed.
      if (notificationWindow == null)
      {
        return;
      }
      notificationWindow.Close();
      notificationWindow = null;
    }

    #region IDisposable Methods
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    private bool _disposed;
    protected virtual void Dispose(bool disposing)
    {
      if (_disposed) return;
      if (disposing)
      {
        Close();
      }

      _disposed = true;
    }
  }
}
