/*
 * Answers which scene nodes belong to a material mapping group, a joint mapping group, or both at
 * once, using a precomputed two-key table from material group and joint group to scene node ids.
 * Rebuild fills that table from the nodes the data store reports and subscribes to both mappings'
 * modification events. A modification only sets a dirty flag, and the next query rebuilds the
 * table before it answers. The default constructor leaves the applicator uninitialized until
 * Rebuild is called.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Import.Mapping
{
    public class ImportMappingApplicator : IImportMappingApplicator
    {
        #region Class Implementation

        private IImportMapping materialMapping;
        private IImportMapping jointMapping;
        private IImportDataStore importDataStore;

        /// <summary>
        /// Key A is the material group Guid and key B is the joint group Guid; each value list
        /// holds the scene nodes that lie in both groups.
        /// </summary>
        private IntersectionTableTwoKey<Guid, Guid, Exchange.Scene.SceneNodeId> materialJointIntersectionTable;
        /// <summary>
        /// Tells GetGroupNodeIds which key of the table a group Guid was stored under: true means
        /// material (key A), false means joint (key B).
        /// </summary>
        private Dictionary<Guid, bool> groupGuidToIsMaterialGroupDictionary;

        /// <summary>
        /// Set by either mapping's MappingModified event and cleared by Rebuild.
        /// </summary>
        private bool isDirty;


        public bool Initialized
        {
            get
            {
                return materialJointIntersectionTable != null;
            }
        }

        #endregion

        #region Initialization

        public ImportMappingApplicator()
        {
        }

        public ImportMappingApplicator(IImportMapping newMaterialMapping,
                                       IImportMapping newJointMapping,
                                       IImportDataStore importDataStore)
        {
            Rebuild(newMaterialMapping, newJointMapping, importDataStore);
        }

        public void Rebuild(IImportMapping newMaterialMapping,
                            IImportMapping newJointMapping,
                            IImportDataStore importDataStore)
        {
            // Unhooks the previous mappings first, so rebuilding with the same mappings still
            // leaves exactly one handler per mapping after the subscriptions at the end.
            if (this.materialMapping != null)
            {
                this.materialMapping.MappingModified -= OnMappingModified;
            }
            if (this.jointMapping != null)
            {
                this.jointMapping.MappingModified -= OnMappingModified;
            }

            this.materialMapping = newMaterialMapping;
            this.jointMapping = newJointMapping;
            this.importDataStore = importDataStore;
            isDirty = false;

            materialJointIntersectionTable = new IntersectionTableTwoKey<Guid, Guid, Exchange.Scene.SceneNodeId>();
            // Capacity is the sum of both group counts, since each group Guid is added at most
            // once.
            groupGuidToIsMaterialGroupDictionary = new Dictionary<Guid, bool>(materialMapping.GroupCount + jointMapping.GroupCount);
            foreach (Exchange.Scene.SceneNodeId nodeId in ((IImportDataSource)importDataStore).Info.GetSceneNodeIds())
            {
                // A node enters the table only if both mappings return a group list for it, so a
                // node grouped by only one mapping is not returned by either query.
                if (materialMapping.GetGroups(nodeId) != null && jointMapping.GetGroups(nodeId) != null)
                {
                    IList<IImportMappingGroup> materialMappingGroups = materialMapping.GetGroups(nodeId);
                    IList<IImportMappingGroup> jointMappingGroups = jointMapping.GetGroups(nodeId);
                    foreach (IImportMappingGroup materialGroup in materialMappingGroups)
                    {
                        foreach (IImportMappingGroup jointGroup in jointMappingGroups)
                        {
                            // A Guid already recorded for an earlier node or pair is skipped, so
                            // Add never meets a duplicate key and the first classification stays.
                            if (!groupGuidToIsMaterialGroupDictionary.ContainsKey(materialGroup.Guid))
                            {
                                groupGuidToIsMaterialGroupDictionary.Add(materialGroup.Guid, true);
                            }
                            if (!groupGuidToIsMaterialGroupDictionary.ContainsKey(jointGroup.Guid))
                            {
                                groupGuidToIsMaterialGroupDictionary.Add(jointGroup.Guid, false);
                            }
                            // Every pairing is recorded: a node in two material groups and three
                            // joint groups adds six entries, one for each material and joint pair.
                            materialJointIntersectionTable.Add(materialGroup.Guid, jointGroup.Guid, nodeId);
                        }
                    }
                }
            }

            materialMapping.MappingModified += OnMappingModified;
            jointMapping.MappingModified += OnMappingModified;
        }

        #endregion

        #region IImportMappingApplicator Implementation

        public IList<Exchange.Scene.SceneNodeId> GetGroupNodeIds(Guid groupGuid)
        {
            CheckValidity();
            // The dictionary indexer throws KeyNotFoundException for a Guid that never entered the
            // table, such as a group sharing no node with the other mapping.
            if (groupGuidToIsMaterialGroupDictionary[groupGuid])
            {
                return materialJointIntersectionTable.GetValuesForKeyA(groupGuid);
            }
            else
            {
                return materialJointIntersectionTable.GetValuesForKeyB(groupGuid);
            }
        }

        public IList<Exchange.Scene.SceneNodeId> GetIntersectionNodeIds(Guid materialGroupGuid, Guid jointGroupGuid)
        {
            CheckValidity();

            // Both keys are checked first, so an unknown group yields an empty list instead of
            // reaching GetValues.
            if (materialJointIntersectionTable.ContainsKeyA(materialGroupGuid) &&
                materialJointIntersectionTable.ContainsKeyB(jointGroupGuid))
            {
                return materialJointIntersectionTable.GetValues(materialGroupGuid, jointGroupGuid);
            }
            else
            {
                return new List<Exchange.Scene.SceneNodeId>();
            }
        }

        #endregion

        #region Implementation

        private void OnMappingModified(object sender, ImportMappingEventArgs e)
        {
            isDirty = true;
        }

        private void CheckValidity()
        {
            // Rebuilds with the stored mappings and data store, which also clears isDirty and
            // reattaches the event handlers.
            if (isDirty)
            {
                Rebuild(materialMapping, jointMapping, importDataStore);
            }
        }

        #endregion
    }
}
