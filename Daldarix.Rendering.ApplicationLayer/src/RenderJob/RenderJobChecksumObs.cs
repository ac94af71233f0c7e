/*
 * Watches render output files on disk and asks RenderJobChecksumManager to re-verify the ones that
 * change. The list of watched outputs follows the manager's RecordsAltered events. After each
 * event, the file watcher is disposed and every watched output whose file exists is registered
 * again. When the watcher reports changes, EvaluateChecksum maps the changed paths to outputs and
 * passes them to AlterRecords. AlterRecords raises an Updated event, which rebuilds the watch
 * before watcher events are turned back on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Microsoft.Practices.ObjectBuilder;
using System.Windows.Threading;
using Daldarix.Common.DataModel.RenderJob;

namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
  public class RenderJobChecksumObs : DispatcherObject, IBuilderAware
  {
    #region constructors

    public RenderJobChecksumObs(IProjectDocument projectDocument, RenderJobChecksumManager renderJobChecksumManager)
    {
      _projectDocument = projectDocument;
      _renderJobChecksumManager = renderJobChecksumManager;
      _fileWatcher = new FileWatcher();
      _watchedItems = new List<IOutputItemDm>();
      _fileWatcher.SetAction(EvaluateChecksum);
    }

    #endregion

    #region IBuilderAware

    public void OnBuiltUp(string id)
    {
      _projectDocument.ShuttingDown += ShuttingDown;
      _renderJobChecksumManager.RecordsAltered += RecordsAltered;
    }


    public void OnTearingDown()
    {
      _fileWatcher.Dispose();
      _projectDocument.ShuttingDown -= ShuttingDown;
      _renderJobChecksumManager.RecordsAltered -= RecordsAltered;
    }
    #endregion

    #region Event Handling

    private void ShuttingDown(object sender, EventArgs e)
    {
      _fileWatcher.Dispose();
    }

    /// <summary>
    /// Updated events leave the list unchanged but still restart the watch. Removed drops one
    /// occurrence of each listed item.
    /// </summary>
    private void RecordsAltered(object sender, ChecksumRecordsAlteredEventArgs e)
    {
      _fileWatcher.Dispose();
      switch (e.ActionType)
      {
        case ActionType.Added:
          _watchedItems.AddRange(e.ChangedItems);
          break;

        case ActionType.Removed:
          foreach (var changedItem in e.ChangedItems)
          {
            _watchedItems.Remove(changedItem);
          }
          break;
      }

      foreach (var watchedItem in _watchedItems)
      {
        BeginWatchingJob(watchedItem);
      }
    }

    #endregion

    #region private Methods

    private void BeginWatchingJob(IOutputItemDm outputItemDm)
    {
      if (File.Exists(outputItemDm.Path))
        _fileWatcher.Watch(outputItemDm.Path);
    }

    /// <summary>
    /// Changed paths are matched against each output's FullName with a case-sensitive comparison,
    /// and one path can match several outputs. AlterRecords is called even when nothing matched.
    /// </summary>
    private void EvaluateChecksum()
    {
      var changedItems = new List<IOutputItemDm>();
      foreach (var filePath in _fileWatcher.PopChangedFiles())
      {
        foreach (var watchedItem in _watchedItems)
        {
          if (((OutputItemDm) watchedItem).FullName.Equals(filePath))
            changedItems.Add(watchedItem);
        }
      }

      _renderJobChecksumManager.AlterRecords(changedItems);
      _fileWatcher.ReactivateEvents();
    }

    #endregion

    #region Attributes

    private readonly IProjectDocument _projectDocument;
    private readonly RenderJobChecksumManager _renderJobChecksumManager;
    private readonly FileWatcher _fileWatcher;
    private readonly List<IOutputItemDm> _watchedItems;

    #endregion
  }
}
