/*
 * Holds a render job's info and its output list, and re-raises each output item's FileInfo change
 * as this model's own property change. The output setter keeps the change-handler subscriptions in
 * step with whichever output collection is current.
 */
using System.ComponentModel;
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Project.Nodes;
using System;

namespace Daldarix.Common.DataModel.RenderJob
{
    [Serializable]
    public class RenderJobDm : BaseDataModel, IRenderJobDm
    {
        private IRenderOutputDm _renderOutputDm;

        public RenderJobDm()
        {
            RenderOutputDm = new RenderOutputDm();
            JobInfoDm = new VizJobInfoDm();
        }
        
        public IVizJobInfoDm JobInfoDm { get; set; }

        public IRenderOutputDm RenderOutputDm
        {
            get { return _renderOutputDm; }
            // Unhooks every item of the old output before storing and hooking the new one, so
            // replaced outputs stop raising events here; each item must be an OutputItemDm or the
            // cast throws.
            set
            {
                if (_renderOutputDm != null)
                {
                    foreach (var o in _renderOutputDm)
                    {
                        ((OutputItemDm)o).PropertyChanged -= OutputItemDmPropertyChanged;
                    }
                }
                _renderOutputDm = value;
                if (_renderOutputDm != null)
                {
                    foreach (var o in _renderOutputDm)
                    {
                        ((OutputItemDm)o).PropertyChanged += OutputItemDmPropertyChanged;
                    }
                }

                RaiseThisPropertyChanged(nameof(RenderOutputDm));
            }
        }

        /// <summary>
        /// Null whenever the job info or any settings level along the chain is null.
        /// </summary>
        public string Name => JobInfoDm?.RenderOutputSettings?.OutputSettings?.JobName;

        private void OutputItemDmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("FileInfo"))
            {
                RaisePropertyChanged(e.PropertyName);
            }
        }
    }
}
