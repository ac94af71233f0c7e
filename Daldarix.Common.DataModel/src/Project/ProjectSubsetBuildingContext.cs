namespace Daldarix.Common.DataModel.Project
{
	using System.Collections.Generic;
	using System.Linq;
	using DataModels;
	using DataModels.Interfaces;
	using Currents;

	/// <summary>
	/// 	This class provides a mechanism to build all the subsets of a project, including all the indirectly
	/// 	referenced assets.  It does this by cascading down the project tree from a starting point (Configuration, etc).
	/// 	Everything needed for the starting points are added to the appropriate lists and that is the "subset" we want.
	/// </summary>
	public class ProjectSubsetBuildingContext
	{
		///<summary>
		///	This method will add a specified configuration to list of "included" assets for this contex.
		/// </summary>
		///<param name="config">The configuration to add. </param>
		///<param name="projectCurrents">This is needed when sending as context is sent, referenced assets may not be specified explicitly by the calling code. </param>
		public void AddConfiguration(IConfigurationDataModel config, ISimpleCurrents projectCurrents)
		{
			//
			// Add the configuration to the inclusion list.
			//
            if (!IncludedConfigurations.Contains(config))
				IncludedConfigurations.Add(config);

			//
			// Add the ModelSet to the inclusion list if there is one.
			//
			if (config.ModelSetDataModel != null && config.ConfigureModelSet)
			{
                // Each model set is processed only the first time it is seen, so its animation set
                // and cameras are collected once even when several configurations share it.
                if (!IncludedModelSets.Contains(config.ModelSetDataModel))
				{
                    IncludedModelSets.Add(config.ModelSetDataModel);

					// The current animation set may be null; the check below tests for null before
					// the set is walked.
					IAnimationSetDataModel animSet = config.ModelSetDataModel.GetCurrentAnimationSet();

                    if (!IncludedAnimationSets.Contains(animSet) && animSet != null)
					{
                        IncludedAnimationSets.Add(animSet);

						// Cameras used by camera-sequence keyframes at any depth are included too,
						// since the animation needs them even when no configuration names them
						// directly.
						foreach(ICameraSequenceAnimationDataModel csam in animSet.GetAllAnimationsRecursive().OfType<ICameraSequenceAnimationDataModel>())
						{
							foreach (ICameraDataModel cam in csam.Keyframes.Select(k => k.Camera))
							{
								if (!IncludedCameras.Contains(cam))
									IncludedCameras.Add(cam);
							}
						}
					}
				}
			}

			//
			//	Add the Scene to the inclusion list if there is one.
			//
			if (config.SceneDataModel != null && config.ConfigureScene)
			{
                if (!IncludedScenes.Contains(config.SceneDataModel))
                    IncludedScenes.Add(config.SceneDataModel);
			}

			//
			// Add the Background to the inclusion list if there is one.
			//
			if (config.ConfigureBackground)
			{
				// A configuration that configures its background but names none falls back to the
				// project's current background, so projectCurrents must be supplied whenever
				// ConfigureBackground is set.
				IBackgroundDataModel background;
				if (config.BackgroundDataModel != null)
				{
					background = config.BackgroundDataModel;
				}
				else
				{
					background = projectCurrents.CurrentBackground;
				}
                // If both the configuration and projectCurrents give no background, null is added
                // to the list.
                if (!IncludedBackgrounds.Contains(background))
                    IncludedBackgrounds.Add(background);
			}

			//
			// Add the ForegroundPlate to the inclusion list if there is one.
			//
			if (config.ForegroundPlateDataModel != null && config.ConfigureForegroundPlate)
			{
                if (!IncludedForegroundPlates.Contains(config.ForegroundPlateDataModel))
                    IncludedForegroundPlates.Add(config.ForegroundPlateDataModel);
			}

			//
			// Add the BackgroundPlate to the inclusion list if there is one.
			//
			if (config.BackgroundPlateDataModel != null && config.ConfigureBackgroundPlate)
			{
                if (!IncludedBackgroundPlates.Contains(config.BackgroundPlateDataModel))
                    IncludedBackgroundPlates.Add(config.BackgroundPlateDataModel);
			}

			//
			// Add the Camera to the inclusion list if there is one.
			//
			if (config.CameraDataModel != null && config.ConfigureCamera)
			{
                if (!IncludedCameras.Contains(config.CameraDataModel))
                    IncludedCameras.Add(config.CameraDataModel);
			}
		}

		///<summary>
		///	This method will add a specified ModelSet to list of "included" assets for this context.
		/// </summary>
		///<param name="modelSet">The ModelSet to add. </param>
		public void AddModelSet(IModelSetDataModel modelSet)
		{
			//
			// If we need to, add this ModelSet to the list.
			//
            if (!IncludedModelSets.Contains(modelSet))
			{
                // Same cascade as AddConfiguration: the animation set and the cameras from its
                // camera-sequence keyframes are pulled in only on the first add.
                IncludedModelSets.Add(modelSet);

				IAnimationSetDataModel animSet = modelSet.GetCurrentAnimationSet();

                // The Contains check runs before the null check, so a null animation set is
                // searched for but never added.
                if (!IncludedAnimationSets.Contains(animSet) && animSet != null)
				{
                    IncludedAnimationSets.Add(animSet);

					foreach(ICameraSequenceAnimationDataModel csam in animSet.GetAllAnimationsRecursive().OfType<ICameraSequenceAnimationDataModel>())
					{
						foreach (ICameraDataModel cam in csam.Keyframes.Select(k => k.Camera))
						{
							if (!IncludedCameras.Contains(cam))
								IncludedCameras.Add(cam);
						}
					}
				}
			}
		}

		/// <summary>
		/// 	Determines which materials need to be included in a build of subset.
		/// 	Materials can be explicitly added to ModelSets, or they might be applied
		/// 	to a part used in a Configuration.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <returns>The distinct materials to include.</returns>
		public IEnumerable<IInventoryMaterialDataModel> DetermineMaterialsToInclude(IProjectDataModel project)
		{
			// Materials from both sources are gathered lazily and de-duplicated only at the end,
			// so the same material may appear many times before Distinct.
			IEnumerable<IInventoryMaterialDataModel> inventoryMats = new List<IInventoryMaterialDataModel>();

			//
			// Look at our ModelSets for explicitly applied Materials
			//
			foreach (IModelSetDataModel set in IncludedModelSets)
			{
				// Picks up every inventory material found anywhere in the model set's traversal,
				// not only its direct children.
				IEnumerable<IInventoryMaterialDataModel> tempInventoryMats = from node in
																			 set.Traverse()
																			 where node is IInventoryMaterialDataModel
																			 select (IInventoryMaterialDataModel)node;

				inventoryMats = inventoryMats.Concat(tempInventoryMats);
			}

			//
			// Look at our Configurations to get the materials on the parts
			//
			foreach (IConfigurationDataModel configDm in IncludedConfigurations)
			{
				foreach (ConfigurationDataModelPartRecord partRecord in configDm.PartRecords)
				{
					if (partRecord.PartMaterial != null)
					{
						// A part record with no material adds nothing; a material is included only
						// when one is set.
						inventoryMats = inventoryMats.Concat(new IInventoryMaterialDataModel[] { partRecord.PartMaterial });
					}
				}
			}

			// Duplicates are removed by Guid, so two distinct objects sharing a Guid count as one
			// material and the first one met is kept.
			return inventoryMats.Distinct(new DataModel.Base.DataModelGuidEqualityComparer<IInventoryMaterialDataModel>());
		}

		/// <summary>
		///	The list of <see cref="IConfigurationDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<IConfigurationDataModel> IncludedConfigurations
		{
			get;
		} = new List<IConfigurationDataModel>();

		/// <summary>
		///	The list of <see cref="IModelSetDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<IModelSetDataModel> IncludedModelSets
		{
			get;
		} = new List<IModelSetDataModel>();

		/// <summary>
		///	The list of <see cref="IAnimationSetDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<IAnimationSetDataModel> IncludedAnimationSets
		{
			get;
		} = new List<IAnimationSetDataModel>();

		/// <summary>
		///	The list of <see cref="ISceneDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<ISceneDataModel> IncludedScenes
		{
			get;
		} = new List<ISceneDataModel>();

		/// <summary>
		///	The list of <see cref="IBackgroundDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<IBackgroundDataModel> IncludedBackgrounds
		{
			get;
		} = new List<IBackgroundDataModel>();

		/// <summary>
		///	The list of <see cref="IForegroundPlateDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<IForegroundPlateDataModel> IncludedForegroundPlates
		{
			get;
		} = new List<IForegroundPlateDataModel>();

		/// <summary>
		///	The list of <see cref="IBackgroundPlateDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<IBackgroundPlateDataModel> IncludedBackgroundPlates
		{
			get;
		} = new List<IBackgroundPlateDataModel>();

		/// <summary>
		///	The list of <see cref="ICameraDataModel"/>s which were referenced in 
		///	the given project, and need to be included in the project subset.
		/// </summary>
		public List<ICameraDataModel> IncludedCameras
		{
			get;
		} = new List<ICameraDataModel>();
	}
}
