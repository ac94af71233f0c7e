using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Base.Maths;

namespace Daldarix.LorbeTra.Manipulate.Manipulator.Handles
{
    public class ManipulatorHandleDrawingData : IDisposable
    {
        #region Members
        /// <summary>
        /// Each handle starts with its own empty wrapper, which is why the matching Local flags
        /// default to true.
        /// </summary>
        private IMeshWrapper drawMesh = new MeshWrapper();
        private IMeshWrapper drawSolidMesh = new MeshWrapper();
        private IMeshWrapper drawLineMesh = new MeshWrapper();
        private ColorMaterial drawMeshMaterial = new ColorMaterial();
        private ColorMaterial drawSolidMeshMaterial = new ColorMaterial();
        private ColorMaterial drawLineMaterial = new ColorMaterial();
        private Matrix34 matrix = Matrix34.Identity;

        /// <summary>
        /// stores if the mesh is a local mesh that exists only for this manipulator
        /// or a mesh from the asset pool that can be disposed mundanely
        /// </summary>
        public bool DrawMeshLocal { get; private set; } = true;
        public bool DrawSolidMeshLocal { get; private set; } = true;
        public bool DrawLineMeshLocal { get; private set; } = true;
        #endregion

        #region Properties

        /// <summary>
        /// Mesh to use for drawing this handle if
        /// weird manipulators want weird shapes, or will
        /// be moved but not rotated.
        /// Setting it marks the mesh as not local to this handle to avoid
        /// accidental deletion of a mesh that came from the asset pool
        /// </summary>
        public Daldarix.Common.Interfaces.Asset.IMeshWrapper DrawableMesh
        {
            get
            {
                return drawMesh;
            }
            set
            {
                drawMesh = value;
                // Assigning through the property marks the mesh as not local. The mesh it replaces
                // is not disposed here.
                DrawMeshLocal = false;
            }
        }

        public Daldarix.Common.Interfaces.Asset.IMeshWrapper DrawSolidMesh
        {
            get
            {
                return drawSolidMesh;
            }
            set
            {
                drawSolidMesh = value;
                DrawSolidMeshLocal = false;
            }
        }

        public Daldarix.Common.Interfaces.Asset.IMeshWrapper DrawLineMesh
        {
            get
            {
                return drawLineMesh;
            }
            set
            {
                drawLineMesh = value;
                DrawLineMeshLocal = false;
            }
        }

        public Color4F DrawMeshColor
        {
            get
            {
                return drawMeshMaterial.Color;
            }
            set
            {
                drawMeshMaterial.Color = value;
            }
        }

        public Color4F DrawSolidMeshColor
        {
            get
            {
                return drawSolidMeshMaterial.Color;
            }
            set
            {
                drawSolidMeshMaterial.Color = value;
            }
        }

        public Color4F DrawLineColor
        {
            get
            {
                return drawLineMaterial.Color;
            }
            set
            {
                drawLineMaterial.Color = value;
            }
        }

        /// <summary>
        /// Generates a cone and cylinder shape for the
        /// axis automatically if true, any line mesh specified will be ignored
        /// </summary>
        public bool GenerateAutomaticLines { get; set; }

        /// <summary>
        /// Read only when GenerateAutomaticLines is true. Only CONE_AND_CYLINDER builds geometry,
        /// so any other value draws no line mesh at all.
        /// </summary>
        public ProceduralLineType ProceduralLineType { get; set; }
        /// <summary>
        /// Should the drawing be wireframed?
        /// </summary>
        public bool ForceWireframe { get; set; }

        /// <summary>
        /// Should the mesh be rescaled to be a constant size regardless of
        /// visual distance to the manipulator?
        /// </summary>
        public bool UseConstantScreenSize { get; set; } = true;

        /// <summary>
        /// Calculated using the Visible Frustum height (or get it from if camera is Perspective) 
        /// The mesh is rescaled to be about 10% the height of top to bottom.
        /// based on the reference frame matrix
        /// </summary>
        public Daldarix.Common.Base.Types.Matrix34 Matrix
        {
            get
            {
                return matrix;
            }
            set
            {
                matrix = value;
            }
        }

        /// <summary>
        /// Recenter the mesh on the origin
        /// </summary>
        public Daldarix.Common.Base.Types.Float3 RecenterMesh { get; set; }

        /// <summary>
        /// Rescale the mesh (before any other operations occur)
        /// </summary>
        public Daldarix.Common.Base.Types.Float3 RescaleMesh { get; set; } = Float3.One;

        /// <summary>
        /// Something that is "pickable" that this handle is part of
        /// </summary>
        public Daldarix.LorbeTra.Drawing.Interfaces.IPickable Pickable { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Constructor for all drawable handles to be added to the scene
        /// </summary>
        public ManipulatorHandleDrawingData(IPickable pickableToDrawWith)
        {
            //THIS MAKES IT SHOW THE TRANSFORM GIZMO COLOR TO THE VIEWER
            this.drawMeshMaterial.UseVertexColor = false;
            // The same Pickable is passed with every drawable this handle adds.
            Pickable = pickableToDrawWith;
        }
        /// <summary>
        /// The manipulator is special - it creates its own geometry unique to its shape, which is
        ///   tied intrinsically to a UISelectionObject - thus, instead of just calling AddDrawable with a different
        ///   geometry mesh type (t3d, scenegraph, and whatever?), this function calls AddDrawable of the pass, and
        ///   specifies that the mesh being drawn is the custom mesh.  Additionally, the UISelectionObject- 
        ///   call Draw() on it with this pass.  The UISelection object will add its own components
        ///   and since the mesh and UIselectionObject share selectionID, selection is correct
        ///   and also has the custom mesh for rendering
        /// </summary>
        public virtual void Draw(IDrawingPass pass)
        {
            // Create matrix for rescaling
            Matrix34 mat = matrix;
            mat.a = mat.a.Normalize();
            mat.c = mat.c.Normalize();

            // Fetch rescaling factor
            float rescalesize = this.GetRescaleSize(pass.DrawingCamera.ViewFrustum);

            // Fold factor into matrix
            mat = Matrix34.Scale(rescalesize) * matrix;


            //During the Manipulator pass, the manipulator (whatever kind) is handled with this special code
            if (pass.DrawingState.PickingPass && (pass.DrawingPassType == DrawingPassTypes.Picking || pass.DrawingPassType == DrawingPassTypes.Picking) ||
                (pass.DrawingPassType == DrawingPassTypes.World || pass.DrawingPassType == DrawingPassTypes.MouseOver))
            {
                // Reached only in the Manipulator and ManipulatorMouseOver passes, or in the
                // ManipulatorPick and ManipulatorSelect passes while picking; any other pass draws
                // nothing for this handle. && binds tighter than ||, so the condition reads
                // (picking && pick-or-select) || manipulator-or-mouse-over.
                var recenterOnOriginMatrix = mat;

                // With RecenterMesh at the origin and RescaleMesh at one, the main mesh uses the
                // scaled matrix unchanged.
                if (!this.RecenterMesh.Equals(Float3.Origin) || !this.RescaleMesh.Equals(Float3.One))
                {
                    recenterOnOriginMatrix.Normalize();


                    // RecenterMesh is given in the scaled handle space, and its transformed
                    // position becomes the new translation.
                    recenterOnOriginMatrix.d = mat.Transform(RecenterMesh);

                    // Both scales are diagonal. For example, RescaleMesh (2,1,1) with a factor of
                    // 4.5 gives 9 along x and 4.5 along y and z.
                    var recenterRescaleMat = Matrix34.Scale(RescaleMesh) * Matrix34.Scale(rescalesize);
                    recenterOnOriginMatrix = recenterRescaleMat * recenterOnOriginMatrix;
                }

                var drawState = new DrawState { DrawLast = true, EnableDepthTest = true, EnableCuttingPlanes = false };

                if (ForceWireframe)
                {
                    drawState.ForceWireframe = true;
                }

                //draw normally
                pass.DrawList.AddDrawable(
                  drawMeshMaterial,
                  drawMesh,
                  recenterOnOriginMatrix,
                  Pickable, null, false, System.Guid.Empty, System.Guid.Empty, drawState, DrawableSubListCategories.SeparateDepthObjects);

                var drawSolidMeshState = new DrawState { DrawLast = true, EnableDepthTest = true, EnableCuttingPlanes = false };
                if (ForceWireframe)
                {
                    drawSolidMeshState.ForceWireframe = true;
                }

                // The solid mesh always uses the scaled matrix and ignores RecenterMesh and
                // RescaleMesh.
                pass.DrawList.AddDrawable(
                    this.drawSolidMeshMaterial,
                    drawSolidMesh,
                    mat,
                    Pickable, null, false, System.Guid.Empty, System.Guid.Empty, drawSolidMeshState, DrawableSubListCategories.SeparateDepthObjects);

                var drawLineMeshState = new DrawState { DrawLast = true, EnableDepthTest = true, EnableCuttingPlanes = false };
                if (ForceWireframe)
                {
                    drawLineMeshState.ForceWireframe = true;
                }
                if (GenerateAutomaticLines)
                {
                    switch (ProceduralLineType)
                    {
                        case ProceduralLineType.CylinderAndCone:
                            //Generate primitive line shapes to visualize the axis
                            //if performance is a major issue this could be cached per rescalesize
                            this.GenerateCylinderAndCone(rescalesize, mat, pass, drawLineMeshState);
                            break;
                    }

                }
                else
                {
                    // A supplied line mesh gets the same recentered matrix as the main mesh.
                    pass.DrawList.AddDrawable(drawLineMaterial, drawLineMesh, recenterOnOriginMatrix,
                      Pickable, null, false, System.Guid.Empty, System.Guid.Empty, drawLineMeshState, DrawableSubListCategories.SeparateDepthObjects);
                }
            }
        }
        /// <summary>
        /// Returns a value to multiple a mesh by to make it view independent
        /// </summary>
        public float GetRescaleSize(Frustum frustum)
        {
            // Stays 1 when UseConstantScreenSize is false, so the mesh keeps its authored size.
            float scalesize = 1;

            //determine rescale size to keep screen size constant
            if (UseConstantScreenSize)
            {
                // Camera types other than the three below leave this at 1, which gives a factor of
                // 0.45.
                float rescale_height = 1;
                if (frustum.CameraType == CameraTypes.Perspective)
                {
                    // Calculate height of visible plane at specific distance
                    var tracking_point = frustum.OriginPoint - this.matrix.D;
                    var distance_to_plane = tracking_point.Magnitude();
                    // This is half the visible height at the handle's distance, and it grows with
                    // distance to cancel the perspective shrink. For example, 10 units away with a
                    // 90 degree field of view gives 10 * tan(45°) = 10, so the factor is 4.5. The
                    // field of view is halved and passed to Math.Tan, so it is read as radians. A
                    // distance of zero gives a factor of 0.
                    rescale_height = distance_to_plane * (float)System.Math.Tan(frustum.PerspectiveVFov / 2.0f);
                }
                else if (frustum.CameraType == CameraTypes.Ortho)
                {
                    // Orthographic size does not change with distance, so the ortho height alone
                    // sets the scale.
                    rescale_height = frustum.OrthoHeight * 1.0f;
                }
                else if (frustum.CameraType == CameraTypes.Spherical)
                {
                    var tracking_point = frustum.OriginPoint - this.matrix.D;
                    var distance_to_plane = tracking_point.Magnitude();
                    // Walk cameras use a fixed 70 degree field of view. For example, 10 units away
                    // gives 10 * tan(35°) ≈ 7.0, so the factor is about 3.15.
                    rescale_height = distance_to_plane * (float)System.Math.Tan(MathHelpers.DegreesToRadians(70) / 2.0f);
                }

                var percentage_handle = 0.45f;
                scalesize = rescale_height * percentage_handle;
            }

            return scalesize;
        }


        /// <summary>
        /// Draw the axis with a cone and cylinder
        /// </summary>
        private void GenerateCylinderAndCone(float rescalesize, Matrix34 actualmatrix, IDrawingPass pass, DrawState lineMeshDrawState)
        {
            // The current line mesh is disposed on every call when it is local, because a new one
            // is built and stored below each time Draw reaches this case.
            var cone = DrawLineMesh;
            if (DrawLineMeshLocal)
                ((IDisposable)cone)?.Dispose();

            // Every dimension is a fraction of the screen-size factor, so the outline keeps a
            // constant on-screen size. With a factor of 4.5, the sweep circle sits 3.6 from the
            // origin along the axis.
            var cylinder_rad = 0.1f * rescalesize;
            var cone_small_rad = 0.05f * rescalesize;

            var cylinder_height = 0.8f * rescalesize;
            var cone_height = 0.7f * rescalesize;
            var cone_small_offset = 0.01f * rescalesize;

            var cone_height_offset = 0.1f * rescalesize;

            // Calculate tracking vector according to our camera
            var frustum = pass.DrawingCamera.ViewFrustum;
            var camera_matrix = frustum.CameraMatrix;
            // The view direction is the negated camera C axis. The Acos below assumes it and the
            // axis are both unit length.
            var tracking_vector = camera_matrix.C.Negate();

            // Find axis
            var axis_vector = actualmatrix.B.Normalize();

            // Calculate sweep points
            var cylinder_sweep_point = matrix.D + (axis_vector.Scale(cylinder_height)); //(0.0f, 0.0f, cylinder_height);
            var cone_sweep_point = matrix.D + (axis_vector.Scale(cone_height_offset));

            // Calculate vector orthogonal to tracking
            var orthog_vector = Float3.Cross(axis_vector, tracking_vector);
            // This vector is perpendicular to both the axis and the view direction, so points
            // swept from it trace the outline as the camera sees it.
            var orthog_vector_normalized = orthog_vector.Normalize();

            // Calculate angle between vectors
            var angle = (float)System.Math.Acos(tracking_vector.Dot(axis_vector));

            // The angle is folded so the result always lies in [0, π/2]. For example, 60° and 120°
            // between view and axis both give 30°, and the flag records which side the axis
            // points.
            var need_rotation_angle = (float)(System.Math.PI / 2.0 - angle);

            bool is_tracking_at_right_angle = true;

            if (angle > System.Math.PI / 2.0)
            {
                need_rotation_angle = (float)(angle - System.Math.PI / 2.0);
                is_tracking_at_right_angle = false;
            }

            // Calculate angle from a-axis to tip
            var angle_to_tip = (float)System.Math.Atan(cone_small_rad / cylinder_rad);

            // Calculate angle from a-axis to corner
            angle_to_tip = (float)(System.Math.PI / 2.0 - angle_to_tip);

            // Create line list
            var meshdata = new Mesh();
            meshdata.CreateLineList();
            meshdata.CreateVertexList();
            meshdata.CreateNormalList();
            meshdata.TextureCoordinates.CreateTextureCoordinateChannel(2);
            var total = 0;
            var indices = new List<int>();


            // angle_to_tip is π/2 − atan(0.05 / 0.1) ≈ 1.107 rad (about 63.4°), whatever the
            // factor. Below that value a closed half outline is drawn: the tip at rotation 0, the
            // apex along the axis, the tip at π, then the arc back. Otherwise the whole circle is
            // drawn.
            if (need_rotation_angle >= 0f && need_rotation_angle <= angle_to_tip)
            {
                //Sweep cone and move to position
                var curr = cylinder_sweep_point + (axis_vector.Scale(cylinder_rad)); //(0.0f, cylinder_rad, cylinder_height);

                //affect the tracking vector to change our viewing angle to our y-axis (bottom of cylinder)
                Float3 resulting_direction = axis_vector;
                if (is_tracking_at_right_angle)
                {
                    resulting_direction = axis_vector.Negate();
                }

                //rotate exactly the bottom of the cylinder to which invariably faces the camera
                Matrix34 mat1 = Matrix34.Rotation(0f, resulting_direction);
                // A zero rotation leaves orthog_vector unchanged, so this first tip lies straight
                // along it.
                var tip_direction = mat1.Transform3x3(orthog_vector);
                tip_direction = tip_direction.Normalize();
                var tip_sweep_point = tip_direction.Scale(cone_small_rad);
                var tip = cylinder_sweep_point + tip_sweep_point;



                meshdata.AddVertex(tip, true);
                // Every vertex gets exactly one texture coordinate and one normal, so the three
                // lists stay the same length. The values themselves are constant.
                meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                meshdata.AddNormal(Float3.XAxis);


                meshdata.AddVertex(curr, true);
                meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                meshdata.AddNormal(Float3.XAxis);


                //Add top vertex of the cylinder at the top
                mat1 = Matrix34.Rotation((float)System.Math.PI, resulting_direction);
                tip_direction = mat1.Transform3x3(orthog_vector);
                tip_direction = tip_direction.Normalize();
                tip_sweep_point = tip_direction.Scale(cone_small_rad);
                tip = cylinder_sweep_point + tip_sweep_point;

                meshdata.AddVertex(tip, true);
                meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                meshdata.AddNormal(Float3.XAxis);

                // total must always equal the number of vertices added, because the index lists
                // below address vertices by position.
                total += 3;


                //Sweep cone
                for (float f = (float)(System.Math.PI - 0.1); f >= 0.1f; f -= 0.1f)
                {
                    // The sweep runs from about π − 0.1 down to 0.1 in 0.1 steps. That adds about
                    // 30 vertices, so this outline has around 33 in all.
                    total++;

                    //Rotate along the orthog_vector to draw out tip positions
                    var mat = Matrix34.Rotation(f, resulting_direction);
                    var tip_dir = mat.Transform3x3(orthog_vector);
                    tip_dir = tip_dir.Normalize();
                    var tip_sweep_poin = tip_dir.Scale(cone_small_rad);
                    var tip_poi = cylinder_sweep_point + tip_sweep_poin;

                    meshdata.AddVertex(tip_poi, true);
                    meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                    meshdata.AddNormal(Float3.XAxis);
                }


                // Add lines to line list
                for (int i = 0; i < total - 1; i++)
                {
                    indices.Add(i);
                    indices.Add(i + 1);
                }

                // Closes the loop back to the first vertex.
                indices.Add(total - 1);
                indices.Add(0);

                meshdata.AddLineList(indices);

            }
            else
            {
                //Sweeper 360
                //Sweep around Y-axis
                for (float e = 0f; e <= (2 * System.Math.PI); e += 0.1f)
                {
                    // Sweeping 0 to 2π in 0.1 steps gives about 63 vertices. The closing line
                    // covers the gap left short of 2π.
                    total++;
                    //Sweep around new orthog coordinates
                    var matrix = Matrix34.Rotation(e, axis_vector);
                    var tip_direction = matrix.Transform3x3(orthog_vector);
                    tip_direction = tip_direction.Normalize();
                    var tip_sweep_point = tip_direction.Scale(cone_small_rad);
                    var tip = cylinder_sweep_point + tip_sweep_point;

                    meshdata.AddVertex(tip, true);
                    meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                    meshdata.AddNormal(Float3.XAxis);
                }

                // Add lines to line list for v2
                for (int i = 0; i < total - 1; i++)
                {
                    indices.Add(i);
                    indices.Add(i + 1);
                }

                indices.Add(total - 1);
                indices.Add(0);

                meshdata.AddLineList(indices);
            }


            //If the cone is actually visible to the camera
            if (need_rotation_angle >= 0f && need_rotation_angle < System.Math.PI / 2.0)
            {
                // need_rotation_angle never leaves [0, π/2], so this block is skipped only at
                // exactly π/2, when the axis points straight toward or away from the camera. The
                // offsets 0.1 + 0.7 of the factor put this far end at 0.8, the same point as
                // cylinder_sweep_point.
                var cone_sweep_point_2 = cone_sweep_point + (axis_vector.Scale(cone_height)); //(0.0f, 0.0f, cone_height);

                var direction = axis_vector;
                //affect the tracking vector to change our orientation facing the camera
                //affect the tracking vector to change our viewing angle to our y-axis (bottom of cylinder)
                if (is_tracking_at_right_angle)
                {
                    direction = axis_vector.Negate();
                }

                {
                    // This outline's indices start at its own first vertex, which comes after all
                    // vertices of the first outline.
                    var total_sphere_point = total;
                    {
                        //center of sphere
                        var mat = Matrix34.Rotation(0, direction);
                        var sweep_point_dir = mat.Transform3x3(orthog_vector);
                        sweep_point_dir = sweep_point_dir.Normalize();
                        var sweep_point = sweep_point_dir.Scale(cone_small_offset);
                        var sweep_point_loc = cone_sweep_point + sweep_point;

                        meshdata.AddVertex(sweep_point_loc, true);
                        meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                        meshdata.AddNormal(Float3.XAxis);
                    }
                    total++;
                    //Sweep around new orthog coordinates
                    for (float e = 0f; e <= (float)System.Math.PI; e += 0.1f)
                    {
                        total++;
                        var matrix = Matrix34.Rotation(e, direction);
                        var sweep_point_dir = matrix.Transform3x3(orthog_vector);
                        sweep_point_dir = sweep_point_dir.Normalize();
                        var sweep_point = sweep_point_dir.Scale(cone_small_offset);
                        var sweep_point_loc = cone_sweep_point_2 + sweep_point;

                        meshdata.AddVertex(sweep_point_loc, true);
                        meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                        meshdata.AddNormal(Float3.XAxis);
                    }

                    {
                        //center of sphere
                        var mat = Matrix34.Rotation((float)System.Math.PI, direction);
                        var sweep_point_dir = mat.Transform3x3(orthog_vector);
                        sweep_point_dir = sweep_point_dir.Normalize();
                        var sweep_point = sweep_point_dir.Scale(cone_small_offset);
                        var sweep_point_loc = cone_sweep_point + sweep_point;

                        meshdata.AddVertex(sweep_point_loc, true);
                        meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                        meshdata.AddNormal(Float3.XAxis);
                    }
                    total++;
                    //Sweep around new orthog coordinates
                    for (float e = (float)System.Math.PI - 0.1f; e >= 0.1f; e -= 0.1f)
                    {
                        total++;
                        var matrix = Matrix34.Rotation(e, direction);
                        var sweep_point_dir = matrix.Transform3x3(orthog_vector);
                        sweep_point_dir = sweep_point_dir.Normalize();
                        var sweep_point = sweep_point_dir.Scale(cone_small_offset);
                        var sweep_point_loc = cone_sweep_point_2 + sweep_point;

                        meshdata.AddVertex(sweep_point_loc, true);
                        meshdata.TextureCoordinates[0].AddTextureCoordinate(Float2.XAxis);
                        meshdata.AddNormal(Float3.XAxis);
                    }

                    // The first outline's indices were already handed to AddLineList, so the list
                    // is cleared and reused for a second, separate closed loop.
                    indices.Clear();
                    for (int i = total_sphere_point; i < total - 1; i++)
                    {
                        indices.Add(i);
                        indices.Add(i + 1);
                    }

                    indices.Add(total - 1);
                    indices.Add(total_sphere_point);
                    meshdata.AddLineList(indices);
                }
            }

            // Stored in the field directly and marked local, so Dispose or the next regeneration
            // releases this mesh.
            var axismesh = new MeshWrapper();
            axismesh.InitializeDirectMesh(meshdata);

            //save this generated mesh with the handle - it will dispose it/re-generate it when it is disposed
            //or regenerated
            this.drawLineMesh = axismesh;
            DrawLineMeshLocal = true;

            // The vertices were built in world space from matrix.D and the axis, so the identity
            // matrix is used.
            pass.DrawList.AddDrawable(drawLineMaterial, axismesh, Matrix34.Identity,
                        Pickable, null, false, System.Guid.Empty, System.Guid.Empty, lineMeshDrawState, DrawableSubListCategories.SeparateDepthObjects);
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Set after the first pass, so repeated Dispose calls do nothing.
        /// </summary>
        private bool _disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Meshes are released only on the disposing path, and ?. skips fields that are
                // null.
                if (disposing)
                {
                    if (DrawMeshLocal)
                        ((IDisposable)drawMesh)?.Dispose();
                    if (DrawSolidMeshLocal)
                        ((IDisposable)drawSolidMesh)?.Dispose();
                    if (DrawLineMeshLocal)
                        ((IDisposable)drawLineMesh)?.Dispose();
                }

                _disposedValue = true;
            }
        }


        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);

        }
        #endregion
    }
}
