/*
 * Finds nodes of one type in the shared node table and converts each, by its Guid, through the
 * matching single-node conversion method into a runtime data model. The inventory material, render
 * job, inventory part, world and configuration queries take every node of their type. The other
 * queries take only nodes whose direct parent has the given Guid, so nested collections are built
 * by calling them once per parent. Every query is lazy: conversions run only when the result is
 * enumerated, and they run again on each re-enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Daldarix.LocalizationResources;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Project;
using Daldarix.Common.Project.Types;
using Daldarix.Common.Project.Nodes;
using Daldarix.Cloud.Common;
using Daldarix.Common.Graphics;
using Image = System.Windows.Controls.Image;
using Daldarix.Common.Graphics.Types;

namespace Daldarix.Common.DataModel.DataProvider
{
	// converts the nodes of a project file into runtime instances
	public partial class FileToRuntimeConverter
	{
        /// <summary>
        /// No null filter follows the conversion, so a null returned by ConvertMaterialNode reaches
        /// the caller as an element.
        /// </summary>
        private IEnumerable<InventoryMaterialDataModel> ConvertInventoryMaterials()
		{
			return from node in fileSubtree.NodeTable.Values 
					where (node as InventoryMaterialNode) != null 
					select node as InventoryMaterialNode into invMatNode 
					select ConvertMaterialNode(invMatNode.Guid);
		}

		/// <summary>
		/// As with inventory materials, null conversion results are not removed.
		/// </summary>
		private IEnumerable<RenderJobDm> ConvertRenderJobDms()
		{
			return from node in fileSubtree.NodeTable.Values
					where (node as RenderJobNode) != null
					select node as RenderJobNode into renderJobNode
					select ConvertRenderJobNode(renderJobNode.Guid);
		}

		/// <summary>
		/// Null part conversions are kept, unlike the filtered queries below.
		/// </summary>
		private IEnumerable<InventoryPartDataModel> ConvertInventoryParts()
		{
			return from node in fileSubtree.NodeTable.Values 
					where (node as InventoryPartNode) != null 
					select node as InventoryPartNode into invPartNode 
					select ConvertPartNode(invPartNode.Guid);
		}

		private IEnumerable<WorldDataModel> ConvertWorlds()
		{
            // A world whose conversion yields null is dropped, so the result can hold fewer worlds
            // than the table has WorldNode entries.
            return from node in fileSubtree.NodeTable.Values
                   where (node as WorldNode) != null
                   select node as WorldNode into projectWorld
                   select ConvertWorldNode(projectWorld.Guid)
                   into world
                   where world != null
                   select world;
		}

		private IEnumerable<ConfigurationDataModel> ConvertConfigurations()
		{
			// Configurations are taken from the whole table, not per parent, and null conversions
			// are dropped.
			return from node in fileSubtree.NodeTable.Values
					where (node as ConfigurationNode) != null
					select node as ConfigurationNode into projectConf
					select ConvertConfigurationNode(projectConf.Guid)
					into conf
					where conf != null
					select conf;
        }

		private IEnumerable<ModelSetDataModel> ConvertModelSets(Guid worldNodeId)
		{
			// The parent test follows the type test with &&, so ParentNode is read only for model
			// set nodes. A model set deeper than a direct child of the world is not matched.
			return from node in fileSubtree.NodeTable.Values 
					where (node as ModelSetNode) != null && node.ParentNode.Guid == worldNodeId
					select node as ModelSetNode into modelSetNode 
					select ConvertModelSetNode(modelSetNode.Guid) 
					into modelSet 
					where modelSet != null 
					select modelSet;
		}

		private IEnumerable<ModelInstanceDataModel> ConvertModelInstances(Guid modelSetId)
		{
			// Patterned nodes go to the patterned converter and all other ModelInstanceNode
			// matches go to the plain one. Both results share one element type, and nulls are
			// dropped.
			return from node in fileSubtree.NodeTable.Values
						where (node as ModelInstanceNode) != null && node.ParentNode.Guid == modelSetId
						select node as ModelInstanceNode into modelInstanceNode
						select modelInstanceNode is PatternedModelInstanceNode ? ConvertPatternedModelInstanceNode(modelInstanceNode.Guid) : ConvertModelInstanceNode(modelInstanceNode.Guid) into modelInstance
						where modelInstance != null
						select modelInstance;
        }

		private IEnumerable<PatternInstanceDm> ConvertPatternInstances(Guid modelSetId)
		{
			// Pattern instances are matched by the same model set Guid as model instances, decals
			// and cut planes, so one model set feeds several of these queries.
			return from node in fileSubtree.NodeTable.Values
					where (node as PatternInstanceNode) != null && node.ParentNode.Guid == modelSetId
					select node as PatternInstanceNode into patternInstanceNode
					select ConvertPatternInstanceNode(patternInstanceNode.Guid) into patternInstanceDm
					where patternInstanceDm != null
					select patternInstanceDm;
        }

		private IEnumerable<DecalDataModel> ConvertDecals(Guid modelSetId)
		{
			return from node in fileSubtree.NodeTable.Values
					where (node as DecalNode) != null && node.ParentNode.Guid == modelSetId
					select node as DecalNode into decalNode
					select ConvertDecalNode(decalNode.Guid) into decal
					where decal != null
					select decal;
        }

		private IEnumerable<CutPlaneDataModel> ConvertCutPlanes(Guid modelSetId)
		{
			return from node in fileSubtree.NodeTable.Values
					where (node as CutPlaneNode) != null && node.ParentNode.Guid == modelSetId
					select node as CutPlaneNode into cutPlaneNode
					select ConvertCutPlaneNode(cutPlaneNode.Guid) into cp
					where cp != null
					select cp;
		}

		private IEnumerable<PartInstanceDataModel> ConvertPartInstances(Guid partNodeId)
		{
			// Only PartInstanceVariantNode children of the given part node are matched.
			return from node in fileSubtree.NodeTable.Values
					where (node as PartInstanceVariantNode) != null && node.ParentNode.Guid == partNodeId
					select node as PartInstanceVariantNode into partInstanceNode
					select ConvertPartInstanceVariantNode(partInstanceNode.Guid) into part
					where part != null
					select part;
		}

		private IEnumerable<PhysicsPointDataModel> ConvertPhysicsPoints(Guid modelNodeId)
		{
			// Physics points are matched by their direct parent's Guid, the model node passed in.
			return from node in fileSubtree.NodeTable.Values
						where (node as PhysicsPointNode) != null && node.ParentNode.Guid == modelNodeId
						select node as PhysicsPointNode into physicsPointNode
						select ConvertPhysicsPointNode(physicsPointNode.Guid) into part
						where part != null
						select part;
		}

		private IEnumerable<SceneDataModel> ConvertScenes(Guid worldNodeId)
		{
			// Scenes are direct children of the world, matched like model sets.
			return from node in fileSubtree.NodeTable.Values
					where (node as SceneNode) != null && node.ParentNode.Guid == worldNodeId
					select node as SceneNode into sceneNode
					select ConvertSceneNode(sceneNode.Guid) into scene
					where scene != null
					select scene;
		}

		private IEnumerable<LightSetDataModel> ConvertLightSets(Guid sceneNodeId)
		{
			// Light sets are keyed by a scene's Guid, not a world's, so they are found one scene
			// at a time.
			return from node in fileSubtree.NodeTable.Values
					where (node as LightSetNode) != null && node.ParentNode.Guid == sceneNodeId
					select node as LightSetNode into lightSetNode
					select ConvertLightSetNode(lightSetNode.Guid) into lightSet
					where lightSet != null
					select lightSet;
        }

    }
}
