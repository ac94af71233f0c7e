using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Places decal projections by picking in a viewport, and finds the further parts a decal
    /// projects onto.
    /// </summary>
    public partial class DecalHelpers
    {
        /// <summary>
        /// Pixel size of the offscreen view from which the parts under a decal's projection are
        /// picked.
        /// </summary>
        private const int ProjectionSampleResolution = 256;

        /// <summary>
        /// Picks the part and surface point under mousePoint (screen coordinates) and puts the
        /// decal's projection there, in the picked part's mesh space: centred on the point with
        /// its projection axis (B) along the surface normal. The projection keeps its size; with
        /// preserveTangentSpace its A axis stays as close to the old one as the new normal
        /// allows, else it is kept level. A dropped decal takes the width its texture's aspect
        /// ratio gives its height. Returns false, changing nothing, when no part is hit.
        /// </summary>
        public bool DoPickingToComputeNewDecalProjection(IDrawControl targetControl, Point mousePoint,
            IDecalDataModel editingDataModel, bool preserveTangentSpace, IProgressState progressState, bool dropping)
        {
            Point controlPoint = targetControl.PointFromScreen(mousePoint);
            IPartInstanceDataModel part = PickPart(targetControl, controlPoint, progressState);
            if (part == null)
                return false;

            var ignoreNodes = new List<IBaseDataModel> { editingDataModel };
            Float3 position = projectDrawingManager.PickPosition(animationCurrents, assetAccessor, targetControl, controlPoint, ignoreNodes, progressState, out bool hitPosition);
            Float3 normal = projectDrawingManager.PickNormal(animationCurrents, assetAccessor, targetControl, controlPoint, ignoreNodes, progressState, out bool hitNormal);
            if (!hitPosition || !hitNormal)
                return false;

            Matrix34 meshWorld = part.GetMeshWorldMatrix();
            Matrix34 worldToMesh = meshWorld.Invert();
            Matrix34 oldProjection = editingDataModel.LocalSpaceProjection;

            // Normals go to mesh space through the transpose of the mesh's world matrix.
            Float3 b = Matrix34.Transpose(meshWorld).Transform3x3(normal).Normalize();
            Float3 reference = preserveTangentSpace && editingDataModel.Part != null
                ? worldToMesh.Transform3x3(editingDataModel.Part.GetMeshWorldMatrix().Transform3x3(oldProjection.A))
                : worldToMesh.Transform3x3(Float3.Cross(Float3.YAxis, normal));
            Float3 a = reference - b * Float3.Dot(reference, b);
            if (a.Magnitude() < 1e-5f)
            {
                a = Float3.Cross(System.Math.Abs(b.X) < 0.9f ? Float3.XAxis : Float3.ZAxis, b);
            }
            a = a.Normalize();
            Float3 c = Float3.Cross(a, b).Normalize();

            float heightLength = LengthOrOne(oldProjection.C);
            float widthLength = dropping ? heightLength * GetAspectRatioOf(editingDataModel) : LengthOrOne(oldProjection.A);

            Matrix34 projection = Matrix34.Identity;
            projection.A = a * widthLength;
            projection.B = b * LengthOrOne(oldProjection.B);
            projection.C = c * heightLength;
            projection.D = worldToMesh.Transform(position);

            using (uiChanger.BeginCompositeCommand())
            {
                if (editingDataModel.Part != part)
                {
                    uiChanger.ChangeProperty(editingDataModel, "Part", part);
                }
                uiChanger.ChangeProperty(editingDataModel, nameof(IDecalDataModel.LocalSpaceProjection), projection);
                if (editingDataModel.EnableMultiplePartProjection && editingDataModel.EnableAutomaticReprojection)
                {
                    DoMultiplePartDecalProjection(editingDataModel, progressState);
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the part under mousePoint (screen coordinates) and adds it to the further parts
        /// the decal projects onto, or takes it away when it is one already. The decal's own part
        /// is left alone. Returns whether the parts changed.
        /// </summary>
        public bool DoPickingToAssignNewProjectedParts(IDrawControl targetControl, Point mousePoint,
            IDecalDataModel editingDataModel, IProgressState progressState)
        {
            IPartInstanceDataModel part = PickPart(targetControl, targetControl.PointFromScreen(mousePoint), progressState);
            if (part == null || part == editingDataModel.Part)
                return false;

            if (editingDataModel.OtherPartVariants.Contains(part))
            {
                uiChanger.RemoveReference(editingDataModel, "OtherPartVariants", part);
            }
            else
            {
                uiChanger.AddReference(editingDataModel, "OtherPartVariants", part);
            }
            return true;
        }

        /// <summary>
        /// Draws the models offscreen as seen along the decal's projection and makes the parts
        /// picked there, besides the decal's own part, the further parts it projects onto.
        /// </summary>
        public bool DoMultiplePartDecalProjection(IDecalDataModel editingDataModel, IProgressState progressState)
        {
            var strategy = projectDrawingManager.ConstructStrategyInBridgeContext<DecalProjectionAnalysisStrategy>(null);
            strategy.Initialize(animationCurrents, null, assetAccessor);
            strategy.SetDecalTarget(editingDataModel);

            var frame = new BaseFrameContext();
            frame.DrawIntoOffscreenTarget(new Int32Rect(0, 0, ProjectionSampleResolution, ProjectionSampleResolution), Format.R8G8B8A8_UNorm);
            frame.DrawingStrategy = strategy;

            var picked = drawingManager.PickObjectRange(frame, PickTarget.PartInstance, new Point(0, 0), new Point(ProjectionSampleResolution, ProjectionSampleResolution), null, progressState);
            var parts = picked.OfType<DocumentPickable<IPartInstanceDataModel>>().Select(pickable => pickable.Data).Where(part => part != editingDataModel.Part).Distinct().ToList();

            using (uiChanger.BeginCompositeCommand())
            {
                foreach (var part in editingDataModel.OtherPartVariants.Where(part => !parts.Contains(part)).ToList())
                {
                    uiChanger.RemoveReference(editingDataModel, "OtherPartVariants", part);
                }
                foreach (var part in parts.Where(part => !editingDataModel.OtherPartVariants.Contains(part)))
                {
                    uiChanger.AddReference(editingDataModel, "OtherPartVariants", part);
                }
            }
            return true;
        }

        private IPartInstanceDataModel PickPart(IDrawControl targetControl, Point controlPoint, IProgressState progressState)
        {
            // Decals are hidden so the pick reaches the part beneath them.
            var drawingSettings = new DrawingSettings { ShowDecals = false };
            var pickable = projectDrawingManager.PickNode(animationCurrents, assetAccessor, targetControl, controlPoint, PickTarget.PartInstance, true, drawingSettings, progressState);
            return (pickable as DocumentPickable<IPartInstanceDataModel>)?.Data;
        }

        private static float LengthOrOne(Float3 axis)
        {
            float length = axis.Magnitude();
            return length > 0f ? length : 1f;
        }
    }
}
