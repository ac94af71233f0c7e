/*
 * Root data model of a project. It holds lists of worlds, configurations and render jobs, an
 * inventory, and several render flags whose setters raise property-changed notifications. The
 * lists can only be added to through this class's Add methods; they are exposed outward as
 * observable enumerables. DataReferences reports the lists' contents and the inventory as child
 * data models, and Clone gives the copy its own cloned lists.
 */
using System;
using System.Collections.Generic;
 using System.Reflection;
using Daldarix.Common.Base.Types;
 using Daldarix.Common.Project.Base;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ProjectDataModel : BaseDataModel, IProjectDataModel
    {
        #region Private fields

        /// <summary>
        /// The three list fields are not readonly because Clone has to reassign them on the copy.
        /// </summary>
        private ObservableList<IWorldDataModel> worlds = new ObservableList<IWorldDataModel>();
        private ObservableList<IConfigurationDataModel> configurations = new ObservableList<IConfigurationDataModel>();
        private ObservableList<IRenderJobDm> renderJobs = new ObservableList<IRenderJobDm>();

        #endregion

        #region Public properties

        public IObservableEnumerable<IRenderProfile> RenderProfiles { get; private set; }

        /// <summary>
        /// Unlike the flag setters below, this setter raises the notification on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public string LastExportedHypershotFile
        {
            get { return lastExportedHypershotFile; }
            set
            {
                lastExportedHypershotFile = value;
                RaiseThisPropertyChanged("LastExportedHypershotFile");
            }
        }
        private string lastExportedHypershotFile;

        public bool EnableCausticSampling
        {
            get { return enableCausticSampling; }
            set
            {
                // The equality check stops assigning an unchanged value from raising a
                // notification; the next two flags work the same way.
                if (enableCausticSampling == value) return;

                enableCausticSampling = value;
                RaiseThisPropertyChanged("EnableCausticSampling");
            }
        }
        private bool enableCausticSampling = false;

        public bool EnableArchitecturalSampling
        {
            get { return enableArchitecturalSampling; }
            set
            {
                if (enableArchitecturalSampling == value) return;

                enableArchitecturalSampling = value;
                RaiseThisPropertyChanged("EnableArchitecturalSampling");
            }
        }
        private bool enableArchitecturalSampling = false;

        public bool EnableRefractBackplate
        {
            get { return enableRefractBackplate; }
            set
            {
                if (enableRefractBackplate == value) return;

                enableRefractBackplate = value;
                RaiseThisPropertyChanged("EnableRefractBackplate");
            }
        }
        private bool enableRefractBackplate = false;

        public IObservableEnumerable<IWorldDataModel> Worlds { get { return worlds; } }

        public void AddWorld(IWorldDataModel world)
        {
            worlds.Add(world);
        }

        public IObservableEnumerable<IConfigurationDataModel> Configurations { get { return configurations; } }

        public void AddConfiguration(IConfigurationDataModel conf)
        {
            configurations.Add(conf);
        }
        public IObservableEnumerable<IRenderJobDm> RenderJobs { get { return renderJobs; } }

        /// <summary>
        /// Adds to RenderJobs; the method name is kept as it is.
        /// </summary>
        public void AddCRenderJob(IRenderJobDm jobDm)
        {
            renderJobs.Add(jobDm);
        }

        /// <summary>
        /// The setter always raises "Inventory", even if the same instance is assigned again. Clone
        /// does not replace this reference.
        /// </summary>
        public IInventoryDataModel Inventory
        {
            get
            {
                return inventory;
            }
            set
            {
                inventory = value;
                RaiseThisPropertyChanged("Inventory");
            }
        }
        private IInventoryDataModel inventory;

        #endregion

        #region IBaseDataModel excess
        /// <summary>
        /// Yields lazily in a fixed order: worlds, configurations, render jobs, then the inventory.
        /// The inventory is skipped when it is null, so an empty project yields nothing.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                foreach (var x in Worlds)
                    yield return x;
                foreach (var x in Configurations)
                    yield return x;
                foreach (var x in RenderJobs)
                    yield return x;
                if (Inventory != null)
                    yield return Inventory;
            }
        }

        /// <summary>
        /// After base.Clone, each list field on the copy is replaced by the Clone() of this
        /// instance's list. Inventory, the flags and RenderProfiles are left as base.Clone set
        /// them.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            var result = (ProjectDataModel)base.Clone(replaceGuid);
            result.worlds = (ObservableList<IWorldDataModel>)worlds.Clone();
            result.configurations = (ObservableList<IConfigurationDataModel>)configurations.Clone();
            result.renderJobs = (ObservableList<IRenderJobDm>)renderJobs.Clone();
            return result;
        }


        #endregion

        public ProjectDataModel() { }
    }
}
