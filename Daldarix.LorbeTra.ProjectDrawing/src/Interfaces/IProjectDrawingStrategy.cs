/*
 * Extends a drawing strategy with document-level state: its context, data provider, currents,
 * selection, asset accessor and motion blur settings. Initialize takes the currents, selection and
 * asset accessor in one call. SimpleCurrents and Selection also have setters, while AssetAccessor
 * stays read-only.
 */
using System.Collections.Generic;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
    public interface IProjectDrawingStrategy : IDrawingStrategy
    {
        IDocumentBaseContext DocumentContext { get; }
        IDataProvider DataProvider { get; }
        ISimpleCurrents SimpleCurrents { get; set; }
        void Initialize(ISimpleCurrents currents, IEnumerable<IBaseDataModel> selections, IAssetAccessor assetAccessor);
        IEnumerable<IBaseDataModel> Selection { get; set; }
        IAssetAccessor AssetAccessor { get; }
        /// <summary>
        /// This is read-only here, while IViewportProjectDrawingStrategy re-declares it with a
        /// setter.
        /// </summary>
        bool ForceHideEnvironment { get; }
        float MotionBlurSampleTime { get; set; }
        bool EnableMotionBlur { get; set; }
    }
}
