using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.RenderJob
{
    /// <summary>
    /// A queued render job: its queue state and its output files.
    /// </summary>
    public interface IRenderJobDm : IBaseDataModel
    {
        IVizJobInfoDm JobInfoDm { get; set; }

        IRenderOutputDm RenderOutputDm { get; set; }
    }
}
