/*
 * Holds a set of mesh processing options (vertex welding, normal rebuilding, texture-coordinate
 * baking and triangle stripping) and applies them to an IMesh. ApplyOperationsToMesh runs every
 * step in a fixed order: weld, normals, texture bake, then stripping, with each step taking the
 * mesh returned by the one before. ApplyIncrementalOperationsToMesh compares this instance with a
 * target instance and reruns only the steps whose settings differ, using the target's settings.
 * When any normal setting differs, it falls back to the target's full run. The Apply* methods set
 * related flags together, and beenCollapsed lets later weld passes return the mesh unchanged.
 */
using System;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces;
using SharpDX;
using System.ComponentModel;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Serializable and ExpandableObjectConverter let an instance be serialized and shown as an
    /// expandable group of properties in a property grid.
    /// </summary>
    [Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeshOperations : IMeshOperations, ICloneable
    {
        /// <summary>
        /// Read only by the weld-only branch of DoWeldOperation, through OptimizeForPRT; the
        /// collapse methods reset it to this same default.
        /// </summary>
        private float weldThreshold = 0.0001f;
        /// <summary>
        /// Read only on the faceted path, where it is passed to BuildFacetedNormals.
        /// </summary>
        private float rebuildNormalsFacetAngle = 1f;
        /// <summary>
        /// Stays -1 until ApplyTextureCoordinateMapping stores a channel.
        /// </summary>
        private int bakeTCMappingChannel = -1;

        public MeshOperations()
        { }

        /// <summary>
        /// This instance describes the settings the mesh was last built with, and the target gives
        /// the new settings. For example, if only bakeTCMapping differs, only the texture bake and
        /// the later tangent and strip checks run.
        /// </summary>
        public IMesh ApplyIncrementalOperationsToMesh(IMesh mesh, IMeshOperations itarget)
        {
            // The cast throws InvalidCastException if another IMeshOperations implementation is
            // passed.
            MeshOperations target = (MeshOperations)itarget;

            // if any normal operation has changed we simply have to regenerate the whole mesh
            if ((target.rebuildNormals != this.rebuildNormals) ||
                (target.rebuildNormalsFacetAngle != this.rebuildNormalsFacetAngle) ||
                (target.rebuildNormalsFaceted != this.rebuildNormalsFaceted))
            {
                Base.Diagnostics.ConsoleOutput.Print("Doing full mesh re-operation.");
                // Rebuilds from the given mesh with every step, so the weld, bake and strip checks
                // below are skipped.
                return target.ApplyOperationsToMesh(mesh);
            }

            // DoWeldOperation reads the target's flags, including its beenCollapsed, so a target
            // that was already collapsed returns the mesh unchanged.
            if (target.zeroNormals != this.zeroNormals ||
                target.weldVertices != this.weldVertices)
            {
                Base.Diagnostics.ConsoleOutput.Print("Doing mesh weld only.");
                mesh = target.DoWeldOperation(mesh);
            }

            // This compares by reference, so an equal mapping in a different object still counts
            // as a change. Comparing against a Clone of this instance therefore re-bakes whenever
            // tcMapping is non-null, because Clone copies the mapping.
            if (target.bakeTCMapping != this.bakeTCMapping ||
                !object.ReferenceEquals(target.tcMapping, this.tcMapping))
            {
                Base.Diagnostics.ConsoleOutput.Print("Doing re-texture bake only.");
                mesh = target.DoTextureOperation(mesh);
            }

            // must do this after performing operation because it is in doDeliver
            if (mesh.HasAnyTextureCoordinates && !mesh.HasTangents)
                MeshOperator.BuildTangentsFromUVs(mesh);

            // do any operations that relate to the global attributes

            if (target.doTriStripping && mesh.HasFaces && !mesh.HasFacesStrip)
            {
                // Cloning first leaves the caller's mesh untouched; ConvertToTriangleStrips
                // returns the converted mesh.
                mesh = mesh.Clone() as IMesh;
                mesh = MeshOperator.ConvertToTriangleStrips(mesh);
            }

            if (!target.doTriStripping && !mesh.HasFaces && mesh.HasFacesStrip)
            {
                mesh = mesh.Clone() as IMesh;
                // ConvertFromTriangleStrips works on the clone in place, so its return value is
                // not needed.
                MeshOperator.ConvertFromTriangleStrips(mesh);
            }

            return mesh;
        }

        public IMesh ApplyOperationsToMesh(IMesh mesh)
        {
            IMesh result;

            // Each step receives the previous result, so normals and texture coordinates are built
            // on the welded mesh, and stripping sees the final geometry.
            result = DoWeldOperation(mesh);
            result = DoNormalOperation(result);
            result = DoTextureOperation(result);
            result = DoStrippingOperation(result);

            return result;
        }

        /// <summary>
        /// The branches are checked in order, so zeroNormals together with weldVertices takes the
        /// first branch, not either single-flag branch.
        /// </summary>
        private IMesh DoWeldOperation(IMesh mesh)
        {
            // cleaning up connectivity

            if (zeroNormals && weldVertices)
            {
                // Only the weld-only branch sets beenCollapsed, so this branch and the zeroNormals
                // branch run again on every call while the flag stays false.
                if (!beenCollapsed)
                    return MeshOptimizer.Optimize2(mesh, VertexComparisonOptions.IgnoreNormalsAndTexCoords);
                else
                    return mesh;
            }
            else if (zeroNormals)
            {
                if (!beenCollapsed)
                    return MeshOperator.CollapseFacetedVertices(mesh);
                else
                    return mesh;
            }
            else if (weldVertices)
            {
                if (!beenCollapsed)
                {
                    beenCollapsed = true;

                    // Vertices within weldThreshold are merged, and texture coordinates are
                    // ignored when comparing them.
                    return MeshOptimizer.OptimizeForPRT(mesh, weldThreshold, VertexComparisonOptions.IgnoreTexCoords);
                }
                else
                    return mesh;
            }

            return mesh;
        }

        /// <summary>
        /// Normals are written into the given mesh; on failure an error is logged and the mesh is
        /// returned as it is.
        /// </summary>
        private IMesh DoNormalOperation(IMesh mesh)
        {
            // rebuilding normals

            if (rebuildNormals)
            {
                if (!rebuildNormalsFaceted)
                {
                    if (!MeshOperator.BuildNormals(mesh))
                        Base.Diagnostics.ConsoleOutput.Error("MeshOperations: Failed to build smooth normals. Ignoring error.");
                }
                else
                {
                    bool result;

                    // forPartSplitting is passed on as the last argument of BuildFacetedNormals.
                    if (forPartSplitting)
                        result = MeshOperator.BuildFacetedNormals(mesh, rebuildNormalsFacetAngle, true);
                    else
                        result = MeshOperator.BuildFacetedNormals(mesh, rebuildNormalsFacetAngle, false);

                    if (!result)
                        Base.Diagnostics.ConsoleOutput.Error("MeshOperations: Failed to build faceted normals. Ignoring error.");
                }
            }

            return mesh;
        }

        /// <summary>
        /// The coordinates are built into the given mesh, so the same reference is returned.
        /// </summary>
        private IMesh DoTextureOperation(IMesh mesh)
        {
            if (bakeTCMapping)
                MeshOperator.BuildTextureCoordinates(mesh, tcMapping, true);

            return mesh;
        }

        /// <summary>
        /// Uses the same stripping rules as the end of ApplyIncrementalOperationsToMesh; a mesh
        /// that has neither faces nor strips passes through unchanged.
        /// </summary>
        private IMesh DoStrippingOperation(IMesh mesh)
        {
            // go to strips for indexed to tristrip conversion
            if (mesh.HasFaces && !mesh.HasFacesStrip && doTriStripping)
            {
                mesh = mesh.Clone() as IMesh;
                return MeshOperator.ConvertToTriangleStrips(mesh);
            }

            // parts can also be stripped to present faster to
            // the hardware, however if this optimization has not been
            // chosen it must convert back to indexed faces, it cannot
            // leave it in stripped form!
            if (!doTriStripping && !mesh.HasFaces && mesh.HasFacesStrip)
            {
                mesh = mesh.Clone() as IMesh;
                MeshOperator.ConvertFromTriangleStrips(mesh);
            }

            return mesh;
        }

        public bool ZeroNormals
        {
            get { return zeroNormals; }
            set { zeroNormals = value; }
        }

        public bool DoTriStripping
        {
            get { return doTriStripping; }
            set { doTriStripping = value; }
        }

        public bool WeldVertices
        {
            get { return weldVertices; }
            set { weldVertices = value; }
        }

        public float WeldThreshold
        {
            get { return weldThreshold; }
            set { weldThreshold = value; }
        }

        public bool RebuildNormals
        {
            get { return rebuildNormals; }
            set { rebuildNormals = value; }
        }

        public bool RebuildNormalsFaceted
        {
            get { return rebuildNormalsFaceted; }
            set { rebuildNormalsFaceted = value; }
        }

        public float RebuildNormalsFacetAngle
        {
            get { return rebuildNormalsFacetAngle; }
            set { rebuildNormalsFacetAngle = value; }
        }

        public bool BakeTCMapping
        {
            get { return bakeTCMapping; }
            set { bakeTCMapping = value; }
        }

        public TextureCoordinateMapping TCMapping
        {
            get { return tcMapping; }
            set { tcMapping = value; }
        }

        public int BakeTCMappingChannel
        {
            get { return bakeTCMappingChannel; }
            set { bakeTCMappingChannel = value; }
        }

        /// <summary>
        /// Setting this to false lets the next weld pass run again.
        /// </summary>
        public bool BeenCollapsed
        {
            get { return beenCollapsed; }
            set { beenCollapsed = value; }
        }

        /// <summary>
        /// Setting both flags selects the Optimize2 branch of DoWeldOperation, which ignores
        /// normals and texture coordinates.
        /// </summary>
        public void ApplyCollapseFacetedNormals()
        {
            zeroNormals = true;
            weldVertices = true;
            this.weldThreshold = 0.0001f;
        }

        /// <summary>
        /// The 1.7 angle is stored, but the smooth path does not read it.
        /// </summary>
        public void ApplySmoothNormals()
        {
            rebuildNormals = true;
            rebuildNormalsFaceted = false;
            rebuildNormalsFacetAngle = 1.7f;
        }

        public void ApplyFacetedNormals(float facetangle)
        {
            rebuildNormals = true;
            rebuildNormalsFaceted = true;
            rebuildNormalsFacetAngle = facetangle;
        }

        public void ApplyTextureCoordinateMapping(TextureCoordinateMapping mapping, int channel)
        {
            bakeTCMapping = true;
            bakeTCMappingChannel = channel;
            tcMapping = mapping;
        }

        // welds vertices for optimal PRT 
        public void ApplyCollapseVerticesForPRT()
        {
            if (rebuildNormals)
                return;

            weldVertices = true;
            zeroNormals = false;
            this.weldThreshold = 0.0001f;
        }

        public void ApplyTriangleStripification()
        {
            doTriStripping = true;
        }

        public void RemoveTriangleStripification()
        {
            doTriStripping = false;
        }

        // hack function to do this based on "RebuildPartConnectivity"
        // for the dynamic part splitter
        public void ApplyRebuildPartConnectivity(float facetangle)
        {
            zeroNormals = true;
            weldVertices = false;
            this.weldThreshold = 0.0001f;

            rebuildNormals = true;
            rebuildNormalsFaceted = true;
            rebuildNormalsFacetAngle = facetangle;
            forPartSplitting = true; // special for when splitting parts
        }

        /// <summary>
        /// Copies every setting except forPartSplitting, which starts as false in the clone. The
        /// mapping is cloned too, so the clone's tcMapping is a different object.
        /// </summary>
        public object Clone()
        {
            MeshOperations result = new MeshOperations();
            result.zeroNormals = zeroNormals;
            result.weldVertices = weldVertices;
            result.weldThreshold = weldThreshold;

            result.rebuildNormals = rebuildNormals;
            result.rebuildNormalsFaceted = rebuildNormalsFaceted;
            result.rebuildNormalsFacetAngle = rebuildNormalsFacetAngle;

            result.bakeTCMapping = bakeTCMapping;
            if(tcMapping != null)
                result.tcMapping = tcMapping.Clone() as TextureCoordinateMapping;
            result.bakeTCMappingChannel = bakeTCMappingChannel;
            
            result.beenCollapsed = beenCollapsed;
            result.doTriStripping = doTriStripping;
            return result;

        }

       

        /// <summary>
        /// These flags select which branches the Do* methods take; all default to false, so a new
        /// instance returns the mesh unchanged unless it is stripped.
        /// </summary>
        private bool zeroNormals = false;
        private bool weldVertices = false;
        private bool rebuildNormals = false;
        private bool rebuildNormalsFaceted = false;
        private bool bakeTCMapping = false;
        private TextureCoordinateMapping tcMapping;
        private bool beenCollapsed = false;
        private bool doTriStripping = false;
        private bool forPartSplitting = false;

    }
}
