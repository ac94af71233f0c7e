/*
 * Adds path geometry for car physics to a drawing pass. Each path point gets a flat square and a
 * numbered text label, and each pair of consecutive points gets a line. ShowPhysicsPath walks the
 * model's points in order, calling ShowPhysicsPoint with a running sequence number and
 * ShowPhysicsTransit for every pair after the first. The visualizer also tracks the provider's
 * document context through its change event, keeping the latest context in a field.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using System;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class PhysicsPathVisualizer
    {
        private readonly IToolKit toolKit;
        private readonly IProjectDocumentContextProvider documentContextProvider;
        private readonly ITextOverlayData textOverlayData;
        private IDocumentBaseContext documentContext;

        public PhysicsPathVisualizer(IToolKit toolKit, IProjectDocumentContextProvider documentContextProvider, ITextOverlayData textOverlayData)
        {
            this.toolKit = toolKit;
            this.textOverlayData = textOverlayData;
            this.documentContextProvider = documentContextProvider;
            documentContextProvider.DocumentContextChanged += DocumentContextProviderDocumentContextChanged;
        }

        void DocumentContextProviderDocumentContextChanged(object sender, System.EventArgs e)
        {
            documentContext = documentContextProvider.DocumentContext;
        }



        public void ShowPhysicsPath(IProjectDrawingStrategy strategy, IDrawingPass pass, IModelInstanceDataModel pathDataModel)
        {
            if (pathDataModel == null)
            {
                return;
            }
            // The model must implement IPhysicsColliderDataModel, because the direct cast throws
            // otherwise. Only car physics whose behavior is Path is drawn; any other physics or
            // behavior returns without drawing.
            var carPhysics = ((IPhysicsColliderDataModel)pathDataModel).UserPhysics as CarPhysics;
            if(carPhysics == null)
            {
                return;
            }
            if(carPhysics.Behavior != AutoDrivingBehavior.Path)
            {
                return;
            }
            
            // The sequence counts from zero. A path with points A, B and C draws three squares
            // labelled 1, 2 and 3, plus two lines: A to B and B to C.
            int sequence = 0;
            IPhysicsPointDataModel lastPoint = null;
            foreach (var point in pathDataModel.PathPoints)
            {
                ShowPhysicsPoint(strategy, pass, point, sequence);
                if(lastPoint != null)
                {
                    this.ShowPhysicsTransit(pass, lastPoint, point);
                }
                lastPoint = point;
                ++sequence;
            }
        }

        public void ShowPhysicsPoint(IProjectDrawingStrategy strategy, IDrawingPass pass, IPhysicsPointDataModel pointDataModel)
        {
            // Passing -1 draws the square without a text label.
            ShowPhysicsPoint(strategy, pass, pointDataModel, -1);
        }

        public void ShowPhysicsPoint(IProjectDrawingStrategy strategy, IDrawingPass pass, IPhysicsPointDataModel pointDataModel, int sequencenumber)
        {
            if (pointDataModel == null)
            {
                return;
            }
            var worldMatrix = pointDataModel.GetWorldMatrix();

            var material = new ColorMaterial() { Color = new Color4F(1, 1, 1, 0.8f) };
            var lineMat = worldMatrix;
            // Raises the square 0.01 units in Y over the point's own transform. The transit lines
            // use the same offset, so squares and lines sit at one height.
            lineMat.d.Y += 0.01f;
            var drawState = new DrawState();
            // Cutting planes are disabled for these markers, and the same setting is used for the
            // transit lines.
            drawState.EnableCuttingPlanes = false;
            // A pickable holding the point model is attached to the square; the transit lines get
            // no pickable.
            pass.DrawList.AddDrawable(material, toolKit.FlatSquare, lineMat, new PhysicsPathPointPickable() { Data = pointDataModel }, null, false, Guid.Empty, Guid.Empty, drawState);

            if (sequencenumber > -1)
            {
                // The text identifier combines the point name and sequence, e.g. "Stop_seq_0". The
                // shown text is the one-based number "1", offset by 1.5 in X and Z from the raised
                // position.
                var name = string.Format("{0}_seq_{1}", pointDataModel.Name, sequencenumber);
                textOverlayData.SetText(name, lineMat.d + new Float3(1.5, 0, 1.5), new Color4(255, 255, 0, 255), (sequencenumber + 1).ToString(), 1 );
            }
        }

        private void ShowPhysicsTransit(IDrawingPass pass, IPhysicsPointDataModel sourceDataModel, IPhysicsPointDataModel targetDataModel)
        {
            // If either end is missing, no line is drawn.
            if (sourceDataModel == null || targetDataModel == null)
            {
                return;
            }

            var sourceWorldMatrix = sourceDataModel.GetWorldMatrix();
            var targetWorldMatrix = targetDataModel.GetWorldMatrix();

            var material = new ColorMaterial() { Color = new Color4F(0.2f, 0.2f, 0.4f, 0.8f) };
            var startPos = sourceWorldMatrix.d;
            startPos.Y += 0.01f;
            var endPos = targetWorldMatrix.d;
            endPos.Y += 0.01f;
            var drawState = new DrawState();
            drawState.EnableCuttingPlanes = false;
            // DrawHelpers builds the line mesh's matrix from the two raised end positions.
            pass.DrawList.AddDrawable(material, toolKit.LineMesh, DrawHelpers.GetLineDrawingMatrix(startPos, endPos), null, null, false, Guid.Empty, Guid.Empty, drawState);
        }
    }
}
