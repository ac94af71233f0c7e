/*
 * Runs as a post viewport extension that draws, for each eligible camera, two upright lines from
 * the ground plane (y = 0) to the eye and to the aim target, a ground line between their
 * footprints, and a label with each length. Every line is the same lazily built unit mesh,
 * stretched by its placement matrix. Labels go to the text overlay under ids built from the
 * camera's Guid. The ids of one pass are kept so that the next pass can remove labels it no longer
 * sets. The extension registers with the manager when built up and unregisters on tear-down.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Draws the 3D camera information of each camera of the current world that has it switched
    /// on (Display3DCameraInformation): the camera's height over the ground, the height of its
    /// aim target and the ground distance between the two, as lines with their lengths as labels.
    /// </summary>
    public class CameraInformationDrawingExtension : IViewportDrawingExtension, IBuilderAware
    {
        private readonly IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        private readonly IViewportDrawingExtensionManager viewportDrawingExtensionManager;
        private readonly ITextOverlayData textOverlayData;
        /// <summary>
        /// Text ids set by the previous BuildWorldPass; compared with the ids set in the current
        /// pass to find the labels to remove.
        /// </summary>
        private readonly HashSet<string> shownTexts = new HashSet<string>();
        /// <summary>
        /// Heights use the toolkit's Y handle colour and the ground distance its X handle colour,
        /// both set once in the constructor.
        /// </summary>
        private readonly ColorMaterial heightMaterial = new ColorMaterial();
        private readonly ColorMaterial distanceMaterial = new ColorMaterial();
        /// <summary>
        /// Created on first use by UnitLine and then shared by every line drawn.
        /// </summary>
        private MeshWrapper unitLine;

        public CameraInformationDrawingExtension(IManipulatorDrawingToolkit manipulatorDrawingToolkit, IViewportDrawingExtensionManager viewportDrawingExtensionManager, ITextOverlayData textOverlayData)
        {
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            this.viewportDrawingExtensionManager = viewportDrawingExtensionManager;
            this.textOverlayData = textOverlayData;
            heightMaterial.Color = manipulatorDrawingToolkit.YManipColor;
            distanceMaterial.Color = manipulatorDrawingToolkit.XManipColor;
        }

        /// <summary>
        /// A line from the origin to one unit up Y, placed with a matrix whose B axis is the line.
        /// </summary>
        private MeshWrapper UnitLine
        {
            get
            {
                if (unitLine == null)
                {
                    unitLine = new MeshWrapper();
                    unitLine.InitializeProceduralMesh(ProceduralMeshType.Line, new ProceduralLineData(Float3.Origin, Float3.YAxis));
                }
                return unitLine;
            }
        }

        #region Implementation of IViewportDrawingExtension

        public int Priority
        {
            get { return 0; }
        }

        public void BuildWorldPass(IProjectDrawingStrategy strategy, IDrawingPass pass)
        {
            var shown = new HashSet<string>();
            // A missing currents object or world gives an empty camera list, so every label from
            // the last pass is removed below.
            var cameras = strategy.SimpleCurrents?.CurrentWorld?.Cameras ?? Enumerable.Empty<ICameraDataModel>();
            // In snapshot mode nothing is drawn and shown stays empty, so all earlier labels are
            // cleared.
            if (!pass.FrameContext.DrawingSettings.EnableSnapshotMode)
            {
                foreach (var camera in cameras.Where(c => c.Display3DCameraInformation && c != strategy.SimpleCurrents.CurrentCamera))
                {
                    // The d row of each matrix is taken as the position, and its ground point
                    // drops y to 0. Example: eye (3, 2, 4) and target (6, 1, 0) give labels 2.00,
                    // 1.00 and a ground distance of 5.00, the length of (3, 0, -4).
                    Float3 eye = camera.GetWorldMatrix().d;
                    Float3 target = camera.GetAimTargetMatrix().d;
                    var eyeGround = new Float3(eye.x, 0f, eye.z);
                    var targetGround = new Float3(target.x, 0f, target.z);

                    DrawLine(pass, eyeGround, eye, heightMaterial);
                    DrawLine(pass, targetGround, target, heightMaterial);
                    DrawLine(pass, eyeGround, targetGround, distanceMaterial);

                    string id = camera.Guid.ToString();
                    // Each label sits at the midpoint of its line. The heights are the raw y
                    // values, so a point below the ground shows a negative height.
                    SetText(shown, id + "GroundHeight", (eye + eyeGround) * 0.5f, eye.y);
                    SetText(shown, id + "FocusHeight", (target + targetGround) * 0.5f, target.y);
                    SetText(shown, id + "GroundDistance", (eyeGround + targetGround) * 0.5f, (targetGround - eyeGround).Magnitude());
                }
            }

            // Labels set last pass but not this one belong to cameras that are gone, switched off
            // or now current, so they are taken off the overlay.
            foreach (var textId in shownTexts.Where(textId => !shown.Contains(textId)))
            {
                textOverlayData.RemoveText(textId);
            }
            // shownTexts becomes this pass's ids, ready for the next comparison.
            shownTexts.Clear();
            shownTexts.UnionWith(shown);
        }

        #endregion

        private void DrawLine(IDrawingPass pass, Float3 from, Float3 to, ColorMaterial material)
        {
            // Identity keeps A and C at unit length. B becomes the line vector, so the unit Y line
            // stretches to reach from the start to the end, and D moves its start to from.
            var placement = Matrix34.Identity;
            placement.B = to - from;
            placement.D = from;
            pass.DrawList.AddDrawable(material, UnitLine, placement);
        }

        private void SetText(HashSet<string> shown, string textId, Float3 at, float length)
        {
            // Called every pass for each visible label, overwriting the position and text stored
            // under the same id.
            textOverlayData.SetText(textId, at, Color4.White, length.ToString("0.00"));
            shown.Add(textId);
        }

        #region Implementation of IBuilderAware

        public void OnBuiltUp(string id)
        {
            // OnTearingDown undoes this registration.
            viewportDrawingExtensionManager.RegisterPostExtension(this);
        }

        public void OnTearingDown()
        {
            viewportDrawingExtensionManager.UnregisterPostExtension(this);
        }

        #endregion
    }
}
