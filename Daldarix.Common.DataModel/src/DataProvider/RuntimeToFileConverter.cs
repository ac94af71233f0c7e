/*
 * Turns the in-memory project data model into a ProjectSubtree of file nodes. Convert walks the
 * project top-down in a fixed order: inventory textures, parts and materials, then render jobs,
 * worlds with their scenes and model sets, and finally configurations. Each ConvertXxx routine
 * copies the fields of one data model into a new node and, for most types, registers that node in
 * the static guid table. A later request for the same guid then returns the same node instead of
 * building a second one, so references resolve to guids of nodes that exist once. The table is
 * emptied when Convert ends, even after an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Cloud.Common;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Project.Animation;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Types;
using Daldarix.LocalizationResources.ToolbarResources;

namespace Daldarix.Common.DataModel.DataProvider
{
	/// <summary>
	/// Holds only the source project; all node identity for a run lives in the static guid table,
	/// which every instance and the static helpers share.
	/// </summary>
	public class RuntimeToFileConverter
	{
		#region Data Members

		/// <summary>
		/// Local reference to a project structure, but from the In-Memory Data Model.
		/// </summary>
		private readonly IProjectDataModel _projectDataModel;

		/// <summary>
		/// Maps the guids of the data models to the file nodes created for them, so that a data model referenced
		/// from several places is converted only once and all references use the same node.
		/// </summary>
		private static readonly Dictionary<Guid, BaseNode> filetimeGuidTable = new Dictionary<Guid, BaseNode>();

		#endregion

		#region Constructors

		/// <summary>
		/// The data model is stored as given; nothing is converted until Convert is called, and
		/// Convert reads it again on every call.
		/// </summary>
		public RuntimeToFileConverter(IProjectDataModel projectDataModel) { _projectDataModel = projectDataModel; }

		#endregion

		#region Operators

		/// <summary>
		/// Builds the whole subtree in one pass and returns it. Order matters: textures are
		/// converted before parts and materials, and worlds before their contents, so that later
		/// look-ups in the guid table find nodes created earlier and reuse them rather than
		/// building duplicates. An exception from any converter propagates to the caller, but the
		/// finally block still clears the table.
		/// </summary>
		public ProjectSubtree Convert() {
			// The try exists only so that the finally block runs; exceptions are not caught here.
			try {
			// The project node is created first and is the root of the subtree;
			// ConvertProjectDataModel adds its guid to the table without checking, which relies on
			// the table having been cleared by the previous run.
			var projectNode = ConvertProjectDataModel(_projectDataModel);
			var projectSubtree = new ProjectSubtree(projectNode);

			// The inventory node is the parent of all textures, parts, materials and render jobs
			// added below.
			var inventoryNode = ConvertInventoryDataModel(_projectDataModel.Inventory);
			projectSubtree.AddChild(projectNode, inventoryNode);

			// Convert Textures Before Parts
			foreach (var texture in _projectDataModel.Inventory.Textures) {
				// Converting inventory textures first puts them in the table, so material maps,
				// decals, backgrounds and baked maps that point at the same texture get this node
				// back.
				projectSubtree.AddChild(inventoryNode, ConvertTextureDataModel(texture));
			}

			// Parts are attached under the inventory here; part variants in model sets later look
			// these up by guid through ConvertPartDataModel.
			foreach (var part in _projectDataModel.Inventory.Parts) {
				projectSubtree.AddChild(inventoryNode, ConvertPartDataModel(part));
			}

			// Convert Textures Before Materials
			foreach (var material in _projectDataModel.Inventory.Materials) {
				// The material node is registered in the table before its maps are resolved, so
				// the seven map look-ups below cannot create a second node for the material.
				var materialNode = ConvertMaterialDataModel(material);

				// Each map is resolved through ConvertTextureDataModel; a null map returns null
				// and leaves the guid on the node unchanged. A map texture that is not in the
				// inventory list still gets a node in the table and its guid is written here, but
				// that node is not attached to the subtree by this loop.
				var anisoTexturenode = ConvertTextureDataModel(material.AnisotropicMap);
				if (anisoTexturenode != null) materialNode.AnisotropicMapGuid = anisoTexturenode.Guid;

				var bumpTexturenode = ConvertTextureDataModel(material.BumpMap);
				if (bumpTexturenode != null) materialNode.BumpMapGuid = bumpTexturenode.Guid;

				var diffuseTexturenode = ConvertTextureDataModel(material.DiffuseMap);
				if (diffuseTexturenode != null) materialNode.DiffuseMapGuid = diffuseTexturenode.Guid;

				var specularTexturenode = ConvertTextureDataModel(material.SpecularMap);
				if (specularTexturenode != null) materialNode.SpecularMapGuid = specularTexturenode.Guid;

				var metallicTexturenode = ConvertTextureDataModel(material.MetallicMap);
				if (metallicTexturenode != null) materialNode.MetallicMapGuid = metallicTexturenode.Guid;

				var roughnessTexturenode = ConvertTextureDataModel(material.RoughnessMap);
				if (roughnessTexturenode != null) materialNode.RoughnessMapGuid = roughnessTexturenode.Guid;

				var transparencyTexturenode = ConvertTextureDataModel(material.TransparencyMap);
				if (transparencyTexturenode != null) materialNode.TransparencyMapGuid = transparencyTexturenode.Guid;

				// The node is attached only after all map guids are set on it.
				projectSubtree.AddChild(inventoryNode, materialNode);
			}

			// Convert Render Jobs
			foreach (var renderJobDm in _projectDataModel.RenderJobs) {
				// Render jobs are not cached in the guid table, so each entry in RenderJobs yields
				// its own node under the inventory.
				projectSubtree.AddChild(inventoryNode, ConvertRenderJobDataModel(renderJobDm));
			}

			// Convert Worlds Before Models
			foreach (var worldDataModel in _projectDataModel.Worlds) {
				// Worlds hang directly under the project node; each world's animation sets,
				// cameras, scenes and model sets are attached beneath it.
				var worldNode = ConvertWorldDataModel(worldDataModel);
				projectSubtree.AddChild(projectNode, worldNode);

				// Convert Animation Sets
				foreach (var animationSetNode in ConvertAnimationSets(worldDataModel)) {
					// Animation sets are attached with the node's own AddChild rather than through
					// the subtree, and their nodes are built fresh without the guid table.
					worldNode.AddChild(animationSetNode);
				}

				// Convert Cameras
				foreach (var cameraDataModel in worldDataModel.Cameras) {
					// Cameras are attached before scenes, so a camera node already exists when
					// later parts of the world refer to it by guid.
					var camera = ConvertCameraDataModel(cameraDataModel);
					projectSubtree.AddChild(worldNode, camera);
				}

				// Convert Scenes
				foreach (var sceneDataModel in worldDataModel.Scenes) {
					// Each scene becomes a child of its world and the parent of its light sets,
					// backgrounds and background plates.
					var scene = ConvertSceneDataModel(sceneDataModel);
					projectSubtree.AddChild(worldNode, scene);

					// Convert Light Sets
					foreach (var lightSetDataModel in sceneDataModel.LightSets) {
						// Light sets nest under the scene and lights under their light set, giving
						// a three-level hierarchy for lighting.
						var lightSetNode = ConvertLightSetDataModel(lightSetDataModel);
						projectSubtree.AddChild(scene, lightSetNode);

						// Convert Lights
						foreach (var lightDataModel in lightSetDataModel.Lights) {
							var lightNode = ConvertLightDataModel(lightDataModel);
							projectSubtree.AddChild(lightSetNode, lightNode);
						}
					}

					// Convert Backgrounds
					foreach (var bkgndDataModel in sceneDataModel.Backgrounds) {
						// The background node's texture guid is set only when the background has a
						// texture; otherwise TextureNodeGuid keeps whatever the node was created
						// with.
						var bkgndNode = ConvertBackgroundDataModel(bkgndDataModel);

						// Convert Textures
						var bkgndtexture =
							ConvertTextureDataModel(bkgndDataModel.Texture);
						if (bkgndtexture != null) bkgndNode.TextureNodeGuid = bkgndtexture.Guid;

						// Linked textures that convert to null are dropped before their guids are
						// collected. For example three linked entries with one null yield a list
						// of two guids, in the original order.
						bkgndNode.HdrlsReferencedTextures = new GuidList(
							bkgndDataModel.HdrlsLinkedTextures
								.Select(ConvertTextureDataModel)
								.Where(x => x != null)
								.Select(x => x.Guid));

						projectSubtree.AddChild(scene, bkgndNode);
					}

					// Convert Background Plates
					foreach (var platesDataModel in sceneDataModel.BackgroundPlates) {
						// Background plates follow the same pattern as backgrounds: convert the
						// plate, then attach its texture guid if one exists.
						var platesNode = ConvertBackgroundPlateDataModel(platesDataModel);

						// Convert Textures
						var plateTexture =
							ConvertTextureDataModel(platesDataModel.Texture);
						if (plateTexture != null) platesNode.TextureGuid = plateTexture.Guid;
						projectSubtree.AddChild(scene, platesNode);
					}
				}

				// Convert Model Sets
				foreach (var modelSetDataModel in worldDataModel.ModelSets) {
					// The model set node is attached to the world before its models, patterns,
					// decals and cut planes are added under it.
					var modelSetNode = ConvertModelSetDataModel(modelSetDataModel);
					projectSubtree.AddChild(worldNode, modelSetNode);

					// Models must be processed before patterns, because ProcessPatternInstances
					// only records model guids and relies on those models being converted here.
					ProcessModelInstances(projectSubtree, modelSetDataModel, modelSetNode);
					ProcessPatternInstances(projectSubtree, modelSetDataModel, modelSetNode);

					// Convert Decals
					foreach (var decalDataModel in modelSetDataModel.Decals) {
						// Decals are resolved after the models of the set, so the part variants
						// they reference are normally already in the table and are reused.
						var decalNode = ConvertDecalDataModel(decalDataModel);

						var decalTexture = ConvertTextureDataModel(decalDataModel.Texture);
						if (decalTexture != null) decalNode.TextureGuid = decalTexture.Guid;

						var transparencyTexture =
							ConvertTextureDataModel(decalDataModel.TransparencyTexture);
						if (transparencyTexture != null)
							decalNode.TransparencyTextureGuid = transparencyTexture.Guid;

						// The main part variant and the other variants are looked up through the
						// same cached converter; a variant not yet seen is created here and
						// registered but not attached to a model.
						var partNode = ConvertPartInstanceVariantDataModel(decalDataModel.Part);
						if (partNode != null) decalNode.PartVariantGuid = partNode.Guid;

						// Null conversions are skipped, so OtherPartVariantNodeGuidList holds only
						// guids of nodes that were built.
						foreach (var variant in decalDataModel.OtherPartVariants) {
							var variantNode =
								ConvertPartInstanceVariantDataModel(variant);
							if (variantNode != null)
								decalNode.OtherPartVariantNodeGuidList.Add(variantNode.Guid);
						}

						// The decal's material goes through the full material conversion,
						// including multi-layer and MDL handling, if it was not already converted
						// from the inventory.
						var matNode = ConvertMaterialDataModel(decalDataModel.Material);
						if (matNode != null) decalNode.MaterialGuid = matNode.Guid;

						projectSubtree.AddChild(modelSetNode, decalNode);
					}

					// Convert Cut Planes
					foreach (var cutPlaneDataModel in modelSetDataModel.CutPlanes) {
						// Cut planes are attached under the model set after the decals.
						var cutPlaneNode = ConvertCutPlaneDataModel(cutPlaneDataModel);
						projectSubtree.AddChild(modelSetNode, cutPlaneNode);
					}
				}
			}

			//Convert Configuration
			foreach (var configurationDataModel in _projectDataModel.Configurations) {
				// A configuration whose Name equals the localized base-configuration text is not
				// written out. The comparison is String.Equals on the name, which is
				// case-sensitive and needs Name to be non-null.
				if (!configurationDataModel.Name.Equals(ToolbarResource
					    .PT_Base_Configuration_TextBlock)) {
					var configurationNode =
						ConvertConfigurationDataModel(configurationDataModel);
					projectSubtree.AddChild(projectNode, configurationNode);
				}
			}

			// The subtree is returned before the finally block runs, so the nodes survive but the
			// guid map behind them is cleared.
			return projectSubtree;
			} finally {
				// Clear the filetime to Guid map.
				filetimeGuidTable.Clear();
			}
		}

		/// <summary>
		/// Builds a multi-layer user material from the runtime one. Each layer material is
		/// converted and registered as an inventory material, and only its guid is stored in the
		/// sequence; a null layer becomes Guid.Empty. This calls back into
		/// ConvertMaterialDataModel, which is the routine that called it, so nested multi-layer
		/// materials convert recursively.
		/// </summary>
		private MultiLayerUserMaterial ConvertMultiLayerMaterial(MultiLayerRuntimeMaterial um) {
			var dm = new MultiLayerUserMaterial();
			//Convert From UI material to Data Model Material
			dm.BlendSequence.AddRange(um.BlendSequence);
			// Blend sequence and destination blend lists are copied element by element into the
			// new material's lists, in the same order as the runtime lists.
			dm.DestinationBlend.AddRange(um.DestinationBlend);
			//empty layer is null
			if (um.MaterialSequence != null)
				dm.MaterialSequence.AddRange(um.MaterialSequence.Select(
					(n, i) => ConvertMaterialDataModel(n)?.Guid ?? Guid.Empty));

			// The caller replaces the cloned runtime material on the node with this result.
			return dm;
		}

		/// <summary>
		/// Recursively process the model instance to instantiate a node hierarchy.
		/// </summary>
		/// <param name="result">
		/// The project subtree.
		/// </param>
		/// <param name="modelSetModel">
		/// The in-memory model set.
		/// </param>
		/// <param name="modelSet">
		/// The model set node.
		/// </param>
		private void ProcessModelInstances(
			ProjectSubtree result,
			IModelSetDataModel modelSetModel,
			ModelSetNode modelSet) {
			// Convert Models
			foreach (var modelDataModel in modelSetModel.Models) {
				//see if the model is a patterned model instance and create it accordingly
				ModelInstanceNode model;
				// The patterned check comes first so that patterned instances get their extra
				// fields, such as the untransformed position and source model guid, from the
				// patterned converter.
				if (modelDataModel is IPatternedModelInstanceDm patternModelDataModel) {
					model = ConvertPatternedModelInstanceDm(patternModelDataModel);
				} else {
					model = ConvertModelInstanceDataModel(modelDataModel);
				}

				// The model node is attached before its path points and part variants, which
				// become its children.
				result.AddChild(modelSet, model);

				// Convert Points (for each model)
				if (modelDataModel.PathPoints != null) {
					// PathPoints may be null, unlike Parts, so it is guarded; each point becomes a
					// child of the model.
					foreach (var pointDataModel in modelDataModel.PathPoints) {
						var pointNode = ConvertPhysicsPointDataModel(pointDataModel);
						result.AddChild(model, pointNode);
					}
				}

				// Each part instance becomes a variant node under the model; its inventory part,
				// material and baked maps are stored on the variant as guids.
				foreach (var part in modelDataModel.Parts) {
					var variant = ConvertPartInstanceVariantDataModel(part);
					result.AddChild(model, variant);

					// The inventory part is normally already in the table from the inventory loop
					// in Convert, so this returns the same node and only its guid is recorded.
					var partNode = ConvertPartDataModel(part.InventoryPart);
					if (partNode != null) variant.InventoryPartGuid = partNode.Guid;

					var matNode = ConvertMaterialDataModel(part.Material);
					if (matNode != null) variant.MaterialGuid = matNode.Guid;

					// The five baked maps, AO and SH1 to SH4, are resolved the same way; a missing
					// map leaves that guid on the variant untouched.
					var ao = ConvertTextureDataModel(part.BakedMapAO);
					if (ao != null) variant.BakedMapAO = ao.Guid;

					var sh1 = ConvertTextureDataModel(part.BakedMapSH1);
					if (sh1 != null) variant.BakedMapSH1 = sh1.Guid;

					var sh2 = ConvertTextureDataModel(part.BakedMapSH2);
					if (sh2 != null) variant.BakedMapSH2 = sh2.Guid;

					var sh3 = ConvertTextureDataModel(part.BakedMapSH3);
					if (sh3 != null) variant.BakedMapSH3 = sh3.Guid;

					var sh4 = ConvertTextureDataModel(part.BakedMapSH4);
					if (sh4 != null) variant.BakedMapSH4 = sh4.Guid;
				}
			}
		}

		/// <summary>
		/// Converts each pattern of the set and records the guids of its models. The models are not
		/// converted here; their nodes come from ProcessModelInstances, which Convert calls first.
		/// </summary>
		private void ProcessPatternInstances(
			ProjectSubtree result,
			IModelSetDataModel modelSetModel,
			ModelSetNode modelSet) {
			foreach (var patternInstance in modelSetModel.Patterns) {
				var patternNode = ConvertPatternInstanceDm(patternInstance);
				foreach (var patternedModel in patternInstance.Models) {
					// Only guids are copied, so a pattern model that was not among the set's
					// Models has no node of its own in the result.
					patternNode.ModelNodeGuidList.Add(patternedModel.Guid);
				}

				// Each pattern node is attached to the model set after its model guid list is
				// complete.
				result.AddChild(modelSet, patternNode);
			}
		}
		#endregion

		#region Data Model Conversion Routines
		/// <summary>
		/// Returns null for a null project. The node's guid is added with Add, without the
		/// existence check used by most converters, so calling this twice in one run with the same
		/// guid throws ArgumentException.
		/// </summary>
		internal ProjectNode ConvertProjectDataModel(IProjectDataModel projectDataModel) {
			if (projectDataModel == null) return null;

			var node = new ProjectNode {
				Active = projectDataModel.Active,
				Name = projectDataModel.Name,
				LastExportedHypershotFile =
					projectDataModel.LastExportedHypershotFile,
				Guid = projectDataModel.Guid,
				EnableCausticSampling = projectDataModel.EnableCausticSampling,
				EnableArchitecturalSampling = projectDataModel.EnableArchitecturalSampling,
				EnableRefractBackplate = projectDataModel.EnableRefractBackplate
			};

			filetimeGuidTable.Add(projectDataModel.Guid, node);

			return node;
		}

		/// <summary>
		/// Cached converter: the first call for a guid builds and registers the node, later calls
		/// return the registered one. If the guid is registered under a different node type, the
		/// final "as" cast returns null.
		/// </summary>
		internal WorldNode ConvertWorldDataModel(IWorldDataModel worldDataModel) {
			if (worldDataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(worldDataModel.Guid)) {
				var worldNode = new WorldNode {
					Active = worldDataModel.Active,
					Name = worldDataModel.Name,
					Guid = worldDataModel.Guid
				};

				filetimeGuidTable.Add(worldDataModel.Guid, worldNode);
			}

			// The indexer always finds the key here, because it was either present already or
			// added in the block above.
			return filetimeGuidTable[worldDataModel.Guid] as WorldNode;
		}

		/// <summary>
		/// Copies the configuration flags and turns each referenced data model into its guid, using
		/// Guid.Empty where the reference is null. Part, model and cut-plane records are converted
		/// into record lists of guids plus settings.
		/// </summary>
		internal ConfigurationNode ConvertConfigurationDataModel(IConfigurationDataModel configuration) {
			if (configuration == null) return null;

			if (!filetimeGuidTable.ContainsKey(configuration.Guid)) {
				var node = new ConfigurationNode {
					Active = configuration.Active, Name = configuration.Name,
					Guid = configuration.Guid, Locked = configuration.Locked,
					ConfigureModelSet = configuration.ConfigureModelSet,
					ConfigureBackground = configuration.ConfigureBackground,
					ConfigureBackgroundPlate = configuration.ConfigureBackgroundPlate,
					ConfigureForegroundPlate = configuration.ConfigureForegroundPlate,
					ConfigureScene = configuration.ConfigureScene,
					ConfigureCamera = configuration.ConfigureCamera,
					ModelSetGuid = configuration.ModelSetDataModel?.Guid ?? Guid.Empty,
					SceneGuid = configuration.SceneDataModel?.Guid ?? Guid.Empty,
					CameraGuid =configuration.CameraDataModel?.Guid ?? Guid.Empty,
					BackgroundGuid = configuration.BackgroundDataModel?.Guid ?? Guid.Empty,
					BackgroundPlateGuid = configuration.BackgroundPlateDataModel?.Guid ?? Guid.Empty,
					ForegroundPlateGuid =configuration.ForegroundPlateDataModel?.Guid ?? Guid.Empty
				};
				// When the source record collection is null the node's list is left as created;
				// when it is present a new list is made, even if every record is skipped.
				if (configuration.PartRecords != null) {
					node.PartRecords = new List<ConfigurationPartRecord>();
					foreach (var subrecord in configuration.PartRecords) {
						// Records whose part data model is null are dropped, so the saved list can
						// be shorter than the source.
						if (subrecord.PartDataModel != null) {
							node.PartRecords.Add(new ConfigurationPartRecord() {
								PartGuid = subrecord.PartDataModel
									.Guid,
								DoConfigureMaterial = subrecord.DoConfigureMaterial,
								DoConfigureVisibility = subrecord.DoConfigureVisibility,
								PartVisibleOpacity = subrecord.VisibleOpacity,
								PartVisible = subrecord.Visible,
								ShadowCatcherEnabled = subrecord.ShadowCatcherEnabled,
								ShadowCatcherIntensity =
									subrecord.ShadowCatcherIntensity,
								ShadowCatcherReflection =
									subrecord.ShadowCatcherReflection,
								ShadowCatcherRoughness =
									subrecord.ShadowCatcherRoughness,
								PartMaterial =
									subrecord.PartMaterial?.Guid ?? Guid.Empty
							});
						}
					}
				}

				// Model records follow the same rule: a fresh list when the source exists, and
				// records without a model skipped.
				if (configuration.ModelRecords != null) {
					node.ModelRecords = new List<ConfigurationModelRecord>();
					foreach (var subrecord in configuration.ModelRecords) {
						if (subrecord.ModelDataModel != null) {
							node.ModelRecords.Add(new ConfigurationModelRecord() {
								ModelGuid = subrecord.ModelDataModel
									.Guid,
								ModelVisibleOpacity = subrecord.VisibleOpacity,
								ModelVisible = subrecord.Visible
							});
						}
					}
				}

				// Cut-plane records keep only the cut plane's guid and its Active flag.
				if (configuration.CutPlaneRecords != null) {
					node.CutPlaneRecords = new List<ConfigurationCutPlaneRecord>();
					foreach (var subrecord in configuration.CutPlaneRecords) {
						if (subrecord.CutPlaneDataModel != null) {
							node.CutPlaneRecords.Add(new ConfigurationCutPlaneRecord() {
								CutPlaneGuid = subrecord.CutPlaneDataModel
									.Guid,
								Active = subrecord.Active
							});
						}
					}
				}


				// Registration happens after all record lists are built, so a lookup never sees a
				// half-filled configuration node.
				filetimeGuidTable.Add(configuration.Guid, node);
			}

			return filetimeGuidTable[configuration.Guid] as ConfigurationNode;
		}

		/// <summary>
		/// Not guarded by ContainsKey, unlike the other cached converters; a second inventory with
		/// a guid already in the table makes Add throw. The return goes through the table, which
		/// yields the node just added.
		/// </summary>
		internal InventoryNode ConvertInventoryDataModel(IInventoryDataModel inventoryDataModel) {
			if (inventoryDataModel == null) return null;

			var inventoryNode = new InventoryNode {
				Active = inventoryDataModel.Active,
				Enabled = inventoryDataModel.Enabled,
				Name = inventoryDataModel.Name,
				Guid = inventoryDataModel.Guid
			};

			filetimeGuidTable.Add(inventoryDataModel.Guid, inventoryNode);

			return filetimeGuidTable[inventoryDataModel.Guid] as InventoryNode;
		}

		/// <summary>
		/// Cached converter for inventory parts. The mesh handle is taken with an "as" cast, so an
		/// asset handle of another type yields a null MeshHandle rather than an exception.
		/// </summary>
		internal InventoryPartNode ConvertPartDataModel(IInventoryPartDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var node = new InventoryPartNode {
					Active = dataModel.Active,
					Enabled = dataModel.Enabled,
					Name = dataModel.Name,
					MeshConstructionInfo = dataModel.MeshConstructionInfo,
					MeshHandle = dataModel.AssetHandle as MeshHandle,
					MeshOperations = dataModel.MeshOperations,
					MeshSettings = dataModel.MeshSettings,
					ModelDrawState = dataModel.ModelDrawState,
					Guid = dataModel.Guid
				};

				filetimeGuidTable.Add(dataModel.Guid, node);
			}

			return filetimeGuidTable[dataModel.Guid] as InventoryPartNode;
		}

		/// <summary>
		/// Cached converter for inventory materials; the node is registered only after its
		/// material, animations and textures are filled in.
		/// </summary>
		internal InventoryMaterialNode ConvertMaterialDataModel(IInventoryMaterialDataModel dataModel) {
			if (dataModel == null) return null;

			// The material node has an id derived from a runtime material data model.
			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				// The material stored on the node is the result of Clone, cast to UserMaterial; a
				// null material gives a null Material. The texture operations list is copied into
				// a new List, so adding to the node's list does not change the data model's list
				// object.
				var node = new InventoryMaterialNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					Material = (UserMaterial)dataModel.Material?.Clone(),
					//the deep copy for a generic MDL material may generate an exception, if there is no filename to reconstruct it.
					TextureOperationsList = new List<TextureOperations>(
						dataModel.TextureOperationsList),
					AnisotropicTextureOperations =
						dataModel.AnisotropicTextureOperations,
					BumpTextureOperations = dataModel.BumpTextureOperations,
					DiffuseTextureOperations =
						dataModel.DiffuseTextureOperations,
					SpecularTextureOperations =
						dataModel.SpecularTextureOperations,
					MetallicTextureOperations =
						dataModel.MetallicTextureOperations,
					RoughnessTextureOperations =
						dataModel.RoughnessTextureOperations,
					TransparencyTextureOperations =
						dataModel.TransparencyTextureOperations,
					LinkTiling = dataModel.LinkTiling,
					LinkAlphaToDiffuse = dataModel.LinkAlphaToDiffuse,
					BumpAsDisplacement = dataModel.BumpAsDisplacement,
					CanBeLiveUpdated = dataModel.CanBeLiveUpdated,
					Guid = dataModel.Guid,
					MdlHandle = dataModel.AssetHandle as MdlFileHandle
				};

				// A multi-layer runtime material is replaced by a multi-layer user material whose
				// layers are guids of converted materials.
				if (node.Material is MultiLayerRuntimeMaterial dMaterial)
					node.Material = ConvertMultiLayerMaterial(dMaterial);
				// For a generic MDL material the parameter list of the cloned material is
				// rewritten in place, swapping texture and function values for node objects.
				if (node.Material is GenericMdlMaterial gmat)
					ConvertSimpleTextureDmToNode(gmat);

				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					node.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				// Convert Textures
				foreach (var textureDataModel in dataModel.Textures) {
					// Each generic texture is converted so that it exists in the table; its guid
					// is listed only if conversion produced a node, which here means the texture
					// was not null.
					var texture = ConvertTextureDataModel(textureDataModel);
					if (texture != null) {
						node.GenericTexturesGuidList.Add(textureDataModel.Guid);
					}
				}

				// The material guid is added after the nested conversions; a nested call that
				// registered the same guid first would make this Add throw.
				filetimeGuidTable.Add(dataModel.Guid, node);
			}

			return filetimeGuidTable[dataModel.Guid] as InventoryMaterialNode;
		}

		/// <summary>
		/// Not cached and not null-checked: each call builds a new node, and a null job or null
		/// JobInfoDm or RenderOutputDm throws NullReferenceException. Settings and device
		/// configuration are taken with "as" casts, so other types become null.
		/// </summary>
		internal RenderJobNode ConvertRenderJobDataModel(IRenderJobDm renderJobDm) {
			var result = new RenderJobNode {
				Guid = renderJobDm.Guid,
				RenderOutputSettings = renderJobDm.JobInfoDm.RenderOutputSettings as Daldarix.RenderOutputSettings.Settings.RenderOutputSettings,
				DeviceConfiguration = renderJobDm.JobInfoDm.DeviceConfiguration as RenderDeviceConfiguration,
				OriginalSubmissionDate = renderJobDm.JobInfoDm.OriginalSubmissionDate,
				JobName = renderJobDm.JobInfoDm.JobName,
				Checksum = renderJobDm.RenderOutputDm.Checksum,
				Progress = renderJobDm.JobInfoDm.ProcessorStatus.Progress,
				FramesRendered = renderJobDm.JobInfoDm.ProcessorStatus.FramesRendered,
				JobStatus = renderJobDm.JobInfoDm.ProcessorStatus.JobStatus,
				ElapsedTime = renderJobDm.JobInfoDm.ProcessorStatus.ElapsedTime,
				TimeRemaining = renderJobDm.JobInfoDm.ProcessorStatus.TimeRemaining
			};

			// Every item in the render output adds exactly one entry to FileList, whichever branch
			// below it takes.
			foreach (var cloudInfo in renderJobDm.RenderOutputDm) {
				OutputItemDm dataModel = cloudInfo as OutputItemDm;
				// When the item carries file information it is wrapped directly and the item's
				// checksum is copied over.
				if (cloudInfo.FileInfo != null)
					result.FileList.Add(new FileInfoSerializable(cloudInfo.FileInfo) {
						Checksum = cloudInfo.Checksum
					});
				else {
					// Without file information, fields are copied from the item when it is an
					// OutputItemDm; otherwise an empty FileInfoSerializable is still added.
					var fileInfo = new FileInfoSerializable();
					if (dataModel != null) {
						fileInfo.Name = dataModel.Name;
						fileInfo.FullName = dataModel.FullName;
						fileInfo.Length = dataModel.Length;
						fileInfo.Extension = dataModel.Extension;
						fileInfo.LastWriteTime = dataModel.LastWriteTime;
						fileInfo.DirectoryName = dataModel.DirectoryName;
						fileInfo.Checksum = dataModel.Checksum;
					}

					result.FileList.Add(fileInfo);
				}
			}

			return result;
		}

		/// <summary>
		/// Cached converter for textures. The texture construction info is built from the asset
		/// handle, texture settings and operations; a handle that is not an ImageHandle leaves
		/// ImageHandle null.
		/// </summary>
		internal InventoryTextureNode ConvertTextureDataModel(IInventoryTextureDataModel dataModel) {
			if (dataModel == null) return null; // (node cannot be created without dm)

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var node = new InventoryTextureNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					Guid = dataModel.Guid,
					TextureUsage = dataModel.TextureUsage,
					TextureConstructionInfo = new TextureConstructionInfo {
						ImageHandle = dataModel.AssetHandle as ImageHandle,
						TextureSettings = dataModel.TextureSettings,
						TextureOperations = dataModel.TextureOperations
					}
				};

				filetimeGuidTable.Add(dataModel.Guid, node);
			}

			return filetimeGuidTable[dataModel.Guid] as InventoryTextureNode;
		}

		/// <summary>
		/// Rewrites the parameter list of an MDL material in place. Texture parameters become
		/// SimpleTextureInfoNode values shared by guid, so two parameters with the same texture
		/// guid point to one node. Function parameters become new FunctionNode values.
		/// </summary>
		public static void ConvertSimpleTextureDmToNode(GenericMdlMaterial genMat) {
			foreach (var item in genMat.MaterialParameterItemList) {
				// For a texture parameter the existing node for its guid is reused; otherwise a
				// node copied from the texture info is registered first.
				if (item.ParameterValue is SimpleTextureInfo texInfo) {
					var id = texInfo.Guid;
					if (!filetimeGuidTable.ContainsKey(texInfo.Guid)) {
						var texNode = new SimpleTextureInfoNode {
							Active = texInfo.Active,
							Name = texInfo.Name,
							Guid = id,
							Image = texInfo.Image,
							RefInventoryTextureGuid =
								texInfo.RefInventoryTextureGuid
						};

						filetimeGuidTable.Add(texInfo.Guid, texNode);
					}

					// The parameter value is replaced by the node, so later code sees the node
					// type instead of SimpleTextureInfo.
					item.ParameterValue =
						filetimeGuidTable[texInfo.Guid] as SimpleTextureInfoNode;
				}

				// Runs after the texture check; a value just replaced by a SimpleTextureInfoNode
				// does not match SimpleFunction unless that node type derives from it.
				if (item.ParameterValue is SimpleFunction func) {
					var funcnode = new FunctionNode {
						Name = item.ParameterName,
						Guid = Guid.NewGuid(),
						FunctionDecl = func.FunctionDecl
					};

					// The function node gets a fresh random guid, so each function parameter gets
					// its own node and the same function is never shared between parameters or
					// runs.
					filetimeGuidTable.Add(funcnode.Guid, funcnode);

					item.ParameterValue =
						filetimeGuidTable[funcnode.Guid] as FunctionNode;
				}
			}
		}

		/// <summary>
		/// Cached converter for model sets. Only the guids of the set's animation sets and its
		/// current animation set guid are stored; the animation set nodes themselves are built
		/// under the world.
		/// </summary>
		internal ModelSetNode ConvertModelSetDataModel(IModelSetDataModel dataModel) {
			if (dataModel == null) return null;


			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var modelSetNode = new ModelSetNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					Guid = dataModel.Guid
				};

				// Convert Animation Sets
				foreach (var animationSetDataModel in dataModel.AnimationSets) {
					modelSetNode.AnimationSetNodeGuidList.Add(animationSetDataModel
						.Guid);
				}

				// The current animation set guid is copied as it is, without checking that it is
				// one of the guids just listed.
				modelSetNode.CurrentAnimationSetGuid = dataModel
					.CurrentAnimationSetGuid;

				filetimeGuidTable.Add(dataModel.Guid, modelSetNode);
			}

			return filetimeGuidTable[dataModel.Guid] as ModelSetNode;
		}

		/// <summary>
		/// Cached converter for plain model instances. The parent becomes a guid, Guid.Empty when
		/// there is none, and animations are stored as guids.
		/// </summary>
		internal ModelInstanceNode ConvertModelInstanceDataModel(
			IModelInstanceDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				// ImportSettings uses a direct cast, so an import settings object of another type
				// throws InvalidCastException rather than becoming null.
				var modelInstance = new ModelInstanceNode {
					Active = dataModel.Active,
					Enabled = dataModel.Enabled,
					GroundShadowIntensity = dataModel.GroundShadowIntensity,
					GroundShadowQuality = dataModel.GroundShadowQuality,
					GroundShadowScale = dataModel.GroundShadowScale,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					IsTurntable = dataModel.IsTurntable,
					TurntableParentGuid = dataModel.TurntableParentGuid,
					LocalLightingAndReflection =
						dataModel.LocalLightingAndReflection,
					ReflectInOtherModels = dataModel.ReflectInOtherModels,
					MeshOffset = dataModel.MeshOffset,
					ModelDrawState = dataModel.ModelDrawState,
					Name = dataModel.Name,
					ParentTransformGuid =
						dataModel.Parent?.Guid ?? Guid.Empty,
					ParentTransformType = dataModel.ParentTransformType,
					Position = dataModel.Position,
					DefaultPhysSimStateCarPos =
						dataModel.DefaultPhysSimStateCarPos,
					ShowInEnvironmentPassesOnly =
						dataModel.ShowInEnvironmentPassesOnly,
					UserPhysics = dataModel.UserPhysics,
					Guid = dataModel.Guid,
					ImportSettings = (ImportSettingsDataModel)(dataModel.ImportSettings),
					Opacity = dataModel.Opacity
				};
				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					modelInstance.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, modelInstance);
			}

			return filetimeGuidTable[dataModel.Guid] as ModelInstanceNode;
		}

		/// <summary>
		/// Same as the model instance converter, plus the untransformed position and source model
		/// guid. Opacity here is taken from TrueOpacity, not from Opacity.
		/// </summary>
		internal PatternedModelInstanceNode ConvertPatternedModelInstanceDm(
			IPatternedModelInstanceDm dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var modelInstance = new PatternedModelInstanceNode {
					Active = dataModel.Active,
					Enabled = dataModel.Enabled,
					GroundShadowIntensity = dataModel.GroundShadowIntensity,
					GroundShadowQuality = dataModel.GroundShadowQuality,
					GroundShadowScale = dataModel.GroundShadowScale,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					IsTurntable = dataModel.IsTurntable,
					TurntableParentGuid = dataModel.TurntableParentGuid,
					LocalLightingAndReflection =
						dataModel.LocalLightingAndReflection,
					ReflectInOtherModels = dataModel.ReflectInOtherModels,
					MeshOffset = dataModel.MeshOffset,
					ModelDrawState = dataModel.ModelDrawState,
					Name = dataModel.Name,
					ParentTransformGuid =
						dataModel.Parent?.Guid ?? Guid.Empty,
					ParentTransformType = dataModel.ParentTransformType,
					Position = dataModel.Position,
					DefaultPhysSimStateCarPos =
						dataModel.DefaultPhysSimStateCarPos,
					ShowInEnvironmentPassesOnly =
						dataModel.ShowInEnvironmentPassesOnly,
					UserPhysics = dataModel.UserPhysics,
					Guid = dataModel.Guid,
					ImportSettings = (ImportSettingsDataModel)(dataModel.ImportSettings),
					Opacity = dataModel.TrueOpacity,
					UntransformedPosition = dataModel.UnTransformedPosition,
					SourceModelGuid = dataModel.SourceModelGuid
				};
				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					modelInstance.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, modelInstance);
			}

			return filetimeGuidTable[dataModel.Guid] as PatternedModelInstanceNode;
		}

		/// <summary>
		/// Cached converter for pattern instances. PatternData is cloned and cast with a direct
		/// cast, so a null PatternData throws NullReferenceException and a clone of another type
		/// throws InvalidCastException. The model guid list is filled by ProcessPatternInstances.
		/// </summary>
		internal PatternInstanceNode ConvertPatternInstanceDm(IPatternInstanceDm dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var patternNode = new PatternInstanceNode {
					Guid = dataModel.Guid,
					Active = dataModel.Active,
					Enabled = dataModel.Enabled,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					MeshOffset = dataModel.MeshOffset,
					Name = dataModel.Name,
					ParentTransformType = dataModel.ParentTransformType,
					Position = dataModel.Position,
					ShowInEnvironmentPassesOnly = dataModel.ShowInEnvironmentPassesOnly,
					Opacity = dataModel.Opacity,

					//check that the model is not null, if it is, provide a guid of empty
					SourceModelForPatternGuid =
						(dataModel.SourceModelForPattern?.Guid ?? Guid.Empty),

					ModelCount = dataModel.ModelCount,
					PatternData = (APatternData)dataModel.PatternData.Clone(),
				};
				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					patternNode.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, patternNode);
			}

			return filetimeGuidTable[dataModel.Guid] as PatternInstanceNode;
		}

		/// <summary>
		/// Cached converter for part instance variants. Inventory part, material and baked-map
		/// guids are not set here; ProcessModelInstances sets them after this returns.
		/// </summary>
		internal PartInstanceVariantNode ConvertPartInstanceVariantDataModel(
			IPartInstanceDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var partInstanceVariant = new PartInstanceVariantNode {
					Active = dataModel.Active,
					Enabled = dataModel.Enabled,
					Guid = dataModel.Guid,
					Name = dataModel.Name,
					CastsGroundShadows = dataModel.CastsGroundShadows,
					ShowInEnvironmentPassesOnly = dataModel.ShowInEnvironmentPassesOnly,
					Visible = dataModel.Visible,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsLocked = dataModel.IsLocked,
					JointType = dataModel.JointType,
					MeshOffset = dataModel.MeshOffset,
					ParentTransformType = dataModel.ParentTransformType,
					ParentTransformGuid = dataModel.Parent?.Guid ?? Guid.Empty,
					Position = dataModel.Position,
					DefaultPhysSimStateCarPartPos = dataModel.DefaultPhysSimStateCarPartPos,
					CornerRounding = dataModel.CornerRounding,
					UserPhysics = dataModel.UserPhysics,
					UserAppliedMaterial = dataModel.UserAppliedMaterial,
					Opacity = dataModel.Opacity,
					IsShadowCatcher = dataModel.IsShadowCatcher,
					ShadowCatcherIntensity = dataModel.ShadowCatcherIntensity,
					ShadowCatcherReflection = dataModel.ShadowCatcherReflection,
					ShadowCatcherRoughness = dataModel.ShadowCatcherRoughness
				};
				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					partInstanceVariant.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, partInstanceVariant);
			}

			return filetimeGuidTable[dataModel.Guid] as PartInstanceVariantNode;
		}

		/// <summary>
		/// Cached converter for path points; the node carries the transform state and parent guid,
		/// with Guid.Empty when there is no parent.
		/// </summary>
		internal PhysicsPointNode ConvertPhysicsPointDataModel(IPhysicsPointDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var physicsPointNode = new PhysicsPointNode {
					Active = dataModel.Active,
					Enabled = dataModel.Enabled,
					Guid = dataModel.Guid,
					Name = dataModel.Name,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsLocked = dataModel.IsLocked,
					MeshOffset = dataModel.MeshOffset,
					ParentTransformType = dataModel.ParentTransformType,
					ParentTransformGuid = dataModel.Parent?.Guid ?? Guid.Empty,
					Position = dataModel.Position
				};

				filetimeGuidTable.Add(dataModel.Guid, physicsPointNode);
			}

			return filetimeGuidTable[dataModel.Guid] as PhysicsPointNode;
		}

		/// <summary>
		/// Scenes carry only identity and active state; their light sets, backgrounds and plates
		/// are attached as children in Convert.
		/// </summary>
		internal SceneNode ConvertSceneDataModel(ISceneDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var sceneNode = new SceneNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					Guid = dataModel.Guid
				};

				filetimeGuidTable.Add(dataModel.Guid, sceneNode);
			}

			return filetimeGuidTable[dataModel.Guid] as SceneNode;
		}

		/// <summary>
		/// Light sets likewise carry only identity; their lights are attached as children in
		/// Convert.
		/// </summary>
		internal LightSetNode ConvertLightSetDataModel(ILightSetDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var lightSetNode = new LightSetNode {
					Name = dataModel.Name,
					Active = dataModel.Active,
					Guid = dataModel.Guid
				};

				filetimeGuidTable.Add(dataModel.Guid, lightSetNode);
			}

			return filetimeGuidTable[dataModel.Guid] as LightSetNode;
		}

		/// <summary>
		/// Cached converter for lights. Both the parent and the aim parent become guids, Guid.Empty
		/// when absent, and the IES profile is taken with an "as" cast from the asset handle.
		/// </summary>
		internal LightNode ConvertLightDataModel(ILightDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var lightNode = new LightNode {
					Active = dataModel.Active,
					ActiveInHypershot = dataModel.ActiveInHypershot,
					AreaLightSize = dataModel.AreaLightSize,
					AreaLightWidth = dataModel.AreaLightWidth,
					AreaLightLength = dataModel.AreaLightLength,
					AreaLightLengthCylinder = dataModel.AreaLightLengthCylinder,
					AreaLightRadiusCylinder = dataModel.AreaLightRadiusCylinder,
					Color = dataModel.Color,
					ColorTemperature = dataModel.ColorTemperature,
					DirectionalIntensity = dataModel.DirectionalIntensity,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					LightAttenuation = dataModel.LightAttenuation,
					LightType = dataModel.LightType,
					AreaLightShape = dataModel.AreaLightShape,
					MeshOffset = dataModel.MeshOffset,
					Name = dataModel.Name,
					ParentTransformType = dataModel.ParentTransformType,
					ParentTransformGuid = dataModel.Parent?.Guid ?? Guid.Empty,
					AimParentTransformGuid =
						dataModel.AimParentTransform?.Guid ?? Guid.Empty,
					Position = dataModel.Position,
					PositionalIntensity = dataModel.PositionalIntensity,
					ShadowEnabled = dataModel.ShadowEnabled,
					SpotLightMaxAngle = dataModel.SpotLightMaxAngle,
					SpotLightMinAngle = dataModel.SpotLightMinAngle,
					Target = dataModel.Target,
					Guid = dataModel.Guid,
					Visible = dataModel.Visible,
					IESProfile =
						dataModel.AssetHandle as IesProfileAssetHandle
				};

				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					lightNode.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, lightNode);
			}

			return filetimeGuidTable[dataModel.Guid] as LightNode;
		}

		/// <summary>
		/// Cached converter for backgrounds. The texture guid and linked HDR texture guids are not
		/// set here; Convert sets them after this returns.
		/// </summary>
		internal BackgroundNode ConvertBackgroundDataModel(IBackgroundDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var backgroundNode = new BackgroundNode {
					Active = dataModel.Active,
					ArcBegin = dataModel.ArcBegin,
					ArcEnd = dataModel.ArcEnd,
					BackgroundType = dataModel.BackgroundType,
					Brightness = dataModel.Brightness,
					Color = dataModel.Color,
					EnablePhysicalSky = dataModel.EnablePhysicalSky,
					EnableReflection = dataModel.EnableReflection,
					EnableSecretSauce = dataModel.EnableSecretSauce,
					FlipImageX = dataModel.FlipImageX,
					GammaCorrection = dataModel.GammaCorrection,
					GroundReflectionRoughness =
						dataModel.GroundReflectionRoughness,
					Guid = dataModel.Guid,
					ImageCenterHeight = dataModel.ImageCenterHeight,
					Name = dataModel.Name,
					PhysicalSkyData = dataModel.PhysicalSkyData,
					Radius = dataModel.Radius,
					Reflectivity = dataModel.Reflectivity,
					Rotation = dataModel.Rotation,
					ShadowIntensity = dataModel.ShadowIntensity,
					EnableGroundShadow = dataModel.EnableGroundShadow,
					FadedGroundShadow = dataModel.FadedGroundShadow,
					ShowInEnvironmentOnly =
						dataModel.ShowInEnvironmentOnly,
					BackgroundColor = dataModel.BackgroundColor,
					EnableGrid = dataModel.EnableGrid,
					GridCellSize = dataModel.GridCellSize,
					GridColor = dataModel.GridColor,
					CullBelowGround = dataModel.CullBelowGround,
					HdrlsProjectData = dataModel.HdrlsProjectData,
					CanBeLiveUpdated = dataModel.CanBeLiveUpdated
				};

				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					backgroundNode.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, backgroundNode);
			}

			return filetimeGuidTable[dataModel.Guid] as BackgroundNode;
		}

		/// <summary>
		/// Cached converter for background plates; the texture guid is filled in by Convert
		/// afterwards.
		/// </summary>
		internal BackgroundPlateNode ConvertBackgroundPlateDataModel(IBackgroundPlateDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var backgroundPlateNode = new BackgroundPlateNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					BackplateScale = dataModel.BackplateScale,
					FillBackground = dataModel.FillBackground,
					TextureOperations = dataModel.TextureOperations,
					CanBeLiveUpdated = dataModel.CanBeLiveUpdated,
					Guid = dataModel.Guid
				};
				filetimeGuidTable.Add(dataModel.Guid, backgroundPlateNode);
			}

			return filetimeGuidTable[dataModel.Guid] as BackgroundPlateNode;
		}

		/// <summary>
		/// Cached converter for foreground plates; the node keeps scale and texture operations but
		/// no texture guid.
		/// </summary>
		internal ForegroundPlateNode ConvertForegroundPlateDataModel(IForegroundPlateDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var foregroundPlateNode = new ForegroundPlateNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					FrontplateScale = dataModel.FrontplateScale,
					TextureOperations = dataModel.TextureOperations,
					Guid = dataModel.Guid
				};
				filetimeGuidTable.Add(dataModel.Guid, foregroundPlateNode);
			}

			return filetimeGuidTable[dataModel.Guid] as ForegroundPlateNode;
		}

		/// <summary>
		/// Cached converter for cameras. Parent and aim parent become guids with Guid.Empty when
		/// absent, and the toon filter flag is read from ToonEnabled.
		/// </summary>
		internal CameraNode ConvertCameraDataModel(ICameraDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var node = new CameraNode {
					Active = dataModel.Active,
					Name = dataModel.Name,
					ActiveInHyperShot = dataModel.ActiveInHyperShot,
					AllowUnderGround = dataModel.AllowUnderGround,
					ApertureRadius = dataModel.ApertureRadius,
					AspectRatio = dataModel.AspectRatio,
					CameraType = dataModel.CameraType,
					DepthOfFieldDistance = dataModel.DepthOfFieldDistance,
					EnableDepthOfField = dataModel.EnableDepthOfField,
					EnableBokeh = dataModel.EnableBokeh,
					BladeCount = dataModel.BladeCount,
					BladeAngle = dataModel.BladeAngle,
					EnableMotionBlur = dataModel.EnableMotionBlur,
					Guid = dataModel.Guid,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					MeshOffset = dataModel.MeshOffset,
					MotionBlurShutterTime = dataModel.MotionBlurShutterTime,
					OrthoHeight = dataModel.OrthoHeight,
					ParentTransformType = dataModel.ParentTransformType,
					ParentTransformGuid = dataModel.Parent?.Guid ?? Guid.Empty,
					AimParentTransformGuid =
						dataModel.AimParentTransform?.Guid ?? Guid.Empty,
					PerspectiveVFieldOfView = dataModel.PerspectiveVFieldOfView,
					Position = dataModel.Position,
					PostprocessingData = dataModel.PostProcessingData,
					ProjectionOffset = dataModel.ProjectionOffset,
					ProjectionSkew = dataModel.ProjectionSkew,
					RegionDimensions = dataModel.RegionDimensions,
					RegionOrigin = dataModel.RegionOrigin,
					ShiftCenter = dataModel.ShiftCenter,
					ShiftCrop = dataModel.ShiftCrop,
					ShiftSkew = dataModel.ShiftSkew,
					Target = dataModel.Target,
					EnableRegionRendering = dataModel.EnableRegionRendering,
					RegionRectangleRelative = dataModel.RegionRectangleRelative,
					GammaCorrection = dataModel.GammaCorrection,
					OutputBrightness = dataModel.OutputBrightness,
					AlternateNoiseSampling = dataModel.AlternateNoiseSampling,
					PostProcessingType = dataModel.PostProcessingType,
					EnableFocus = dataModel.EnableFocus,
					FocusPoint = dataModel.FocusPoint,
					AdditionalOffset = dataModel.AdditionalOffset,
					BackplateLensEffectsEnabled = dataModel.BackplateLensEffectsEnabled,
					BackplateTonemappingEnabled = dataModel.BackplateTonemappingEnabled,
					StereoMode = dataModel.StereoMode,
					InterocularDistance = dataModel.InterocularDistance,
					SphericalCameraOrientation = dataModel.SphericalCameraOrientation,
					PreviewProjectedImage = dataModel.PreviewProjectedImage,
					EnableToonFilter = dataModel.ToonEnabled,
					ToonEdgeColor = dataModel.ToonEdgeColor,
					ToonShadingStyle = dataModel.ToonShadingStyle,
					ToonDetailLevel = dataModel.ToonDetailLevel,
					ToonShadingColorOverrideChecked = dataModel
						.ToonShadingColorOverrideChecked,
					ToonPreset = dataModel.ToonPreset,
					ToonShadingOverrideColor = dataModel.ToonShadingOverrideColor
				};

				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					node.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, node);
			}

			return filetimeGuidTable[dataModel.Guid] as CameraNode;
		}

		/// <summary>
		/// Cached converter for decals. IsEnabled and Enabled are both taken from Enabled, and the
		/// facing type is set to DecalFaceType.Front for every decal.
		/// </summary>
		internal DecalNode ConvertDecalDataModel(IDecalDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var node = new DecalNode {
					Enabled = dataModel.Enabled,
					Active = dataModel.Active,
					Guid = dataModel.Guid,
					Name = dataModel.Name,
					BumpMapDecal = dataModel.BumpMapDecal,
					DetachedDecal = dataModel.DetachedDecal,
					EnableMultiplePartProjection = dataModel.EnableMultiplePartProjection,
					EnableAutomaticReprojection = dataModel.EnableAutomaticReprojection,
					LocalSpaceProjection = dataModel.LocalSpaceProjection,
					MaximumProjectionDepth = dataModel.MaximumProjectionDepth,
					ProjectThroughSurfaces = dataModel.ProjectThroughSurfaces,
					ShowDecalTexture = dataModel.ShowDecalTexture,
					EnableDecalAppearance = dataModel.EnableDecalAppearance,
					InvertTransparencyTexture = dataModel.InvertTransparencyTexture,
					SortIndex = dataModel.SortIndex,
					TextureOperations = dataModel.TextureOperations,
					Winding = dataModel.Winding,
					DecalCoordinateMapping = dataModel.DecalCoordinateMapping,
					ProjectionMappingHeight = dataModel.ProjectionMappingHeight,
					Opacity = dataModel.Opacity,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					IsMovable = dataModel.IsMovable,
					IsRotatable = dataModel.IsRotatable,
					IsScalable = dataModel.IsScalable,
					IsEnabled = dataModel.Enabled,
					DecalImageMaskType = dataModel.DecalImageMaskType,
					LockDecalAspectRatio = dataModel.LockDecalAspectRatio,
					PlanarMappingInfo = dataModel.PlanarMappingInfo,
					SphericalMappingInfo = dataModel.SphericalMappingInfo,
					CylindricalMappingInfo = dataModel.CylindricalMappingInfo,
					UVMappingInfo = dataModel.UVMappingInfo,
					DecalFacingType = DecalFaceType.Front
				};
				// When the decal data model also implements IVideoTextureDataModel, its video
				// fields are copied into a VideoTextureDecalData; other decals get null.
				if (dataModel is IVideoTextureDataModel videoDm) {
					node.VideoTextureDecalData = new VideoTextureDecalData() {
						Duration = videoDm.Duration, FPS = videoDm.FPS,
						IsImageSequence = videoDm.IsImageSequence,
						FramesTextureInfoDictionary =
							videoDm.FramesTextureInfoDictionary,
						VideoExtension = videoDm.VideoExtension, Width = videoDm.Width,
						Height = videoDm.Height
					};
				} else { node.VideoTextureDecalData = null; }

				// A fresh GuidList is assigned before the loop, so the list holds exactly the
				// decal's animation guids.
				node.AnimationNodeGuidList = new GuidList();
				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					node.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, node);
			}

			return filetimeGuidTable[dataModel.Guid] as DecalNode;
		}

		/// <summary>
		/// Cached converter for cut planes; it copies no parent guid, only the transform type and
		/// position.
		/// </summary>
		internal CutPlaneNode ConvertCutPlaneDataModel(ICutPlaneDataModel dataModel) {
			if (dataModel == null) return null;

			if (!filetimeGuidTable.ContainsKey(dataModel.Guid)) {
				var node = new CutPlaneNode {
					Enabled = dataModel.Enabled,
					Active = dataModel.Active,
					Guid = dataModel.Guid,
					Name = dataModel.Name,
					CapEnabled = dataModel.CapEnabled,
					CapColor = dataModel.CapColor,
					IsBeingSimulated = dataModel.IsBeingSimulated,
					IsLocked = dataModel.IsLocked,
					IsMovable = dataModel.IsMovable,
					IsRotatable = dataModel.IsRotatable,
					IsScalable = dataModel.IsScalable,
					IsEnabled = dataModel.Enabled,
					InstantaneousRotation = dataModel.InstantaneousRotation,
					InstantaneousVelocity = dataModel.InstantaneousVelocity,
					MeshOffset = dataModel.MeshOffset,
					ParentTransformType = dataModel.ParentTransformType,
					Position = dataModel.Position
				};
				// Convert Animations
				foreach (var animationDataModel in dataModel.Animations) {
					node.AnimationNodeGuidList.Add(animationDataModel.Guid);
				}

				filetimeGuidTable.Add(dataModel.Guid, node);
			}

			return filetimeGuidTable[dataModel.Guid] as CutPlaneNode;
		}

		/// <summary>
		/// Builds one node per animation set of the world, in order, with its animations as
		/// children. These nodes bypass the guid table, so they are new objects on every call.
		/// </summary>
		private static IEnumerable<AnimationSetNode> ConvertAnimationSets(
			IWorldDataModel worldDataModel) {
			var animSetNodeList = new List<AnimationSetNode>();

			foreach (var animationSetDataModel in worldDataModel.AnimationSets) {
				var animSetNode = new AnimationSetNode {
					Active = animationSetDataModel.Active,
					AutomaticallySetDurationToLastKeyframeTime =
						animationSetDataModel.AutomaticallySetDurationToLastKeyframeTime,
					DefaultFramesPerSecond =
						animationSetDataModel.DefaultFramesPerSecond,
					Duration = animationSetDataModel.Duration,
					Guid = animationSetDataModel.Guid,
					Name = animationSetDataModel.Name
				};

				// Convert Animations
				foreach (var animationDataModel in animationSetDataModel.Animations) {
					animSetNode.AddChild(ConvertAnimation(animationDataModel));
				}

				animSetNodeList.Add(animSetNode);
			}

			return animSetNodeList;
		}

		/// <summary>
		/// Dispatches on the runtime type of the animation and builds the matching node; the checks
		/// run in order and the first match wins. Grouped animations call back into this method for
		/// each member. A type matching none of the checks throws NotSupportedException, which
		/// aborts Convert.
		/// </summary>
		private static BaseNode ConvertAnimation(IAnimationDataModel animationDataModel) {
			// Check for concrete animation type
			if (animationDataModel is IKeyframedAnimationDataModel keyframedAnimationDataModel) {
				var animationPathNode = new AnimationPathNode {
					Active = keyframedAnimationDataModel.Active,
					Guid = keyframedAnimationDataModel.Guid,
					Name = keyframedAnimationDataModel.Name,
					LoopEndSegmentLength = keyframedAnimationDataModel.LoopEndSegmentLength,
					VisualizationDisplaySegmentOrientation = keyframedAnimationDataModel.VisualizationDisplaySegmentOrientation,
					VisualizationPulseRate = keyframedAnimationDataModel.VisualizationPulseRate,
					VisualizationSegmentTime = keyframedAnimationDataModel.VisualizationSegmentTime,
					VisualizationThickness = keyframedAnimationDataModel.VisualizationThickness,
					EnableAutoKeyframing = keyframedAnimationDataModel.EnableAutoKeyframing,
					EnableQuaternionRotation = keyframedAnimationDataModel.EnableQuaternionRotation,
					LoopMethod = keyframedAnimationDataModel.LoopMethod,
					IsLocked = keyframedAnimationDataModel.IsLocked,
					RibbonEnabled = keyframedAnimationDataModel.RibbonEnabled,
					KeyframeTangentRuleIn = keyframedAnimationDataModel.KeyframeTangentRuleIn,
					KeyframeTangentRuleOut = keyframedAnimationDataModel.KeyframeTangentRuleOut,
					IsFixedTime = keyframedAnimationDataModel.IsFixedTime,
					TimeZoneId = keyframedAnimationDataModel.TimeZoneId,
					ColorInfo = keyframedAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = keyframedAnimationDataModel.ElementColor.Color
					} : null
				};
				// Each keyframe is both added as a child and listed by guid, so the guid list and
				// the children hold the same keyframes in the same order.
				foreach (var keyframeDataModel in keyframedAnimationDataModel.AnimationKeyframes) {
					var keyframe = ConvertAnimationKeyframe(keyframeDataModel);
					animationPathNode.AnimationKeyframeNodeGuidList.Add(keyframe.Guid);
					animationPathNode.AddChild(keyframe);
				}

				return animationPathNode;
			}

			// Baked animations store a time range rather than a duration: MinTime is StartTime and
			// MaxTime is StartTime plus Duration, so a start of 2 with a duration of 5 gives 2 to
			// 7.
			if (animationDataModel is IBakedAnimationDataModel bakedAnimationDataModel) {
				var node = new FrameSequenceAnimationNode {
					Guid = bakedAnimationDataModel.Guid,
					Name = bakedAnimationDataModel.Name,
					Active = bakedAnimationDataModel.Active,
					AssetHandle = bakedAnimationDataModel.AssetHandle as BakedAnimationHandle,
					LoopMethod = bakedAnimationDataModel.LoopMethod,
					IsLocked = bakedAnimationDataModel.IsLocked,
					RibbonEnabled = bakedAnimationDataModel.RibbonEnabled,
					MinTime = bakedAnimationDataModel.StartTime,
					MaxTime = bakedAnimationDataModel.StartTime + bakedAnimationDataModel.Duration,
					VisualizationDisplaySegmentOrientation = bakedAnimationDataModel.VisualizationDisplaySegmentOrientation,
					VisualizationPulseRate = bakedAnimationDataModel.VisualizationPulseRate,
					VisualizationSegmentTime = bakedAnimationDataModel.VisualizationSegmentTime,
					VisualizationThickness = bakedAnimationDataModel.VisualizationThickness,
					ColorInfo = bakedAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = bakedAnimationDataModel.ElementColor.Color
					} : null
				};
				return node;
			}

			// Rotation animations use the same range rule inside RotationAnimationData, for
			// example a start of 1 with a duration of 3 gives MinTime 1 and MaxTime 4.
			if (animationDataModel is IRotationAnimationDataModel rotationAnimationDataModel) {
				var node = new RotationAnimationNode {
					Guid = rotationAnimationDataModel.Guid,
					Name = rotationAnimationDataModel.Name,
					Active = rotationAnimationDataModel.Active,
					IsLocked = rotationAnimationDataModel.IsLocked,
					LoopMethod = rotationAnimationDataModel.LoopMethod,
					RotationAnimationData = new RotationAnimationData() {
						AxisOfRotation = rotationAnimationDataModel.AxisOfRotation,
						CenterOfRotation = rotationAnimationDataModel.CenterOfRotation,
						EaseIn = rotationAnimationDataModel.EaseIn,
						EaseOut = rotationAnimationDataModel.EaseOut,
						MaxTime = rotationAnimationDataModel.StartTime + rotationAnimationDataModel.Duration,
						MinTime = rotationAnimationDataModel.StartTime,
						TotalRotation = rotationAnimationDataModel.TotalRotation,
						RotateAroundAimTarget = rotationAnimationDataModel.RotateAroundAimTarget,
					},
					ColorInfo = rotationAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = rotationAnimationDataModel.ElementColor.Color
					} : null
				};
				return node;
			}

			// Video texture animations keep StartTime and Duration as separate values instead of a
			// min and max time.
			if (animationDataModel is IVideoTextureAnimationDataModel videoTextureAnimationDataModel) {
				var node = new VideoTextureAnimationNode {
					Guid = videoTextureAnimationDataModel.Guid,
					Name = videoTextureAnimationDataModel.Name,
					Active = videoTextureAnimationDataModel.Active,
					IsLocked = videoTextureAnimationDataModel.IsLocked,
					LoopMethod = videoTextureAnimationDataModel.LoopMethod,
					Duration = videoTextureAnimationDataModel.Duration,
					StartTime = videoTextureAnimationDataModel.StartTime,
					ColorInfo = videoTextureAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = videoTextureAnimationDataModel.ElementColor.Color
					} : null
				};
				return node;
			}

			// Camera sequences record, for each time point, the guid of the data model active at
			// that time, plus one switch keyframe child per keyframe.
			if (animationDataModel is ICameraSequenceAnimationDataModel cameraSequenceAnimationDataModel) {
				var sequenceAnimationNode = new CameraSequenceAnimationNode {
					Guid = cameraSequenceAnimationDataModel.Guid,
					Name = cameraSequenceAnimationDataModel.Name,
					Active = cameraSequenceAnimationDataModel.Active,
					IsLocked = cameraSequenceAnimationDataModel.IsLocked,
					LoopMethod = cameraSequenceAnimationDataModel.LoopMethod,
					ColorInfo = cameraSequenceAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = cameraSequenceAnimationDataModel.ElementColor.Color
					} : null,
					GuidSequenceAnimationData = new GuidSequenceAnimationData()
				};
				// GetDataModelAtTime must return a non-null model for every listed time point,
				// since its Guid is read without a check.
				foreach (var time in cameraSequenceAnimationDataModel.SequenceAnimationData.GetTimePoints()) {
					var dataModel = cameraSequenceAnimationDataModel.SequenceAnimationData.GetDataModelAtTime(time);
					sequenceAnimationNode.GuidSequenceAnimationData.AddKey(time, dataModel.Guid);
				}
				
				// Each keyframe's Camera is dereferenced for its guid, so a keyframe without a
				// camera throws NullReferenceException.
				foreach (var keyframeDataModel in cameraSequenceAnimationDataModel.Keyframes) {
					var keyframeNode = new CameraSwitchKeyframeNode {
						Guid = keyframeDataModel.Guid,
						Name = keyframeDataModel.Name,
						Time = keyframeDataModel.Time,
						CameraGuid = keyframeDataModel.Camera.Guid,
						Hidden = keyframeDataModel.Hidden,
					};
					sequenceAnimationNode.AddChild(keyframeNode);
				}
				return sequenceAnimationNode;
			}
			
			// Material sequences store the same time-to-guid map as camera sequences but have no
			// keyframe children.
			if (animationDataModel is IMaterialSequenceAnimationDataModel materialSequenceAnimationDataModel) {

				var node = new MaterialSequenceAnimationNode {
					Guid = materialSequenceAnimationDataModel.Guid,
					Name = materialSequenceAnimationDataModel.Name,
					Active = materialSequenceAnimationDataModel.Active,
					IsLocked = materialSequenceAnimationDataModel.IsLocked,
					LoopMethod = materialSequenceAnimationDataModel.LoopMethod,
					GuidSequenceAnimationData = new GuidSequenceAnimationData(),
					ColorInfo = materialSequenceAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = materialSequenceAnimationDataModel.ElementColor.Color
					} : null
				};
				foreach (var time in materialSequenceAnimationDataModel.SequenceAnimationData.GetTimePoints()) {
					var dataModel = materialSequenceAnimationDataModel.SequenceAnimationData.GetDataModelAtTime(time);
					node.GuidSequenceAnimationData.AddKey(time, dataModel.Guid);
				}
				return node;
			}
			
			// Grouped animations hold their member animations and their own keyframes as children;
			// members are converted recursively, so groups may nest.
			if (animationDataModel is IGroupedAnimationDm groupedAnimationDataModel) {
				var node = new GroupedAnimationNode {
					Guid = groupedAnimationDataModel.Guid,
					Name = groupedAnimationDataModel.Name,
					Active = groupedAnimationDataModel.Active,
					IsLocked = groupedAnimationDataModel.IsLocked,
					LoopMethod = groupedAnimationDataModel.LoopMethod,
					ColorInfo = groupedAnimationDataModel.ElementColor != null ? new SimpleColorNode {
						ElementColor = groupedAnimationDataModel.ElementColor.Color
					} : null
				};
				foreach (var dmAnim in groupedAnimationDataModel.Animations) {
					node.AddChild(ConvertAnimation(dmAnim));
				}

				// These keyframes copy only guid, name and time; no channel data is converted for
				// them.
				foreach (var keyframeDm in groupedAnimationDataModel.Keyframes) {
					var keyframe = new AnimationKeyframeNode {
						Guid = keyframeDm.Guid,
						Name = keyframeDm.Name,
						Time = keyframeDm.Time
					};
					node.AddChild(keyframe);
				}
				return node;
			}

			// Reached only when the animation matches none of the types above, including when it
			// is null.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies a keyframe and rebuilds its channel data: for each channel id a new channel entry
		/// is registered with its value and curve parameters, tangent rules mapped to the file
		/// enum.
		/// </summary>
		private static AnimationKeyframeNode ConvertAnimationKeyframe(
			IAnimationKeyframeDataModel keyframeDataModel) {
			var keyframeNode = new AnimationKeyframeNode {
				Active = keyframeDataModel.Active,
				Guid = keyframeDataModel.Guid,
				IsBeingSimulated = keyframeDataModel.IsBeingSimulated,
				IsLocked = keyframeDataModel.IsLocked,
				Name = keyframeDataModel.Name,
				Time = keyframeDataModel.Time,
				Hidden = keyframeDataModel.Hidden,
				ChannelData = new KeyframeChannelSetData(),
			};

			// Channels are registered under the same ids as in the data model, one entry per id
			// returned by GetChannelIds.
			foreach (var channelId in keyframeDataModel.ChannelData.GetChannelIds()) {
				var channel = keyframeDataModel.ChannelData.GetChannelData(channelId);

				var channelData = new KeyframeChannelData {
					Value = channel.Value,
					CurveParameters = new KeyframeCurveParametersData {
						EaseIn = channel.CurveParameters.EaseIn,
						EaseOut = channel.CurveParameters.EaseOut,
						TangentIn = channel.CurveParameters.TangentIn,
						TangentOut = channel.CurveParameters.TangentOut,
						TensionIn = channel.CurveParameters.TensionIn,
						TensionOut = channel.CurveParameters.TensionOut,
						TangentRuleIn = ConvertKeyframeTangentRule(channel.CurveParameters.TangentRuleIn),
						TangentRuleOut = ConvertKeyframeTangentRule(channel.CurveParameters.TangentRuleOut)
					}
				};
				keyframeNode.ChannelData.RegisterChannelData(channelId, channelData);
			}

			return keyframeNode;
		}

		/// <summary>
		/// Maps the runtime tangent rule to the file format's rule, one case per runtime value.
		/// </summary>
		private static KeyframeCurveParametersData.KeyframeTangentRule ConvertKeyframeTangentRule(
			AnimationKeyframeTangentRule rule) {
			switch (rule) {
				case AnimationKeyframeTangentRule.Fixed:
					return KeyframeCurveParametersData.KeyframeTangentRule.Fixed;
				case AnimationKeyframeTangentRule.LinkedInOut:
					return KeyframeCurveParametersData.KeyframeTangentRule.LinkedInOut;
				case AnimationKeyframeTangentRule.Smooth:
					// Smooth is the only rule whose file name differs; it is stored as Cardinal.
					return KeyframeCurveParametersData.KeyframeTangentRule.Cardinal;
				case AnimationKeyframeTangentRule.AutoSmooth:
					return KeyframeCurveParametersData.KeyframeTangentRule.AutoSmooth;
				case AnimationKeyframeTangentRule.Linear:
					return KeyframeCurveParametersData.KeyframeTangentRule.Linear;
				// Any rule not listed above is saved as Fixed rather than rejected.
				default:
					return KeyframeCurveParametersData.KeyframeTangentRule.Fixed;
			}
		}

		#endregion
	}
}
