/*
 * Imports a mixed queue of asset handles through an import session and returns a map from each
 * handle to its imported object, to the exception its import threw, or to null if its type is not
 * importable. Mesh handles are processed first, in parallel when the acquisition strategy is a
 * ProcessedMeshAcquisitionStrategy with RunInParallel set, and sequentially otherwise. The
 * remaining handles follow one at a time, each under its own progress subtask. ImportAsset builds
 * the request that matches each handle's runtime type and passes it to the session.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.ImportResources;

namespace Daldarix.Common.Import.Asset;

public class AssetImporter : IAssetImporter
{
	private static readonly ILog Log = LogManager.GetLogger();

	/// <summary>
	/// Failures do not escape: each import's exception is stored as that handle's value, so callers
	/// must check value types. Each handle may appear only once, since Dictionary.Add throws on a
	/// repeated key.
	/// </summary>
	public IDictionary<IAssetHandle, object> ImportAssets(ICollection<IAssetHandle> assetRequestQueue, IAssetAcquisitionStrategy acquisitionStrategy, IImportSession importSession, IProgressState progressState)
	{
		Dictionary<IAssetHandle, object> resultDictionary = new Dictionary<IAssetHandle, object>();
		// Sorted by scene node count, largest first, so the most expensive meshes are handed out
		// to workers first.
		List<ImportedMeshHandle> meshHandles = (from m in assetRequestQueue.OfType<ImportedMeshHandle>()
			orderby m.SceneNodeIds.Count descending
			select m).ToList();
		List<IAssetHandle> nonMeshHandles = assetRequestQueue.Where((IAssetHandle asset) => !(asset is ImportedMeshHandle)).ToList();
		using (ProgressTask task = progressState.CreateTask(0.9f, ImportResource.AssetImporter_Processing_geometry_ProgressState))
		{
			// The property pattern matches only when the strategy has this type and RunInParallel
			// is true; every other strategy takes the sequential branch.
			if (acquisitionStrategy is ProcessedMeshAcquisitionStrategy { RunInParallel: not false })
			{
				Log.Debug("Requesting geometry (parallel)...");
				// Each worker reports into its own throwaway progress job, and the shared task
				// advances only in the finally block below.
				DummyProgressManager managerParallel = new DummyProgressManager();
				// Progress is weighted by scene nodes, not by mesh count: with meshes of 3 and 1
				// nodes, finishing the 3-node mesh sets progress to 3/4 = 0.75.
				int numWorkItemsTotal = meshHandles.Sum((ImportedMeshHandle m) => m.SceneNodeIds.Count);
				int numWorkItemsDone = 0;
				Parallel.ForEach(Partitioner.Create(meshHandles), delegate(ImportedMeshHandle meshAssetHandle)
				{
					using (IProgressState state = managerParallel.CreateJob(ImportResource.AssetImporter_Parallel_geometry_worker_ProgressState))
					{
						try
						{
							object value = ImportAsset(meshAssetHandle, acquisitionStrategy, importSession, state);
							// The dictionary is not thread-safe, so every write from a worker,
							// success or failure, takes this lock.
							lock (resultDictionary)
							{
								resultDictionary.Add(meshAssetHandle, value);
							}
						}
						catch (Exception exception)
						{
							lock (resultDictionary)
							{
								resultDictionary.Add(meshAssetHandle, exception);
							}
						}
						finally
						{
							// The counter and the SetProgress call are updated together under one
							// lock, so reported progress never goes backwards between workers.
							lock (task)
							{
								numWorkItemsDone += meshAssetHandle.SceneNodeIds.Count;
								task.SetProgress((float)numWorkItemsDone / (float)numWorkItemsTotal);
							}
						}
					}
				});
			}
			else
			{
				Log.Debug("Requesting geometry (non-parallel)...");
				foreach (ImportedMeshHandle meshHandle in meshHandles)
				{
					try
					{
						// In the sequential path the caller's progress state is passed straight
						// through rather than a per-mesh job.
						resultDictionary.Add(meshHandle, ImportAsset(meshHandle, acquisitionStrategy, importSession, progressState));
					}
					catch (Exception exception)
					{
						resultDictionary.Add(meshHandle, exception);
					}
				}
			}
			Log.Debug("Finished processing geometry.");
		}
		using (ProgressTask progressTask = progressState.CreateTask(1f, ImportResource.AssetImporter_Importing_assets_ProgressState))
		{
			int assetIndex = 0;
			foreach (IAssetHandle assetHandle in nonMeshHandles)
			{
				// Opens a subtask numbered from 1 to the number of non-mesh handles, closed again
				// when the asset finishes.
				using (progressState.CreateTask(++assetIndex, nonMeshHandles.Count))
				{
					try
					{
						if (IsAssetImportable(assetHandle))
						{
							resultDictionary.Add(assetHandle, ImportAsset(assetHandle, acquisitionStrategy, importSession, progressState));
						}
						else
						{
							// Unsupported handle types get a null entry instead of reaching
							// ImportAsset, which would throw for them.
							resultDictionary.Add(assetHandle, null);
						}
					}
					catch (Exception exception)
					{
						resultDictionary.Add(assetHandle, exception);
					}
				}
			}
		}
		return resultDictionary;
	}

	private bool IsAssetImportable(IAssetHandle assetHandle)
	{
		if (assetHandle is UriImageHandle)
		{
			return true;
		}
		if (assetHandle is ImportedMeshHandle)
		{
			return true;
		}
		if (assetHandle is BakedAnimationHandle)
		{
			return true;
		}
		return false;
	}

	private object ImportAsset(IAssetHandle assetHandle, IAssetAcquisitionStrategy acquisitionStrategy, IImportSession importSession, IProgressState progressState)
	{
		if (assetHandle is UriImageHandle)
		{
			UriImageHandle uriImageHandle = (UriImageHandle)assetHandle;
			return importSession.ProcessRequest(new ImportRequestImage
			{
				Uri = uriImageHandle.Uri
			}, progressState);
		}
		if (assetHandle is ImportedMeshHandle)
		{
			// These flags stay false unless the strategy is a ProcessedMeshAcquisitionStrategy,
			// and the same values are forwarded into the request.
			bool useCachedNURBS = false;
			bool runInParallel = false;
			if (acquisitionStrategy is ProcessedMeshAcquisitionStrategy processedMeshAcquisitionStrategy)
			{
				useCachedNURBS = processedMeshAcquisitionStrategy.UseCachedNURBS;
				runInParallel = processedMeshAcquisitionStrategy.RunInParallel;
			}
			ImportedMeshHandle importedMeshHandle = (ImportedMeshHandle)assetHandle;
			ImportDataProcessorSettings importDataProcessorSettings = importedMeshHandle.ImportDataProcessorSettings;
			return importSession.ProcessRequest(new ImportRequestProcessedMesh
			{
				ImportDataProcessorSettings = importDataProcessorSettings,
				MaterialGroupName = importedMeshHandle.MaterialName,
				Portion = importedMeshHandle.Portion,
				SceneNodeIds = importedMeshHandle.SceneNodeIds,
				UseCachedNURBS = useCachedNURBS,
				IsRunningInParallel = runInParallel
			}, progressState);
		}
		if (assetHandle is BakedAnimationHandle)
		{
			BakedAnimationHandle bakedAnimationHandle = (BakedAnimationHandle)assetHandle;
			return importSession.ProcessRequest(new ImportRequestBakedAnimation
			{
				AnimationSetName = bakedAnimationHandle.AnimationSetName,
				SceneNodeId = bakedAnimationHandle.SceneNodeId
			}, progressState);
		}
		// Reached only for handle types that IsAssetImportable rejects; the non-mesh loop screens
		// these out beforehand.
		throw new ApplicationException("Asset not importable");
	}
}
