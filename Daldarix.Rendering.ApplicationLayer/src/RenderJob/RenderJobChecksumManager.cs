/*
 * Keeps a SHA-512 checksum on each render output data model and flags whether the file on disk
 * still matches it, announcing each batch of affected outputs through RecordsAltered. OnBuiltUp
 * has to run before the project's Initialized event, or PrepareRecords never runs. PrepareRecords
 * verifies existing outputs against their stored checksums and hooks the render-job list, each job
 * and each job's output collection; DestroyRecords detaches those hooks at shutdown. Outputs that
 * appear later get a fresh checksum recorded rather than compared. One hash engine is shared by
 * all methods and disposed in OnTearingDown.
 */
using System.Security.Cryptography;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
  public class RenderJobChecksumManager : IBuilderAware
  {
    #region Events

    /// <summary>
    /// Carries ActionType Added, Removed or Updated with the affected outputs; RenderJobChecksumObs
    /// uses it to decide which files to watch.
    /// </summary>
    public event EventHandler<ChecksumRecordsAlteredEventArgs> RecordsAltered;

    #endregion

    #region Constructors

    public RenderJobChecksumManager(IProjectDocument projectDocument, IUndoRedoDataProvider undoRedoDataProvider)
    {
      _undoRedoDataProvider = undoRedoDataProvider;
      _projectDocument = projectDocument;
      _checksumEngine = new SHA512Managed();
    }
    #endregion

    #region IBuilderAware

    public void OnBuiltUp(string id)
    {
      _projectDocument.Initialized += PrepareRecords;
      _projectDocument.ShuttingDown += DestroyRecords;
    }


    public void OnTearingDown()
    {
      _checksumEngine.Dispose();
      _projectDocument.Initialized -= PrepareRecords;
      _projectDocument.ShuttingDown -= DestroyRecords;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Records rather than verifies: the file's current hash becomes the stored checksum, so an
    /// existing file always ends up valid. Non-OutputItemDm models are skipped, and a missing file
    /// marks the item invalid while keeping its old checksum.
    /// </summary>
    private void CreateChecksumRecord(IOutputItemDm outputItemDm)
    {
      if (!(outputItemDm is OutputItemDm dataModel))
        return;

      if (!File.Exists(dataModel.Path))
      {
        dataModel.IsChecksumValid = false;
        return;
      }

      using (var openFile = File.OpenRead(dataModel.Path))
      {
        var hash = _checksumEngine.ComputeHash(openFile);
        // BitConverter gives dash-separated uppercase hex pairs. Removing the dashes leaves 128
        // hex characters for the 64-byte SHA-512 hash, which is the form every comparison in this
        // class expects.
        dataModel.Checksum = BitConverter.ToString(hash).Replace("-", "");
      }

      dataModel.IsChecksumValid = true;
    }
    private void PrepareRecords(object sender, EventArgs e)
    {
      var checksumChangeEvent = new List<IOutputItemDm>();
      foreach (var renderJob in _undoRedoDataProvider.Project.RenderJobs)
      {
        foreach (var outputItemDm in renderJob.RenderOutputDm)
        {
          // The cast throws for outputs that are not OutputItemDm.
          var item = (OutputItemDm)outputItemDm;
          if (!File.Exists(outputItemDm.Path))
          {
            item.IsChecksumValid = false;
          }
          else
          {
            using (var openFile = File.OpenRead(outputItemDm.Path))
            {
              var hash = _checksumEngine.ComputeHash(openFile);
              var checksum = BitConverter.ToString(hash).Replace("-", "");
              // The comparison is ordinal and case-sensitive, so a stored checksum in lowercase
              // hex reads as invalid.
              item.IsChecksumValid = checksum.Equals(outputItemDm.Checksum);
            }
          }
        }

        renderJob.PropertyChanged += RenderJobDmPropertyChanged;
        renderJob.RenderOutputDm.CollectionChanged += RenderItemsCollectionChanged;
        checksumChangeEvent.AddRange(renderJob.RenderOutputDm);
      }

      _undoRedoDataProvider.Project.RenderJobs.CollectionChangedEx += RenderJobsCollectionChanged;
      // Announces every project output as added, so watchers can start on all of them at once.
      RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Added, checksumChangeEvent));
    }

    private void DestroyRecords(object sender, EventArgs e)
    {
      var checksumChangeEvent = new List<IOutputItemDm>();
      foreach (var renderJob in _undoRedoDataProvider.Project.RenderJobs)
      {
        checksumChangeEvent.AddRange(renderJob.RenderOutputDm);
        renderJob.PropertyChanged -= RenderJobDmPropertyChanged;
        renderJob.RenderOutputDm.CollectionChanged -= RenderItemsCollectionChanged;
      }
      _undoRedoDataProvider.Project.RenderJobs.CollectionChangedEx -= RenderJobsCollectionChanged;
      RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Removed, checksumChangeEvent));
    }

    /// <summary>
    /// Only raises the event; the output data models themselves are left unchanged.
    /// </summary>
    private void RemoveChecksumRecord(IRenderJobDm renderJobDm)
    {
      RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Removed, renderJobDm.RenderOutputDm.ToList()));
    }

    #endregion

    #region Main Methods

    /// <summary>
    /// Re-verifies the given outputs against their stored checksums without changing those
    /// checksums. Updated is raised even for an empty list, and the caller's own list is passed as
    /// ChangedItems.
    /// </summary>
    public void AlterRecords(List<IOutputItemDm> changedItems)
    {
      foreach (var outputItemDm in changedItems)
      {
        var item = (OutputItemDm)outputItemDm;
        if (!File.Exists(outputItemDm.Path))
        {
          item.IsChecksumValid = false;
          continue;
        }

        using (var openFile = File.OpenRead(outputItemDm.Path))
        {
          var hash = _checksumEngine.ComputeHash(openFile);
          var checksum = BitConverter.ToString(hash).Replace("-", "");
          item.IsChecksumValid = checksum.Equals(outputItemDm.Checksum);
        }
      }

      RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Updated, changedItems));
    }

    /// <summary>
    /// Tries only files directly inside the directory, not subfolders. Each matching file relocates
    /// the output, and the stored checksum does not change, so the last match in enumeration order
    /// wins.
    /// </summary>
    public void ReEvaluateItem(OutputItemVm outputItemVm, DirectoryInfo proposedDir)
    {
      foreach (var filePath in proposedDir.GetFiles())
      {
        ReEvaluateItem(outputItemVm, filePath.FullName);
      }
    }

    /// <summary>
    /// Relocates the output only when the proposed file's hash equals its stored checksum; on a
    /// mismatch it returns without raising anything. File.OpenRead throws if the path does not
    /// exist.
    /// </summary>
    public void ReEvaluateItem(OutputItemVm outputItemVm, string proposedPath)
    {
      var dataModel = outputItemVm.DataModel;
      using (var openFile = File.OpenRead(proposedPath))
      {
        var hash = _checksumEngine.ComputeHash(openFile);
        var checksum = BitConverter.ToString(hash).Replace("-", "");
        if (!checksum.Equals(dataModel.Checksum))
          return;
      }
      outputItemVm.RelocateFile(proposedPath);
      RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Updated, new List<IOutputItemDm> {dataModel}));
    }
    
    #endregion

    #region Event Handling

    private void RenderJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgsEx e)
    {
      // Only the first element of NewItems or OldItems is handled, and Replace, Move and Reset
      // actions are ignored.
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          var newRenderJobDm = e.NewItems[0] as IRenderJobDm;
          newRenderJobDm.PropertyChanged += RenderJobDmPropertyChanged;
          newRenderJobDm.RenderOutputDm.CollectionChanged += RenderItemsCollectionChanged;
          foreach (var outputItemDm in newRenderJobDm.RenderOutputDm)
          {
            CreateChecksumRecord(outputItemDm);
          }
          RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Added, newRenderJobDm.RenderOutputDm.ToList<IOutputItemDm>()));
          break;

        case NotifyCollectionChangedAction.Remove:
          var oldRenderJobDm = e.OldItems[0] as IRenderJobDm;
          RemoveChecksumRecord(oldRenderJobDm);
          oldRenderJobDm.PropertyChanged -= RenderJobDmPropertyChanged;
          oldRenderJobDm.RenderOutputDm.CollectionChanged -= RenderItemsCollectionChanged;
          break;
      }
    }

    /// <summary>
    /// When a job's whole output collection is swapped, checksums are recorded for all its outputs
    /// and the new collection is subscribed.
    /// </summary>
    private void RenderJobDmPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var dataModel = (IRenderJobDm)sender;
      if (e.PropertyName.Equals(nameof(dataModel.RenderOutputDm)))
      {
        foreach (var outputItemDm in dataModel.RenderOutputDm)
        {
          CreateChecksumRecord(outputItemDm);
        }

        dataModel.RenderOutputDm.CollectionChanged += RenderItemsCollectionChanged;
        RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Added, dataModel.RenderOutputDm.ToList<IOutputItemDm>()));
      }
    }

    private void RenderItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only Add is handled, and only for the first new item; removed outputs are not reported
      // from here.
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          var newOutputDm = (IOutputItemDm)e.NewItems[0];
          CreateChecksumRecord(newOutputDm);
          RecordsAltered?.Invoke(this, new ChecksumRecordsAlteredEventArgs(ActionType.Added, new List<IOutputItemDm>{newOutputDm}));
          break;
      }
      
    }

    #endregion

    #region Attributes

    private readonly IProjectDocument _projectDocument;
    private readonly IUndoRedoDataProvider _undoRedoDataProvider;
    private readonly HashAlgorithm _checksumEngine;

    #endregion
  }

  public class ChecksumRecordsAlteredEventArgs : EventArgs
  {
    public List<IOutputItemDm> ChangedItems { get; }

    public ActionType ActionType { get; }

    public ChecksumRecordsAlteredEventArgs(ActionType actionType, List<IOutputItemDm> changedItems)
    {
      ActionType = actionType;
      ChangedItems = changedItems;
    }
  }
}
