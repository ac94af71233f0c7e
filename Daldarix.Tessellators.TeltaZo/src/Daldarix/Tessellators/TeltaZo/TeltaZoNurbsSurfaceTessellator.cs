/*
 * Tessellates NURBS surfaces by loading every surface into one native brep and passing that brep
 * to a TeltaZoBrepTessellator. The constructor creates the brep tessellator, and each Tessellate
 * call reuses it. Tessellate turns the refinement data into settings, creates a native brep and a
 * builder, feeds every surface of every node through the builder, deletes the builder and then
 * tessellates the wrapped brep. Disposal follows the usual pattern: the public Dispose and the
 * finalizer both go through Dispose(bool). Two helpers find the per-axis minimum and maximum
 * control-vertex coordinates of a surface.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Mesh;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Tessellation;
using Daldarix.Exchange.Tessellation.Interfaces;

namespace Daldarix.Tessellators.TeltaZo
{
    [PlugIn("TeltaZo Tessellator", Version = "1.0.0.0")]
    public class TeltaZoNurbsSurfaceTessellator : INurbsSurfaceDataTessellator, IDisposable
    {

        public bool m_Disposed;

        public TeltaZoBrepTessellator brepTessellator;

        public TeltaZoNurbsSurfaceTessellator()
        {
            this.m_Disposed = false;
            // Created once here and shared by every later Tessellate call on this instance.
            this.brepTessellator = new TeltaZoBrepTessellator();
        }

        /// <summary>
        /// Runs only when Dispose was not called, and passes false so managed cleanup is skipped
        /// during garbage collection.
        /// </summary>
        ~TeltaZoNurbsSurfaceTessellator()
        {
            this.Dispose(false);
        }

        private void ReleaseManagedResources()
        {
        }

        public virtual string Id
        {
            get
            {
                return "TeltaZo";
            }
        }

        /// <summary>
        /// Builds one native brep of all the surfaces and tessellates it under partName. The
        /// tolerances go to the tessellator as given; the edge length limits it only when
        /// UseMaxEdgeLength is set.
        /// </summary>
        public unsafe MeshData Tessellate(IDictionary<SceneNodeId, IList<NurbsSurfaceData>> nodeIdToSurfaceDictionary, IMeshRefinementData meshRefinementData,
            string partName, ProgressReportDelegate progressReportDelegate, MessageReportDelegate messageReportDelegate)
        {
            // The same settings object goes to every surface build and to the final tessellation,
            // so both stages use the same tolerances.
            NurbsSurfaceDataTessellationSettings settings = new NurbsSurfaceDataTessellationSettings
            {
                DistTolerance = meshRefinementData.DistTolerance,
                NormalAngleTolerance = meshRefinementData.NormalAngleTolerance,
                MaxEdgeLength = meshRefinementData.UseMaxEdgeLength ? meshRefinementData.MaxEdgeLength : 0.0
            };
            IwBrep* iwBrep = Module1.NewBrep();
            // The return sits inside the using block, so the wrapper is disposed only after the
            // brep tessellator has produced its mesh.
            using (Brep brep = new Brep(iwBrep))
            {
                // The builder is bound to iwBrep, so each region built through it lands in the
                // same brep.
                IwBrepBuilder* builder = Module1.NewBrepBuilder(iwBrep);
                // Node ids are ignored and all nodes' surfaces merge into one brep and one mesh.
                // An empty dictionary still yields a tessellation of an empty brep.
                foreach (IList<NurbsSurfaceData> surfaces in nodeIdToSurfaceDictionary.Values)
                {
                    foreach (NurbsSurfaceData surface in surfaces)
                    {
                        Module1.BuildNurbsSurfaceRegions(builder, surface, iwBrep, settings);
                    }
                }
                // The builder is deleted before tessellation, and the brep it filled stays alive
                // inside the using block.
                Module1.DeleteBrepBuilder(builder);
                return this.brepTessellator.Tessellate(brep, settings, partName, progressReportDelegate, 0f, 1f);
            }
        }

        /// <summary>
        /// Gets the minimum cv extents for a nurbs surface data object.
        /// </summary>
        /// <param name="surface">The surface.</param>
        private Float3 GetMinCVExtents(NurbsSurfaceData surface)
        {
            Float3 result;
            // If either count is zero, for example 3 by 0 control vertices, the product is 0 and
            // the origin is returned instead of the float.MaxValue start values.
            if (surface.CvCountU * surface.CvCountV != 0)
            {
                // Starting every axis at float.MaxValue lets the first control vertex replace all
                // three components. The W component of each Float4 is never read.
                Float3 extents = new Float3(float.MaxValue, float.MaxValue, float.MaxValue);
                for (int i = 0; i < surface.CvCountU; i++)
                {
                    for (int j = 0; j < surface.CvCountV; j++)
                    {
                        Float4 cv = surface.GetCv(i, j);
                        if (cv.X < extents.X)
                        {
                            extents.X = cv.X;
                        }
                        if (cv.Y < extents.Y)
                        {
                            extents.Y = cv.Y;
                        }
                        if (cv.Z < extents.Z)
                        {
                            extents.Z = cv.Z;
                        }
                    }
                }
                result = extents;
            }
            else
            {
                result = Float3.Origin;
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetMinCVExtents: it keeps the largest X, Y and Z, and returns the origin when
        /// either control-vertex count is zero.
        /// </summary>
        private Float3 GetMaxCVExtents(NurbsSurfaceData surface)
        {
            Float3 result;
            if (surface.CvCountU * surface.CvCountV != 0)
            {
                // float.MinValue is the most negative finite float, so the first control vertex
                // raises every component.
                Float3 extents = new Float3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < surface.CvCountU; i++)
                {
                    for (int j = 0; j < surface.CvCountV; j++)
                    {
                        Float4 cv = surface.GetCv(i, j);
                        if (cv.X > extents.X)
                        {
                            extents.X = cv.X;
                        }
                        if (cv.Y > extents.Y)
                        {
                            extents.Y = cv.Y;
                        }
                        if (cv.Z > extents.Z)
                        {
                            extents.Z = cv.Z;
                        }
                    }
                }
                result = extents;
            }
            else
            {
                result = Float3.Origin;
            }
            return result;
        }

        /// <summary>
        /// disposing is true only when the public Dispose calls this method; the finalizer passes
        /// false.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManagedResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Stops the finalizer from running again on an object that has already been disposed.
            GC.SuppressFinalize(this);
        }
    }

}
