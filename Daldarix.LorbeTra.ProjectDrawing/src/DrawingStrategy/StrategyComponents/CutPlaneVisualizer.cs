/*
 * Draws each selected cut plane as a faint white square sized to the models it cuts. The document
 * context is not set in the constructor. It is copied from the provider each time the provider
 * raises DocumentContextChanged. ShowSelectedCutPlanes uses it to get model helpers, joins the
 * world bounds of the set's active and enabled models, and then adds one transparent quad per
 * shown plane to the pass's draw list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    /// <summary>
    ///  Class to handle the visualization drawing of a selected cut plane.
    /// </summary>
    public class CutPlaneVisualizer
    {
        #region Fields

        private readonly IToolKit toolKit;
        private readonly IProjectDocumentContextProvider documentContextProvider;
        /// <summary>
        /// This field stays null until DocumentContextChanged has fired at least once.
        /// ShowSelectedCutPlanes reads it without a check.
        /// </summary>
        private IDocumentBaseContext documentContext;

        #endregion

        #region Constructor

        public CutPlaneVisualizer(IToolKit toolKit, IProjectDocumentContextProvider documentContextProvider)
        {
            this.toolKit = toolKit;
            this.documentContextProvider = documentContextProvider;

            documentContextProvider.DocumentContextChanged += DocumentContextProviderDocumentContextChanged;

        }

        private void DocumentContextProviderDocumentContextChanged(object sender, EventArgs e)
        {
            documentContext = documentContextProvider.DocumentContext;
        }
        #endregion

        #region Public Methods
        public void ShowSelectedCutPlanes(IModelSetDataModel modelSetDataModel,
           IEnumerable<ICutPlaneDataModel> cutPlanes,
           IProjectDrawingStrategy strategy, IDrawingPass pass)
        {
            //Only draw during the original or the forward pass
            if ((pass.DrawingPassType != DrawingPassTypes.Original) && (pass.DrawingPassType != DrawingPassTypes.Forward)) return;

            // A plane is shown only if it is active, enabled and belongs to this model set;
            // selected planes from other sets are dropped.
            var cutPlanesToShow = cutPlanes.Where(cp => cp.Active && cp.Enabled && modelSetDataModel.CutPlanes.Contains(cp)).ToList();
            if (!cutPlanesToShow.Any()) return;

            var modelHelper = documentContext.Get<IModelHelpers>();

            var combinedModelBounds = Common.Base.GeometryMath.AxisAlignedBoundingBox.Empty;
            foreach (var s in modelSetDataModel.Models.Where(m => m.Active && m.Enabled))
            {
                combinedModelBounds.Union(modelHelper.GetModelInstanceWorldSpaceBoundingBox(s).GetBoundingBox());
            }

            // Inverted bounds mean no model extent was gathered, so there is nothing to size the
            // squares against.
            if (combinedModelBounds.IsInverted()) return;

            foreach (var cutPlaneDataModel in cutPlanesToShow)
            {
                var worldMatrix = cutPlaneDataModel.GetWorldMatrixWithMotionOffset(strategy.MotionBlurSampleTime);
                var plane = Common.Base.GeometryMath.Plane.FromNormalAndPoint(worldMatrix.c, worldMatrix.d);

                // The square is centred where the models' centre projects onto the plane, so it
                // sits over the models even when the plane's own origin is far from them.
                var modelCenterOnPlane = plane.ProjectToPlane(combinedModelBounds.GetCenter(), 0f);
                var modelRadiusX = combinedModelBounds.CalculateAxialRadius(worldMatrix.a);
                var modelRadiusY = combinedModelBounds.CalculateAxialRadius(worldMatrix.b);

                // Padding adds 20% with a floor of 1 on the first axis and 0.2 on the second. For
                // example, a radius of 10 grows to 12, a radius of 3 grows to 4, and a second-axis
                // radius of 0.5 grows to 0.7.
                modelRadiusX += MathHelpers.Maximum(1.0f, modelRadiusX * 0.2f);
                modelRadiusY += MathHelpers.Maximum(0.2f, modelRadiusY * 0.2f);

                // The a and b axes are scaled by the padded radii and go in the first and third
                // slots, with the normal c in the second slot.
                var displayMatrix = new Common.Base.Types.Matrix34(worldMatrix.a * modelRadiusX,
                                                                   worldMatrix.c,
                                                                   worldMatrix.b * modelRadiusY,
                                                                   modelCenterOnPlane);

                // Cutting planes are turned off for this draw, so the square is not clipped by the
                // planes it depicts.
                var drawState = new Common.Graphics.Material.DrawState { EnableCuttingPlanes = false };
                // White at 0.2 alpha is drawn in the Normal transparency sub-list, so the models
                // stay visible through the square.
                var material = new ColorMaterial() { Color = new Common.Base.Types.Color4F(1f, 1f, 1f, 0.2f) };
                pass.DrawList.AddDrawable(material, toolKit.FlatSquare, displayMatrix, null, null, false,
                    Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.GetTransparencySubListCategory(Common.Graphics.Direct3DWrapper.TransparencySortingOrder.Normal));
            }
        }


        #endregion
    }
}
