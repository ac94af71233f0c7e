/*
 * Builds, caches and disposes the meshes, colors and materials used to draw manipulator handles,
 * and draws a grey circle that faces the camera. Each mesh property works the same way: on first
 * read it fills a procedural data object with sizes, passes it to a new MeshWrapper through
 * InitializeProceduralMesh, stores the result in its backing field, and returns that same instance
 * on every later read. Several sizes are shared across meshes, through the public cone and
 * cylinder constants and the 0.6 ring radius. Dispose releases whichever cached meshes and grey
 * circle handle have been built, and skips fields still null.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using System;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// Meshes returned by the properties stay owned by this instance and are released in Dispose,
    /// so callers should use them without disposing them.
    /// </summary>
    public class ManipulatorDrawingToolkit : IManipulatorDrawingToolkit, IDisposable
    {
        /// <summary>
        /// Yellow fill with a darker outline. The X, Y and Z pairs below use the same split of a
        /// light fill and a stronger outline.
        /// </summary>
        public Color4F YellowManipColor { get; } = new Color4F(1f, 1f, 0.4863f, 1f);
        public Color4F YellowManipColorOutline { get; } = new Color4F(0.8510f, 0.7608f, 0.0510f, 1f);

        /// <summary>
        /// Dull variants use 0.9 in their lit channels and bright variants use 1.0. All of them are
        /// fully opaque.
        /// </summary>
        public Daldarix.Common.Base.Types.Color4F DullRedColor { get; } = new Daldarix.Common.Base.Types.Color4F(0.9f, 0f, 0f, 1f);
        public Daldarix.Common.Base.Types.Color4F DullGreenColor { get; } = new Daldarix.Common.Base.Types.Color4F(0f, 0.9f, 0f, 1f);
        public Daldarix.Common.Base.Types.Color4F DullBlueColor { get; } = new Daldarix.Common.Base.Types.Color4F(0f, 0f, 0.9f, 1f);
        public Daldarix.Common.Base.Types.Color4F DullYellowColor { get; } = new Daldarix.Common.Base.Types.Color4F(0.9f, 0.9f, 0f, 1f);
        public Daldarix.Common.Base.Types.Color4F DullWhiteColor { get; } = new Daldarix.Common.Base.Types.Color4F(0.9f, 0.9f, 0.9f, 1f);
        public Daldarix.Common.Base.Types.Color4F BrightRedColor { get; } = new Daldarix.Common.Base.Types.Color4F(1f, 0f, 0f, 1f);
        public Daldarix.Common.Base.Types.Color4F BrightGreenColor { get; } = new Daldarix.Common.Base.Types.Color4F(0f, 1f, 0f, 1f);
        public Daldarix.Common.Base.Types.Color4F BrightBlueColor { get; } = new Daldarix.Common.Base.Types.Color4F(0f, 0f, 1f, 1f);
        public Daldarix.Common.Base.Types.Color4F BrightYellowColor { get; } = new Daldarix.Common.Base.Types.Color4F(1f, 1f, 0f, 1f);
        public Daldarix.Common.Base.Types.Color4F BrightWhiteColor { get; } = new Daldarix.Common.Base.Types.Color4F(1f, 1f, 1f, 1f);

        public Daldarix.Common.Base.Types.Color4F XManipColor { get; } = new Daldarix.Common.Base.Types.Color4F(1f, 0.604f, 0.773f, 1f);
        public Daldarix.Common.Base.Types.Color4F XManipColorOutline { get; } = new Daldarix.Common.Base.Types.Color4F(0.949f, 0.031f, 0.408f, 1f);

        public Daldarix.Common.Base.Types.Color4F YManipColor { get; } = new Daldarix.Common.Base.Types.Color4F(0.718f, 0.937f, 0.478f, 1f);
        public Daldarix.Common.Base.Types.Color4F YManipColorOutline { get; } = new Daldarix.Common.Base.Types.Color4F(0.102f, 0.753f, 0f, 1f);

        public Daldarix.Common.Base.Types.Color4F ZManipColor { get; } = new Daldarix.Common.Base.Types.Color4F(0.608f, 0.835f, 1f, 1);
        public Daldarix.Common.Base.Types.Color4F ZManipColorOutline { get; } = new Daldarix.Common.Base.Types.Color4F(0.02f, 0.576f, 0.98f, 1f);

        /// <summary>
        /// This is the only color here with partial alpha (0.2), so it blends with whatever is
        /// behind it.
        /// </summary>
        public Daldarix.Common.Base.Types.Color4F FadedGrayColor { get; } = new Daldarix.Common.Base.Types.Color4F(0.7f, 0.7f, 0.7f, 0.2f);

        /// <summary>
        /// Arrow layout: MoveArrowLine is translated by ConeHeight (0.1) and has CylinderHeight
        /// (0.7). Together these give 0.8, the ConeOffset passed to both cone meshes.
        /// </summary>
        public const float ConeHeight = 0.1f;

        public const float ConeRadius = 0.05f;

        public const float ConeOffset = 0.8f;

        public const float CylinderHeight = 0.7f;

        /// <summary>
        /// Besides the arrow line, CylinderRadius sets the line Y axis radius and the tube radius
        /// of both tori, so changing it thickens all of them.
        /// </summary>
        public const float CylinderRadius = 0.01f;

        public const float CylinderOffset = 0.1f;

        /// <summary>
        /// Each backing field stays null until its property is first read. Dispose relies on that
        /// null to skip meshes that were never built.
        /// </summary>
        private MeshWrapper moveArrowCone;

        private MeshWrapper moveLineArrowCone;

        private MeshWrapper moveArrowLine;

        private MeshWrapper solidBox;

        private MeshWrapper unitPlaneDoubleSided;

        private MeshWrapper unitPlaneOutline;

        private MeshWrapper pickBox;

        private MeshWrapper lineBox;

        private MeshWrapper lineYAxis;

        private MeshWrapper solidSphere;

        /// <summary>
        /// Custom arrow tangent cone
        /// </summary>
        private MeshWrapper arcTangent;

        private MeshWrapper fullArc;

        private MeshWrapper halfTorus;

        private MeshWrapper fullTorus;

        private MeshWrapper unitPlane;

        private MeshWrapper unitBox;

        private MeshWrapper unitLineBox;

        private MeshWrapper unitCylinder;

        private MeshWrapper unitLineCylinder;

        private MeshWrapper unitCircle;

        private MeshWrapper unitArc;

        private MeshWrapper unitSphere;

        public ManipulatorDrawingToolkit()
        {
        }

        /// <summary>
        /// Solid arrow cone with radius 0.05, height 0.1 and offset 0.8, all taken from the
        /// constants. It is built once, when the field is null, and then reused.
        /// </summary>
        public IMeshWrapper MoveArrowCone
        {
            get
            {
                if (this.moveArrowCone != null)
                {
                    return this.moveArrowCone;
                }
                var data = new ProceduralConeData(ConeRadius, ConeHeight, ConeOffset);
                this.moveArrowCone = new MeshWrapper();
                this.moveArrowCone.InitializeProceduralMesh(ProceduralMeshType.Cone, data);
                return this.moveArrowCone;
            }
        }

        /// <summary>
        /// Same cone data as MoveArrowCone but built with the LineCone type, so the two differ only
        /// in mesh type.
        /// </summary>
        public IMeshWrapper MoveLineArrowCone
        {
            get
            {
                if (this.moveLineArrowCone != null)
                {
                    return this.moveLineArrowCone;
                }

                var data = new ProceduralConeData(ConeRadius, ConeHeight, ConeOffset);
                this.moveLineArrowCone = new MeshWrapper();
                this.moveLineArrowCone.InitializeProceduralMesh(ProceduralMeshType.LineCone, data);
                return this.moveLineArrowCone;
            }
        }

        /// <summary>
        /// Unlike the cone properties, this returns the concrete MeshWrapper rather than
        /// IMeshWrapper.
        /// </summary>
        public MeshWrapper MoveArrowLine
        {
            get
            {
                if (this.moveArrowLine != null)
                {
                    return this.moveArrowLine;
                }

                // The ConeHeight translation moves the cylinder 0.1 along Y inside the mesh data,
                // so callers do not apply that offset themselves.
                var data = new ProceduralCylinderData(CylinderRadius, CylinderHeight) { Transform = Matrix34.Translation(0, ConeHeight, 0) };
                this.moveArrowLine = new MeshWrapper();
                this.moveArrowLine.InitializeProceduralMesh(ProceduralMeshType.Cylinder, data);
                return this.moveArrowLine;
            }
        }

        public IMeshWrapper SolidBox
        {
            get
            {
                if (this.solidBox != null)
                {
                    return this.solidBox;
                }

                // Side length is 2 × 0.05 = 0.1 on each axis.
                var data = new ProceduralBoxData(new Float3(2 * 0.05f, 2 * 0.05f, 2 * 0.05f));
                this.solidBox = new MeshWrapper();
                this.solidBox.InitializeProceduralMesh(ProceduralMeshType.Box, data);
                return this.solidBox;
            }
        }

        public IMeshWrapper UnitPlaneOutline
        {
            get
            {
                if (this.unitPlaneOutline != null)
                {
                    return this.unitPlaneOutline;
                }

                this.unitPlaneOutline = new MeshWrapper();
                // Square outline of size 1 by 1 in the plane through the origin with Y as its
                // normal. UnitPlane uses the same data with the filled Plane type.
                this.unitPlaneOutline.InitializeProceduralMesh(ProceduralMeshType.LineSquare, new ProceduralPlaneData(Plane.FromNormalAndPoint(Daldarix.Common.Base.Types.Float3.YAxis, Float3.Origin), new Float2(1, 1)));
                return this.unitPlaneOutline;
            }
        }

        public IMeshWrapper SolidSphere
        {
            get
            {
                if (this.solidSphere != null)
                {
                    return this.solidSphere;
                }

                // Radius 0.06 matches half of PickBox's 0.12 side. The false flag is passed
                // through unchanged, as in UnitSphere.
                var data = new ProceduralSphereData(0.06f, false);
                this.solidSphere = new MeshWrapper();
                this.solidSphere.InitializeProceduralMesh(ProceduralMeshType.Sphere, data);
                return this.solidSphere;
            }
        }

        public IMeshWrapper PickBox
        {
            get
            {
                if (this.pickBox != null)
                {
                    return this.pickBox;
                }

                // Side length is 2 × 0.06 = 0.12, larger than SolidBox's 0.1, so this box encloses
                // the solid box when both share a transform.
                var data = new ProceduralBoxData(new Float3(2 * 0.06f, 2 * 0.06f, 2 * 0.06f));
                this.pickBox = new MeshWrapper();
                this.pickBox.InitializeProceduralMesh(ProceduralMeshType.Box, data);
                return this.pickBox;
            }
        }

        public MeshWrapper LineBox
        {
            get
            {
                if (this.lineBox != null)
                {
                    return this.lineBox;
                }

                // Same 0.1 size as SolidBox but built with the LineBox type, giving the edges of
                // that box.
                var data = new ProceduralBoxData(new Float3(2 * 0.05f, 2 * 0.05f, 2 * 0.05f));

                this.lineBox = new MeshWrapper();
                this.lineBox.InitializeProceduralMesh(ProceduralMeshType.LineBox, data);

                return this.lineBox;
            }
        }

        public MeshWrapper LineYAxis
        {
            get
            {
                if (this.lineYAxis != null)
                {
                    return this.lineYAxis;
                }

                // Same radius and ConeHeight translation as MoveArrowLine, but with height 0.5
                // instead of CylinderHeight (0.7).
                var data = new ProceduralCylinderData(CylinderRadius, 0.5f) { Transform = Matrix34.Translation(0, ConeHeight, 0) };
                this.lineYAxis = new MeshWrapper();
                this.lineYAxis.InitializeProceduralMesh(ProceduralMeshType.Cylinder, data);
                return this.lineYAxis;
            }
        }

        public MeshWrapper FullArc
        {
            get
            {
                if (this.fullArc != null)
                {
                    return this.fullArc;
                }

                // Ring of radius 0.6 swept from 0 to 2π. The tori, the ArcTangent offset and
                // GreyCircle (0.605) are sized around this radius.
                var data = new ProceduralArcData(0.6f, 0.0f, BasicMath.PiTimesTwoF);
                this.fullArc = new MeshWrapper();
                this.fullArc.InitializeProceduralMesh(ProceduralMeshType.Arc, data);
                return this.fullArc;
            }
        }

        public MeshWrapper HalfTorus
        {
            get
            {
                if (this.halfTorus != null)
                {
                    return this.halfTorus;
                }

                // Sweeps from −π/2 to π/2, a span of π, which is half of FullTorus's 0 to 2π. The
                // ring radius (0.6) and tube radius (CylinderRadius, 0.01) are the same.
                var data = new ProceduralTorusData(0.6f, CylinderRadius, -BasicMath.PiHalfF, BasicMath.PiHalfF);
                this.halfTorus = new MeshWrapper();
                this.halfTorus.InitializeProceduralMesh(ProceduralMeshType.Torus, data);

                return this.halfTorus;
            }
        }

        public MeshWrapper FullTorus
        {
            get
            {
                if (this.fullTorus != null)
                {
                    return this.fullTorus;
                }

                // Full 0 to 2π sweep, with the same 0.6 ring and 0.01 tube as HalfTorus.
                var data = new ProceduralTorusData(0.6f, CylinderRadius, 0.0f, BasicMath.PiTimesTwoF);
                this.fullTorus = new MeshWrapper();
                this.fullTorus.InitializeProceduralMesh(ProceduralMeshType.Torus, data);

                return this.fullTorus;
            }
        }

        public MeshWrapper UnitPlane
        {
            get
            {
                if (this.unitPlane != null)
                {
                    return this.unitPlane;
                }

                this.unitPlane = new MeshWrapper();
                // Filled counterpart of UnitPlaneOutline, with the identical plane and the same 1
                // by 1 size.
                this.unitPlane.InitializeProceduralMesh(ProceduralMeshType.Plane, new ProceduralPlaneData(Plane.FromNormalAndPoint(Daldarix.Common.Base.Types.Float3.YAxis, Float3.Origin), new Float2(1, 1)));
                return this.unitPlane;
            }
        }

        public MeshWrapper UnitBox
        {
            get
            {
                if (this.unitBox != null)
                {
                    return this.unitBox;
                }

                // Size 2 on each axis. UnitLineBox uses the same size as an outline, so the two
                // overlay exactly under one transform.
                var data = new ProceduralBoxData(new Float3(2f, 2f, 2f));
                this.unitBox = new MeshWrapper();
                this.unitBox.InitializeProceduralMesh(ProceduralMeshType.Box, data);
                return this.unitBox;
            }
        }

        public MeshWrapper UnitLineBox
        {
            get
            {
                if (this.unitLineBox != null)
                {
                    return this.unitLineBox;
                }

                var data = new ProceduralBoxData(new Float3(2f, 2f, 2f));
                this.unitLineBox = new MeshWrapper();
                this.unitLineBox.InitializeProceduralMesh(ProceduralMeshType.LineBox, data);
                return this.unitLineBox;
            }
        }

        public MeshWrapper UnitCylinder
        {
            get
            {
                if (this.unitCylinder != null)
                {
                    return this.unitCylinder;
                }

                // Arguments follow the (radius, height) order used by MoveArrowLine, giving radius
                // 1 and height 1 with no transform.
                var data = new ProceduralCylinderData(1.0f, 1.0f);
                this.unitCylinder = new MeshWrapper();
                this.unitCylinder.InitializeProceduralMesh(ProceduralMeshType.Cylinder, data);
                return this.unitCylinder;
            }
        }

        public MeshWrapper UnitLineCylinder
        {
            get
            {
                if (this.unitLineCylinder != null)
                {
                    return this.unitLineCylinder;
                }

                // Builds a wire cylinder from six pieces: a radius 1 circle at the origin, a copy
                // moved one unit along Y, and four lines of length 1 at x = ±1 and z = ±1. The
                // lines sit at the same radius 1 as the circles, matching UnitCylinder's radius
                // and height.
                var topCircle = new ProceduralArcData(1.0f, 0.0f, BasicMath.PiTimesTwoF);
                var bottomCircle = new ProceduralArcData(1.0f, 0.0f, BasicMath.PiTimesTwoF) { Transform = Matrix34.Translation(Float3.YAxis) };

                var line1 = new ProceduralLineData(new Float3(1.0f, 0.0f, 0.0f), new Float3(1.0f, 1.0f, 0.0f));
                var line2 = new ProceduralLineData(new Float3(-1.0f, 0.0f, 0.0f), new Float3(-1.0f, 1.0f, 0.0f));

                var line3 = new ProceduralLineData(new Float3(0.0f, 0.0f, 1.0f), new Float3(0.0f, 1.0f, 1.0f));
                var line4 = new ProceduralLineData(new Float3(0.0f, 0.0f, -1.0f), new Float3(0.0f, 1.0f, -1.0f));

                // All six pieces go into one combination, so they become a single mesh with a
                // single Dispose.
                var data = new ProceduralCombinationData();
                data.AddProcedural(ProceduralMeshType.Arc, topCircle);
                data.AddProcedural(ProceduralMeshType.Arc, bottomCircle);
                data.AddProcedural(ProceduralMeshType.Line, line1);
                data.AddProcedural(ProceduralMeshType.Line, line2);
                data.AddProcedural(ProceduralMeshType.Line, line3);
                data.AddProcedural(ProceduralMeshType.Line, line4);

                this.unitLineCylinder = new MeshWrapper();
                this.unitLineCylinder.InitializeProceduralMesh(ProceduralMeshType.Combination, data);

                return this.unitLineCylinder;
            }
        }

        public MeshWrapper UnitCircle
        {
            get
            {
                if (this.unitCircle != null)
                {
                    return this.unitCircle;
                }

                // A cone with radius 1, height 0 and offset 0 has no height, leaving only its
                // radius 1 base.
                var data = new ProceduralConeData(1.0f, 0.0f, 0.0f, false);
                this.unitCircle = new MeshWrapper();
                this.unitCircle.InitializeProceduralMesh(ProceduralMeshType.Cone, data);
                return this.unitCircle;
            }
        }

        public MeshWrapper UnitArc
        {
            get
            {
                if (this.unitArc != null)
                {
                    return this.unitArc;
                }

                // Same full sweep as FullArc but with radius 1, so a uniform scale of s gives a
                // ring of radius s; a scale of 0.6 matches FullArc.
                var data = new ProceduralArcData(1.0f, 0.0f, BasicMath.PiTimesTwoF);
                this.unitArc = new MeshWrapper();
                this.unitArc.InitializeProceduralMesh(ProceduralMeshType.Arc, data);
                return this.unitArc;
            }
        }

        public MeshWrapper UnitSphere
        {
            get
            {
                if (this.unitSphere != null)
                {
                    return this.unitSphere;
                }

                // Radius 1 counterpart of SolidSphere; a uniform scale of 0.06 gives SolidSphere's
                // size.
                var data = new ProceduralSphereData(1.0f, false);
                this.unitSphere = new MeshWrapper();
                this.unitSphere.InitializeProceduralMesh(ProceduralMeshType.Sphere, data);
                return this.unitSphere;
            }
        }

        public IMeshWrapper ArcTangent
        {
            get
            {
                if (this.arcTangent != null)
                {
                    return this.arcTangent;
                }

                var data = new ProceduralCombinationData();

                // Two arrows with parameter 0.4, both placed at z = 0.6, which is the FullArc
                // radius. The basis lists Y first and X second. The second arrow uses −X in place
                // of X, so it mirrors the first across that axis.
                var arrow1 = new ProceduralArrowData(0.4f) { Transform = new Matrix34(Float3.YAxis, Float3.XAxis, Float3.ZAxis, new Float3(0f, 0f, 0.6f)) };
                var arrow2 = new ProceduralArrowData(0.4f) { Transform = new Matrix34(Float3.YAxis, Float3.NegXAxis, Float3.ZAxis, new Float3(0f, 0f, 0.6f)) };
                data.AddProcedural(ProceduralMeshType.Arrow, arrow1);
                data.AddProcedural(ProceduralMeshType.Arrow, arrow2);

                this.arcTangent = new MeshWrapper();
                this.arcTangent.InitializeProceduralMesh(ProceduralMeshType.Combination, data);

                return this.arcTangent;
            }
        }

        /// <summary>
        /// Outline for objects with a 25% fade
        /// </summary>
        private ColorMaterial fadedOutlineMaterial;

        /// <summary>
        /// Material for drawing outlines of objects
        /// </summary>
        private ColorMaterial outlineMaterial;

        /// <summary>
        /// Outline of color for objects with a 25% fade
        /// </summary>
        public ColorMaterial FadedOutlineMaterial
        {
            // Created on first read with an orange tint at alpha 0.25. Later reads return the same
            // instance, so changing its Color affects every caller that uses it.
            get
            {
                if (this.fadedOutlineMaterial == null)
                {
                    this.fadedOutlineMaterial = new ColorMaterial();
                    this.fadedOutlineMaterial.Color = new Color4F(1.0f, 0.65f, 0.27f, 0.25f);
                }

                return this.fadedOutlineMaterial;
            }
        }

        /// <summary>
        /// Outline material for drawing objects
        /// </summary>
        public ColorMaterial OutlineMaterial
        {
            get
            {
                if (this.outlineMaterial == null)
                {
                    this.outlineMaterial = new ColorMaterial();
                    // White at alpha 0.4, shared in the same way as FadedOutlineMaterial.
                    this.outlineMaterial.Color =  new Color4F(1.0f, 1.0f, 1.0f, 0.4f);
                }

                return this.outlineMaterial;
            }
        }

        /// <summary>
        /// Grey Circle, a billboard style circle used for rotations that gives a plate look for rotations
        /// </summary>
        private ManipulatorHandleDrawingData greyCircle;

        /// <summary>
        /// Property to access the GreyCircle Handle object
        /// </summary>
        public ManipulatorHandleDrawingData GreyCircle
        {
            get
            {
                if (greyCircle != null)
                {
                    return greyCircle;
                }

                // The handle data is built with a null argument, and only its DrawSolidMesh is
                // initialized: a ring of radius 0.605, just outside the 0.6 rings.
                greyCircle = new ManipulatorHandleDrawingData(null);
                var arcData = new ProceduralArcData(0.605f, 0.0f, BasicMath.PiTimesTwoF);
                greyCircle.DrawSolidMesh.InitializeProceduralMesh(ProceduralMeshType.Arc, arcData);

                var color = new Daldarix.Common.Base.Types.Color4F(0.5f, 0.5f, 0.5f, 1.0f);
                // The chained assignment gives both color properties the same opaque mid-grey.
                greyCircle.DrawMeshColor = greyCircle.DrawSolidMeshColor = color;

                return greyCircle;
            }
        }

        /// <summary>
        /// Orients the shared GreyCircle at position to face the viewer, then draws it. One handle
        /// instance serves every call, so its Matrix is overwritten each time and must be set in
        /// the same call, before Draw.
        /// </summary>
        public void DrawGreyCircle(IDrawingPass pass, Float3 position)
        {
            Matrix34 matrix;
            // With a perspective camera, rays from the eye spread out, so each position needs its
            // own direction. With an orthographic camera, rays are parallel, so one camera axis
            // serves every position.
            if (pass.DrawingCamera.ViewFrustum.CameraType != CameraTypes.Ortho)
            {
                // Direction from the eye to the position, normalized. It only has a direction when
                // position differs from the eye point.
                var facingX = (position - pass.DrawingCamera.EyePoint).Normalize();
                var facingZ = pass.DrawingCamera.ViewFrustum.CameraMatrix.b;
                // The cross product of the view direction and the camera's b axis completes the
                // basis. Example: facingX (0,0,1) and facingZ (0,1,0) give facingY (−1,0,0).
                var facingY = Float3.Cross(facingX, facingZ);

                // The view direction goes in the second basis slot and the cross product in the
                // first, the same Y-then-X order that ArcTangent passes.
                matrix = new Matrix34(facingY, facingX, facingZ, position);
            }
            else
            {
                // The negated c axis of the camera matrix takes the place of the eye-to-position
                // direction. The b axis is used as in the perspective branch.
                var facingX = -pass.DrawingCamera.ViewFrustum.CameraMatrix.c;
                var facingZ = pass.DrawingCamera.ViewFrustum.CameraMatrix.b;
                var facingY = Float3.Cross(facingX, facingZ);

                matrix = new Matrix34(facingY, facingX, facingZ, position);
            }

            GreyCircle.Matrix = matrix;
            GreyCircle.Draw(pass);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// With disposing set to true, every built mesh and the grey circle are released; with
        /// false, only the flag is set. Once the flag is set, later calls do nothing, so each mesh
        /// is disposed at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Null-conditional calls skip any mesh whose property was never read.
                    this.arcTangent?.Dispose();
                    this.fullArc?.Dispose();
                    this.fullTorus?.Dispose();
                    this.greyCircle?.Dispose();
                    this.halfTorus?.Dispose();
                    this.lineBox?.Dispose();
                    this.lineYAxis?.Dispose();
                    this.moveArrowCone?.Dispose();
                    this.moveLineArrowCone?.Dispose();
                    this.moveArrowLine?.Dispose();
                    this.pickBox?.Dispose();
                    this.solidBox?.Dispose();
                    this.unitPlaneDoubleSided?.Dispose();
                    this.unitPlaneOutline?.Dispose();
                    this.solidSphere?.Dispose();
                    this.unitArc?.Dispose();
                    this.unitBox?.Dispose();
                    this.unitCircle?.Dispose();
                    this.unitCylinder?.Dispose();
                    this.unitLineBox?.Dispose();
                    this.unitLineCylinder?.Dispose();
                    this.unitPlane?.Dispose();
                    this.unitSphere?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Public entry point. It passes true so the cached meshes are released, then tells the
        /// garbage collector that no finalization is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
