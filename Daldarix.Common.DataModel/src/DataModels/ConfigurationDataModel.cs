/*
 * Holds one configuration: six on/off flags, six optional references to single data models, and
 * three lists of records that point at part, material, model and cut-plane data models along with
 * their visibility, opacity, shadow-catcher or active settings. Every property setter stores its
 * value and then raises a property-changed notification through the base class. LinkReferences
 * lists every non-null data model the configuration points at. Clone copies the records into new
 * record objects that still point at the same data models. RemoveHiddenReferences and
 * RewriteHiddenReferences drop or retarget records that point at a given data model or at keys of
 * a mapping.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.Interfaces;
    using System;
    using System.Collections.Generic;

    [Serializable, System.Reflection.Obfuscation(Exclude=true)]
    public class ConfigurationDataModel : BaseDataModel, IConfigurationDataModel, IBaseDataModel, System.ComponentModel.INotifyPropertyChanged, ICloneableWithGuids
    {
        private bool locked;
        /// <summary>
        /// Each configureX flag sits beside its matching reference field, but the flags are only
        /// stored and notified here: LinkReferences, Clone and the two hidden-reference methods
        /// never read them.
        /// </summary>
        private bool configureModelSet;
        private IModelSetDataModel modelSetDataModel;
        private bool configureScene;
        private ISceneDataModel sceneDataModel;
        private bool configureBackground;
        private IBackgroundDataModel backgroundDataModel;
        private bool configureBackgroundPlate;
        private IBackgroundPlateDataModel backgroundPlateDataModel;
        private bool configureForegroundPlate;
        private IForegroundPlateDataModel foregroundPlateDataModel;
        private bool configureCamera;
        private ICameraDataModel cameraDataModel;
        /// <summary>
        /// The three record lists start out empty but can become null through their setters, which
        /// is why every method below checks them for null before use.
        /// </summary>
        private List<ConfigurationDataModelPartRecord> partRecords = new List<ConfigurationDataModelPartRecord>();
        private List<ConfigurationDataModelModelRecord> modelRecords = new List<ConfigurationDataModelModelRecord>();
        private List<ConfigurationDataModelCutPlaneRecord> cutPlaneRecords = new List<ConfigurationDataModelCutPlaneRecord>();

        public bool ConfigureBackground
        {
            get => 
                this.configureBackground;
            // The notification is raised on every assignment, even when the new value equals the
            // old one.
            set
            {
                this.configureBackground = value;
                base.RaiseThisPropertyChanged("ConfigureBackground");
            }
        }

        public bool ConfigureBackgroundPlate
        {
            get => 
                this.configureBackgroundPlate;
            set
            {
                this.configureBackgroundPlate = value;
                base.RaiseThisPropertyChanged("ConfigureBackgroundPlate");
            }
        }

        public bool ConfigureCamera
        {
            get => 
                this.configureCamera;
            set
            {
                this.configureCamera = value;
                base.RaiseThisPropertyChanged("ConfigureCamera");
            }
        }

        public bool ConfigureForegroundPlate
        {
            get => 
                this.configureForegroundPlate;
            set
            {
                this.configureForegroundPlate = value;
                base.RaiseThisPropertyChanged("ConfigureForegroundPlate");
            }
        }

        public bool ConfigureModelSet
        {
            get => 
                this.configureModelSet;
            set
            {
                this.configureModelSet = value;
                base.RaiseThisPropertyChanged("ConfigureModelSet");
            }
        }

        public bool ConfigureScene
        {
            get => 
                this.configureScene;
            set
            {
                this.configureScene = value;
                base.RaiseThisPropertyChanged("ConfigureScene");
            }
        }

        /// <summary>
        /// Built lazily with yield, so the lists are read only while a caller enumerates, and
        /// adding or removing records during that enumeration makes the List enumerator throw. The
        /// order is fixed: model set, scene, camera, background, background plate, foreground
        /// plate, then the record targets. The configure flags filter nothing, and duplicates are
        /// not removed, so a material used by two part records is yielded twice.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                if (this.modelSetDataModel != null)
                {
                    yield return this.modelSetDataModel;
                }
                if (this.sceneDataModel != null)
                {
                    yield return this.sceneDataModel;
                }
                if (this.cameraDataModel != null)
                {
                    yield return this.cameraDataModel;
                }
                if (this.backgroundDataModel != null)
                {
                    yield return this.backgroundDataModel;
                }
                if (this.backgroundPlateDataModel != null)
                {
                    yield return this.backgroundPlateDataModel;
                }
                if (this.foregroundPlateDataModel != null)
                {
                    yield return this.foregroundPlateDataModel;
                }
                if (this.partRecords != null)
                {
                    foreach (ConfigurationDataModelPartRecord p in this.partRecords)
                    {
                        if (p.PartDataModel != null)
                        {
                            yield return p.PartDataModel;
                        }
                    }
                    // A second pass over the same list places all parts before all materials: for
                    // records (P1, A) and (P2, B) the output is P1, P2, A, B, not P1, A, P2, B.
                    foreach (ConfigurationDataModelPartRecord p in this.partRecords)
                    {
                        if (p.PartMaterial != null)
                        {
                            yield return p.PartMaterial;
                        }
                    }
                }
                if (this.modelRecords != null)
                {
                    foreach (ConfigurationDataModelModelRecord m in this.modelRecords)
                    {
                        if (m.ModelDataModel != null)
                        {
                            yield return m.ModelDataModel;
                        }
                    }
                }
                if (this.cutPlaneRecords != null)
                {
                    foreach (ConfigurationDataModelCutPlaneRecord c in this.cutPlaneRecords)
                    {
                        if (c.CutPlaneDataModel != null)
                        {
                            yield return c.CutPlaneDataModel;
                        }
                    }
                }
            }
        }

        public bool Locked
        {
            get => 
                this.locked;
            set
            {
                this.locked = value;
                base.RaiseThisPropertyChanged("Locked");
            }
        }

        public List<ConfigurationDataModelPartRecord> PartRecords
        {
            get => 
                this.partRecords;
            // The setter copies the given list, so later changes to the caller's list don't reach
            // this model. The getter, however, hands out the internal list itself, and Add or
            // Remove made through it raises no notification.
            set
            {
                if (value != null)
                {
                    this.partRecords = new List<ConfigurationDataModelPartRecord>(value);
                }
                else
                {
                    // Null stays null rather than becoming an empty list; every reader of this
                    // field has to allow for that.
                    this.partRecords = null;
                }
                base.RaiseThisPropertyChanged("PartRecords");
            }
        }

        public List<ConfigurationDataModelModelRecord> ModelRecords
        {
            get => 
                this.modelRecords;
            set
            {
                if (value != null)
                {
                    this.modelRecords = new List<ConfigurationDataModelModelRecord>(value);
                }
                else
                {
                    this.modelRecords = null;
                }
                base.RaiseThisPropertyChanged("ModelRecords");
            }
        }

        public List<ConfigurationDataModelCutPlaneRecord> CutPlaneRecords
        {
            get => 
                this.cutPlaneRecords;
            set
            {
                if (value != null)
                {
                    this.cutPlaneRecords = new List<ConfigurationDataModelCutPlaneRecord>(value);
                }
                else
                {
                    this.cutPlaneRecords = null;
                }
                base.RaiseThisPropertyChanged("CutPlaneRecords");
            }
        }

        /// <summary>
        /// Null may be assigned here; LinkReferences then leaves this slot out.
        /// </summary>
        public IModelSetDataModel ModelSetDataModel
        {
            get => 
                this.modelSetDataModel;
            set
            {
                this.modelSetDataModel = value;
                base.RaiseThisPropertyChanged("ModelSetDataModel");
            }
        }

        public ISceneDataModel SceneDataModel
        {
            get => 
                this.sceneDataModel;
            set
            {
                this.sceneDataModel = value;
                base.RaiseThisPropertyChanged("SceneDataModel");
            }
        }

        public ICameraDataModel CameraDataModel
        {
            get => 
                this.cameraDataModel;
            set
            {
                this.cameraDataModel = value;
                base.RaiseThisPropertyChanged("CameraDataModel");
            }
        }

        public IBackgroundDataModel BackgroundDataModel
        {
            get => 
                this.backgroundDataModel;
            set
            {
                this.backgroundDataModel = value;
                base.RaiseThisPropertyChanged("BackgroundDataModel");
            }
        }

        public IBackgroundPlateDataModel BackgroundPlateDataModel
        {
            get => 
                this.backgroundPlateDataModel;
            set
            {
                this.backgroundPlateDataModel = value;
                base.RaiseThisPropertyChanged("BackgroundPlateDataModel");
            }
        }

        public IForegroundPlateDataModel ForegroundPlateDataModel
        {
            get => 
                this.foregroundPlateDataModel;
            set
            {
                this.foregroundPlateDataModel = value;
                base.RaiseThisPropertyChanged("ForegroundPlateDataModel");
            }
        }

        /// <summary>
        /// Only the three record lists are handled here; whatever else the clone holds, including
        /// the six single references, comes from base.Clone.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            ConfigurationDataModel clone = (ConfigurationDataModel) base.Clone(replaceGuid);
            // Assigning fresh lists first gives the clone lists of its own, so the Add calls below
            // can't alter this instance's lists. A null list on this instance becomes an empty
            // list on the clone.
            clone.PartRecords = new List<ConfigurationDataModelPartRecord>();
            clone.ModelRecords = new List<ConfigurationDataModelModelRecord>();
            clone.CutPlaneRecords = new List<ConfigurationDataModelCutPlaneRecord>();
            if (this.partRecords != null)
            {
                using (List<ConfigurationDataModelPartRecord>.Enumerator enumerator = this.partRecords.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ConfigurationDataModelPartRecord current = enumerator.Current;
                        // Each record is a new object, so editing a record on the clone leaves
                        // this instance's record alone, yet PartDataModel and PartMaterial still
                        // point at the same data model instances as before. Only the properties
                        // listed here are carried over; any other record property keeps its
                        // default value in the clone.
                        ConfigurationDataModelPartRecord item = new ConfigurationDataModelPartRecord {
                            PartDataModel = current.PartDataModel,
                            DoConfigureVisibility = current.DoConfigureVisibility,
                            VisibleOpacity = current.VisibleOpacity,
                            Visible = current.Visible,
                            ShadowCatcherEnabled = current.ShadowCatcherEnabled,
                            ShadowCatcherIntensity = current.ShadowCatcherIntensity,
                            ShadowCatcherReflection = current.ShadowCatcherReflection,
                            ShadowCatcherRoughness = current.ShadowCatcherRoughness,
                            DoConfigureMaterial = current.DoConfigureMaterial,
                            PartMaterial = current.PartMaterial
                        };
                        // Added through the getter, which returns the list assigned above, so no
                        // notification is raised per record.
                        clone.PartRecords.Add(item);
                    }
                }
            }
            if (this.modelRecords != null)
            {
                using (List<ConfigurationDataModelModelRecord>.Enumerator enumerator2 = this.modelRecords.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        ConfigurationDataModelModelRecord current = enumerator2.Current;
                        // Same pattern as for parts: a new record that shares ModelDataModel, with
                        // only visibility and opacity copied.
                        ConfigurationDataModelModelRecord item = new ConfigurationDataModelModelRecord {
                            ModelDataModel = current.ModelDataModel,
                            VisibleOpacity = current.VisibleOpacity,
                            Visible = current.Visible
                        };
                        clone.ModelRecords.Add(item);
                    }
                }
            }
            if (this.cutPlaneRecords != null)
            {
                using (List<ConfigurationDataModelCutPlaneRecord>.Enumerator enumerator3 = this.cutPlaneRecords.GetEnumerator())
                {
                    while (enumerator3.MoveNext())
                    {
                        ConfigurationDataModelCutPlaneRecord current = enumerator3.Current;
                        // Cut-plane records carry just their target and the Active flag.
                        ConfigurationDataModelCutPlaneRecord item = new ConfigurationDataModelCutPlaneRecord {
                            CutPlaneDataModel = current.CutPlaneDataModel,
                            Active = current.Active
                        };
                        clone.CutPlaneRecords.Add(item);
                    }
                }
            }
            return clone;
        }

        /// <summary>
        /// Matches by reference, and only against the record lists; the six single references are
        /// left as they are. A part record is removed when either its part or its material matches,
        /// so removing material A drops the whole record (P1, A), together with its visibility and
        /// shadow-catcher settings.
        /// </summary>
        public override void RemoveHiddenReferences(IBaseDataModel baseDataModel)
        {
            if (this.partRecords != null)
            {
                this.partRecords.RemoveAll(p => (p.PartDataModel == baseDataModel) || (p.PartMaterial == baseDataModel));
            }
            if (this.modelRecords != null)
            {
                this.modelRecords.RemoveAll(m => m.ModelDataModel == baseDataModel);
            }
            if (this.cutPlaneRecords != null)
            {
                this.cutPlaneRecords.RemoveAll(c => c.CutPlaneDataModel == baseDataModel);
            }
        }

        /// <summary>
        /// Edits the existing record objects in place rather than replacing them, so any holder of
        /// a record sees the new target. Records whose target is null, or not a key in the mapping,
        /// keep their target. The six single references are not rewritten here.
        /// </summary>
        public override void RewriteHiddenReferences(IDictionary<IBaseDataModel, IBaseDataModel> mapping)
        {
            if (this.partRecords != null)
            {
                using (List<ConfigurationDataModelPartRecord>.Enumerator enumerator = this.partRecords.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ConfigurationDataModelPartRecord p = enumerator.Current;
                        if ((p.PartDataModel != null) && mapping.ContainsKey(p.PartDataModel))
                        {
                            // The as cast turns a mapped value of another type into null. A part
                            // mapped to a material therefore ends with a null PartDataModel
                            // instead of raising an exception, and a null value in the mapping
                            // also leaves null.
                            p.PartDataModel = mapping[p.PartDataModel] as IPartInstanceDataModel;
                        }
                        if ((p.PartMaterial != null) && mapping.ContainsKey(p.PartMaterial))
                        {
                            p.PartMaterial = mapping[p.PartMaterial] as IInventoryMaterialDataModel;
                        }
                    }
                }
            }
            if (this.modelRecords != null)
            {
                using (List<ConfigurationDataModelModelRecord>.Enumerator enumerator2 = this.modelRecords.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        ConfigurationDataModelModelRecord m = enumerator2.Current;
                        // ContainsKey is checked before the indexer because the indexer of a
                        // standard Dictionary throws for a missing key.
                        if ((m.ModelDataModel != null) && mapping.ContainsKey(m.ModelDataModel))
                        {
                            m.ModelDataModel = mapping[m.ModelDataModel] as IModelInstanceDataModel;
                        }
                    }
                }
            }
            if (this.cutPlaneRecords != null)
            {
                using (List<ConfigurationDataModelCutPlaneRecord>.Enumerator enumerator3 = this.cutPlaneRecords.GetEnumerator())
                {
                    while (enumerator3.MoveNext())
                    {
                        ConfigurationDataModelCutPlaneRecord c = enumerator3.Current;
                        if ((c.CutPlaneDataModel != null) && mapping.ContainsKey(c.CutPlaneDataModel))
                        {
                            c.CutPlaneDataModel = mapping[c.CutPlaneDataModel] as ICutPlaneDataModel;
                        }
                    }
                }
            }
        }
    }
}
