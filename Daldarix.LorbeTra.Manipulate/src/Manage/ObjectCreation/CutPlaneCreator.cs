using System;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Manipulate;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    /// <summary>
    /// Minimal staged creator for Cut Plane data model.
    /// </summary>
    class CutPlaneCreator : StagedNodeCreator<ICutPlaneDataModel>
    {
        public CutPlaneCreator(IObjectNameManager objectNameManager, IProjectSelection projectSelection, IProjectCurrents projectCurrents)
            : base(objectNameManager, projectSelection, projectCurrents) { }

        /// <summary>
        /// Create a CutPlaneDataModel, optionally using an existing one for defaults.
        /// </summary>
        protected override ICutPlaneDataModel CreateInternal()
        {
            // Defaults come from the first plane in the current model set, not the most recent
            // one, so every new plane copies the first plane's cap settings.
            var preferred = GetACutPlaneDataModel();

            // With no existing plane, the cap starts disabled and mid-grey (0.5 in each channel).
            var dm = new CutPlaneDataModel
            {
                Name = objectNameManager.CreateName(typeof(CutPlaneDataModel), "Cut Plane"),
                CapEnabled = preferred?.CapEnabled ?? false,
                CapColor = preferred?.CapColor ?? new Color3F(0.5f, 0.5f, 0.5f)
            };
            return dm;
        }

        /// <summary>
        /// Not supported for this staged creator.
        /// </summary>
        protected override ICutPlaneDataModel CreateInternalWithPath(string pathIn)
        {
            throw new NotImplementedException("CreateInternalWithPath not implemented for ICutPlaneDataModel");
        }

        /// <summary>
        /// Add the new CutPlane to the current model set.
        /// </summary>
        protected override void AddToDocument(ICutPlaneDataModel dataModel, IChanger changer)
        {
            // This collection is the one GetACutPlaneDataModel reads.
            changer.AddReference(projectCurrents.CurrentModelSet, "CutPlanes", dataModel);
        }

        private ICutPlaneDataModel GetACutPlaneDataModel()
        {
            var modelSet = projectCurrents?.CurrentModelSet;
            // Returns null when there is no model set or it has no cut planes.
            return modelSet?.CutPlanes.FirstOrDefault();
        }
    }
}
