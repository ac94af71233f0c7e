/*
 * Stores a configuration as a scene-graph node: Configure flags set next to GUIDs for a model set,
 * scene, background, two plates and a camera, plus optional lists of part, model and cut plane
 * records. GetAllReferencedNodes gathers the GUIDs these fields hold, and ChangeGuidReference
 * rewrites any that equal an old GUID. Both methods walk the same fields in the same order, so a
 * GUID field added to the node needs handling in both to keep reporting and remapping consistent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ConfigurationNode : BaseNode
    {
        /// <summary>
        /// Every Configure flag starts true and Locked false; the three record lists stay null and
        /// each GUID stays Guid.Empty until assigned.
        /// </summary>
        public ConfigurationNode()
        {
            Locked = false;
            ConfigureModelSet = true;
            ConfigureScene = true;
            ConfigureBackground = true;
            ConfigureBackgroundPlate = true;
            ConfigureForegroundPlate = true;
            ConfigureCamera = true;
        }

        public bool Locked { get; set; }

        public bool ConfigureModelSet { get; set; }

        public Guid ModelSetGuid { get; set; }

        public bool ConfigureScene { get; set; }

        public Guid SceneGuid { get; set; }

        public bool ConfigureBackground { get; set; }

        public Guid BackgroundGuid { get; set; }

        public bool ConfigureBackgroundPlate { get; set; }

        public Guid ForegroundPlateGuid { get; set; }

        public bool ConfigureForegroundPlate { get; set; }

        public Guid BackgroundPlateGuid { get; set; }

        public bool ConfigureCamera { get; set; }

        public Guid CameraGuid { get; set; }
        
        /// <summary>
        /// This list and the two below may be null; both GUID methods test for null before
        /// iterating, so null acts like an empty list.
        /// </summary>
        public List<ConfigurationPartRecord> PartRecords { get; set; }

        public List<ConfigurationModelRecord> ModelRecords { get; set; }

        public List<ConfigurationCutPlaneRecord> CutPlaneRecords { get; set; }

        #region IBaseNode Members

        /// <summary>
        /// Builds a new list on each call and keeps duplicates, so a GUID held by two fields or
        /// records appears twice.
        /// </summary>
        public override IList<Guid> GetAllReferencedNodes()
        {
            var allGuids = new List<Guid>();

            // These six are added even when unset, so the result always has at least six entries;
            // a freshly constructed node returns six Guid.Empty values.
            allGuids.Add(ModelSetGuid);
            allGuids.Add(SceneGuid);
            allGuids.Add(BackgroundGuid);
            allGuids.Add(ForegroundPlateGuid);
            allGuids.Add(BackgroundPlateGuid);
            allGuids.Add(CameraGuid);

            // Unlike the six fields above, record GUIDs are added only when set, so one part
            // record adds zero, one or two entries.
            if (PartRecords != null)
            {
                foreach (ConfigurationPartRecord partRecord in PartRecords)
                {                    
                    if (partRecord.PartGuid != Guid.Empty)
                    {
                        allGuids.Add(partRecord.PartGuid);
                    }

                    if (partRecord.PartMaterial != Guid.Empty)
                    {
                        allGuids.Add(partRecord.PartMaterial);
                    }
                }
            }

            if (ModelRecords != null)
            {
                foreach (ConfigurationModelRecord modelRecord in ModelRecords)
                {
                    if (modelRecord.ModelGuid != Guid.Empty)
                    {
                        allGuids.Add(modelRecord.ModelGuid);
                    }
                }
            }

            if (CutPlaneRecords != null)
            {
                foreach (ConfigurationCutPlaneRecord cutplaneRecord in CutPlaneRecords)
                {
                    if (cutplaneRecord.CutPlaneGuid != Guid.Empty)
                    {
                        allGuids.Add(cutplaneRecord.CutPlaneGuid);
                    }
                }
            }

            return allGuids;
        }
        /// <summary>
        /// Every field and record is checked on its own with no early exit, so all matches are
        /// replaced in place. If oldGuid is Guid.Empty, every unset field and record GUID receives
        /// newGuid.
        /// </summary>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            if (ModelSetGuid == oldGuid)
            {
                ModelSetGuid = newGuid;
            }
            if (SceneGuid == oldGuid)
            {
                SceneGuid = newGuid;
            }
            if (BackgroundGuid == oldGuid)
            {
                BackgroundGuid = newGuid;
            }
            if (ForegroundPlateGuid == oldGuid)
            {
                ForegroundPlateGuid = newGuid;
            }
            if (BackgroundPlateGuid == oldGuid)
            {
                BackgroundPlateGuid = newGuid;
            }
            if (CameraGuid == oldGuid)
            {
                CameraGuid = newGuid;
            }


            if (PartRecords != null)
            {
                foreach (ConfigurationPartRecord partRecord in PartRecords)
                {
                    if (partRecord.PartGuid == oldGuid)
                    {
                        partRecord.PartGuid = newGuid;
                    }

                    if (partRecord.PartMaterial == oldGuid)
                    {
                        partRecord.PartMaterial = newGuid;
                    }
                }
            }

            if (ModelRecords != null)
            {
                foreach (ConfigurationModelRecord modelRecord in ModelRecords)
                {
                    if (modelRecord.ModelGuid == oldGuid)
                    {
                        modelRecord.ModelGuid = newGuid;
                    }
                }
            }

            if (CutPlaneRecords != null)
            {
                foreach (ConfigurationCutPlaneRecord cutplaneRecord in CutPlaneRecords)
                {
                    if (cutplaneRecord.CutPlaneGuid == oldGuid)
                    {
                        cutplaneRecord.CutPlaneGuid = newGuid;
                    }
                }
            }
        }
        #endregion
    }
}
