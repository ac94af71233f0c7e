/*
 * Per-type support code for polygon-mesh topology, tessellation drivers and typed pointer lists.
 * Initializers pass fixed default arguments to construction routines. Delete routines tear an
 * object down and optionally release its storage. Type-code queries answer for their own code and
 * otherwise defer to a more general check. Navigation helpers walk upward from an edge through
 * loop, face and shell to the brep, and a GCHandle slot links a managed MeshData object to
 * unmanaged memory: its Init must come before Set and Get, and its Free ends its life.
 */
using System;

internal partial class Module1
{
    /// <summary>
    /// Fills a tolerance record with fixed defaults by passing six doubles to gpd; the 20 and 0.001
    /// are the only non-zero values, and anything that reads these tolerances starts from exactly
    /// these numbers.
    /// </summary>
    internal static unsafe void InitSubdivisionTolerances(IwSubdivisionTolerances* self)
    {
        gpd(self, 0d, 20d, 0d, 0d, 0d, 0.001d);
    }

    /// <summary>
    /// Sets up an empty handle by passing zero for all three arguments of gpm, so the list starts
    /// with no elements.
    /// </summary>
    internal static unsafe void InitPolyFaceListHandle(PolyFaceListHandle* self)
    {
        gpm(self, 0u, 0L, 0u);
    }

    /// <summary>
    /// Delete routines in this file share one protocol: run the type's teardown routine first, then
    /// release the storage only when bit 0 of flags is set. For flags 0 the object is torn down but
    /// its memory stays with the caller, as for an object embedded in another. For flags 1 the
    /// memory is freed. The same pointer is returned in both cases, so after a freeing call it must
    /// not be dereferenced.
    /// </summary>
    internal static unsafe void* DeletePolyFaceListHandle(PolyFaceListHandle* self, uint flags)
    {
        how(self);
        // Only the lowest bit is tested, so flags 2 behaves like 0 and flags 3 behaves like 1.
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteHierarchyElement(IwHierarchyElement* self, uint flags)
    {
        gps(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteSurfaceHierarchyElement(IwSurfaceHierarchyElement* self, uint flags)
    {
        gpy(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteGrid(IwGrid* self, uint flags)
    {
        ivr(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteGrid2D(IwGrid2D* self, uint flags)
    {
        ipo(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Default edge callback; it ignores the edge and always returns 0.
    /// </summary>
    internal static unsafe uint TessCallbackEdgeDefault(IwTessCallback* self, IwPolyEdge* pEdge)
    {
        return 0u;
    }

    /// <summary>
    /// Second default edge callback with the same body: it always returns 0 whatever edge is
    /// passed.
    /// </summary>
    internal static unsafe uint TessCallbackEdgeDefault2(IwTessCallback* self, IwPolyEdge* pEdge)
    {
        return 0u;
    }

    /// <summary>
    /// Default segment callback; it returns 1 for every start point, end point and ratio, because
    /// none of its arguments are read.
    /// </summary>
    internal static unsafe int TessCallbackSegmentDefault(IwTessCallback* self, IwVector3d* crStartPt, IwVector3d* crEndPt, double dRatio)
    {
        return 1;
    }

    /// <summary>
    /// Disposing a callback does nothing, so a callback owns no resources that need releasing here.
    /// </summary>
    internal static unsafe void DisposeTessCallback(IwTessCallback* self)
    {
    }

    /// <summary>
    /// Assignment copies nothing from other and returns self unchanged, so the target keeps
    /// whatever state it already had.
    /// </summary>
    internal static unsafe IwTessCallback* AssignTessCallback(IwTessCallback* self, IwTessCallback* other)
    {
        return self;
    }

    internal static unsafe void* DeletePolyVertAuxData(IwPolyVertAuxData* self, uint flags)
    {
        grx(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Releases a poly vertex through iwos_Free. ilu is evaluated on the object before iwos_Free
    /// runs, so it still reads live memory; the same two-step pattern is used by every Free routine
    /// below.
    /// </summary>
    internal static unsafe void FreePolyVertex(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    /// <summary>
    /// Returns this type's fixed code. IsPolyVertexOfType compares against the same literal, so the
    /// two must be changed together.
    /// </summary>
    internal static unsafe int GetPolyVertexType(IwPolyVertex* self)
    {
        return 18008;
    }

    /// <summary>
    /// Type test: returns 1 for the vertex's own code and otherwise asks the general topology check
    /// fcf. A query for any code that fcf accepts therefore also succeeds for a vertex.
    /// </summary>
    internal static unsafe int IsPolyVertexOfType(IwPolyVertex* self, int type)
    {
        int result;
        if (18008 == type)
        {
            result = 1;
        }
        else
        {
            result = fcf((IwTopology*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Teardown is ivy. When bit 0 is set, storage goes through FreePolyVertex rather than FreeRaw,
    /// matching how vertices are allocated.
    /// </summary>
    internal static unsafe void* DeletePolyVertex(IwPolyVertex* self, uint flags)
    {
        ivy(self);
        if ((1u & flags) != 0u)
        {
            FreePolyVertex(self);
        }
        return self;
    }

    internal static unsafe void FreePolyEdge(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetPolyEdgeType(IwPolyEdge* self)
    {
        return 18007;
    }

    internal static unsafe int IsPolyEdgeOfType(IwPolyEdge* self, int type)
    {
        int result;
        if (18007 == type)
        {
            result = 1;
        }
        else
        {
            result = fcf((IwTopology*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Same protocol as DeletePolyVertex: teardown through ipv, then release through FreePolyEdge
    /// when bit 0 is set.
    /// </summary>
    internal static unsafe void* DeletePolyEdge(IwPolyEdge* self, uint flags)
    {
        ipv(self);
        if ((1u & flags) != 0u)
        {
            FreePolyEdge(self);
        }
        return self;
    }

    internal static unsafe void FreePolyLoop(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetPolyLoopType(IwPolyLoop* self)
    {
        return 18006;
    }

    /// <summary>
    /// Loops, faces, shells and regions defer to fdi on IwOwningTopology, whereas vertices and
    /// edges defer to fcf on IwTopology. The fallback therefore follows the cast used here.
    /// </summary>
    internal static unsafe int IsPolyLoopOfType(IwPolyLoop* self, int type)
    {
        int result;
        if (18006 == type)
        {
            result = 1;
        }
        else
        {
            result = fdi((IwOwningTopology*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Constructs the loop by passing a single zero argument to gti.
    /// </summary>
    internal static unsafe void InitPolyLoop(IwPolyLoop* self)
    {
        gti(self, 0L);
    }

    internal static unsafe void* DeletePolyLoop(IwPolyLoop* self, uint flags)
    {
        gtc(self);
        if ((1u & flags) != 0u)
        {
            FreePolyLoop(self);
        }
        return self;
    }

    internal static unsafe void FreePolyFace(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetPolyFaceType(IwPolyFace* self)
    {
        return 18005;
    }

    /// <summary>
    /// A face answers 1 for its own code and otherwise asks fdi. IsCPolyFaceOfType builds on this
    /// check.
    /// </summary>
    internal static unsafe int IsPolyFaceOfType(IwPolyFace* self, int type)
    {
        int result;
        if (18005 == type)
        {
            result = 1;
        }
        else
        {
            result = fdi((IwOwningTopology*)self, type);
        }
        return result;
    }

    internal static unsafe void* DeletePolyFace(IwPolyFace* self, uint flags)
    {
        izt(self);
        if ((1u & flags) != 0u)
        {
            FreePolyFace(self);
        }
        return self;
    }

    /// <summary>
    /// Empty list setup: zero count, zero pointer-sized value and zero flags are passed to hoz, the
    /// same shape used by the other list initializers below.
    /// </summary>
    internal static unsafe void InitPolyFaceList(PolyFaceList* self)
    {
        hoz(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeletePolyFaceList(PolyFaceList* self, uint flags)
    {
        hqa(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Returns the pointer unchanged; no conversion or lookup takes place.
    /// </summary>
    internal static unsafe IwCPolyFace* GetCPolyFace(IwCPolyFace* self)
    {
        return self;
    }

    internal static unsafe void FreeCPolyFace(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetCPolyFaceType(IwCPolyFace* self)
    {
        return 18004;
    }

    /// <summary>
    /// Worked example: for type 18004 this returns 1 directly. For 18005 it falls through to
    /// IsPolyFaceOfType, which matches that code and returns 1. So a CPolyFace reports itself as
    /// both its own type and a poly face.
    /// </summary>
    internal static unsafe int IsCPolyFaceOfType(IwCPolyFace* self, int type)
    {
        int result;
        if (18004 == type)
        {
            result = 1;
        }
        else
        {
            result = IsPolyFaceOfType((IwPolyFace*)self, type);
        }
        return result;
    }

    internal static unsafe void* DeleteCPolyFace(IwCPolyFace* self, uint flags)
    {
        jal(self);
        if ((1u & flags) != 0u)
        {
            FreeCPolyFace(self);
        }
        return self;
    }

    internal static unsafe void FreePolyShell(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetPolyShellType(IwPolyShell* self)
    {
        return 18003;
    }

    internal static unsafe int IsPolyShellOfType(IwPolyShell* self, int type)
    {
        int result;
        if (18003 == type)
        {
            result = 1;
        }
        else
        {
            result = fdi((IwOwningTopology*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Shell assignment forwards to fdj on the owning-topology base and returns self so calls can
    /// be chained.
    /// </summary>
    internal static unsafe IwPolyShell* AssignPolyShell(IwPolyShell* self, IwPolyShell* other)
    {
        fdj((IwOwningTopology*)self, (IwOwningTopology*)other);
        return self;
    }

    internal static unsafe void InitPolyShell(IwPolyShell* self)
    {
        guo(self, 0L);
    }

    internal static unsafe void* DeletePolyShell(IwPolyShell* self, uint flags)
    {
        guk(self);
        if ((1u & flags) != 0u)
        {
            FreePolyShell(self);
        }
        return self;
    }

    internal static unsafe void FreePolyRegion(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetPolyRegionType(IwPolyRegion* self)
    {
        return 18002;
    }

    internal static unsafe int IsPolyRegionOfType(IwPolyRegion* self, int type)
    {
        int result;
        if (18002 == type)
        {
            result = 1;
        }
        else
        {
            result = fdi((IwOwningTopology*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Region assignment uses the same fdj base routine as shell assignment.
    /// </summary>
    internal static unsafe IwPolyRegion* AssignPolyRegion(IwPolyRegion* self, IwPolyRegion* other)
    {
        fdj((IwOwningTopology*)self, (IwOwningTopology*)other);
        return self;
    }

    internal static unsafe void* DeletePolyRegion(IwPolyRegion* self, uint flags)
    {
        gut(self);
        if ((1u & flags) != 0u)
        {
            FreePolyRegion(self);
        }
        return self;
    }

    internal static unsafe void FreePolyBrep(void* ptr)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    /// <summary>
    /// This overload ignores context and releases memory exactly as the one-argument version does.
    /// </summary>
    internal static unsafe void FreePolyBrep(void* ptr, IwContext* context)
    {
        iwos_Free(ptr, ilu((IwObject*)ptr));
    }

    internal static unsafe int GetPolyBrepType(IwPolyBrep* self)
    {
        return 18001;
    }

    /// <summary>
    /// Brep type test falls back to fef on IwSAGObject instead of the topology checks used by the
    /// other poly types.
    /// </summary>
    internal static unsafe int IsPolyBrepOfType(IwPolyBrep* self, int type)
    {
        int result;
        if (18001 == type)
        {
            result = 1;
        }
        else
        {
            result = fef((IwSAGObject*)self, type);
        }
        return result;
    }

    internal static unsafe void InitPolyBrepList(PolyBrepList* self)
    {
        hqc(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeletePolyBrepList(PolyBrepList* self, uint flags)
    {
        hrd(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void InitTriangleList(TriangleList* self)
    {
        hrf(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeleteTriangleList(TriangleList* self, uint flags)
    {
        hsg(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Unlike the other containers, the bag is constructed with 1000 as its single argument rather
    /// than zeros.
    /// </summary>
    internal static unsafe void InitTriangleBag(IwTriangleBag* self)
    {
        gvt(self, 1000u);
    }

    internal static unsafe void* DeleteTriangleBag(IwTriangleBag* self, uint flags)
    {
        ipt(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void InitPolyEdgeList(PolyEdgeList* self)
    {
        hsi(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeletePolyEdgeList(PolyEdgeList* self, uint flags)
    {
        htj(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void InitPolyLoopList(PolyLoopList* self)
    {
        htl(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeletePolyLoopList(PolyLoopList* self, uint flags)
    {
        hum(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void InitPolyVertexList(PolyVertexList* self)
    {
        huo(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeletePolyVertexList(PolyVertexList* self, uint flags)
    {
        hvp(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Returns the face that owns this edge, or null when gwq gives no loop for the edge. The face
    /// lookup gwg is reached only after the null check.
    /// </summary>
    internal static unsafe IwPolyFace* GetPolyEdgeFace(IwPolyEdge* self)
    {
        IwPolyLoop* polyLoop;
        IwPolyFace* result;
        result = null;
        polyLoop = gwq(self);
        if (polyLoop != null)
        {
            result = gwg(polyLoop);
        }
        return result;
    }

    /// <summary>
    /// Gathers the face's loops into rPolyLoops through the shared routine fds. The list is cast to
    /// dk*, so fds works on any of these list types.
    /// </summary>
    internal static unsafe void GetPolyFaceLoops(IwPolyFace* self, PolyLoopList* rPolyLoops)
    {
        fds((IwOwningTopology*)self, (dk*)rPolyLoops);
    }

    /// <summary>
    /// Returns 1 when the loop has no edge at all from gxa. Otherwise it returns 1 only when gwk
    /// and gwl give the same pointer for that edge, and 0 when they differ. The empty case is
    /// treated as degenerate rather than rejected.
    /// </summary>
    internal static unsafe int IsPolyLoopDegenerate(IwPolyLoop* self)
    {
        IwPolyEdge* polyEdge;
        int result;
        int intermediate;
        polyEdge = gxa(self);
        if (polyEdge == null)
        {
            result = 1;
        }
        else
        {
            intermediate = 0;
            if (gwk(polyEdge) == gwl(polyEdge))
            {
                intermediate = 1;
            }
            result = intermediate;
        }
        return result;
    }

    /// <summary>
    /// The edge, face, shell and region collectors below differ only in their argument types; each
    /// forwards to fds after the same two casts.
    /// </summary>
    internal static unsafe void GetPolyLoopEdges(IwPolyLoop* self, PolyEdgeList* rPolyEdges)
    {
        fds((IwOwningTopology*)self, (dk*)rPolyEdges);
    }

    internal static unsafe void GetPolyShellFaces(IwPolyShell* self, PolyFaceList* rPolyFaces)
    {
        fds((IwOwningTopology*)self, (dk*)rPolyFaces);
    }

    internal static unsafe void GetPolyRegionShells(IwPolyRegion* self, ge* rPolyShells)
    {
        fds((IwOwningTopology*)self, (dk*)rPolyShells);
    }

    internal static unsafe void GetPolyBrepRegions(IwPolyBrep* self, gf* rPolyRegions)
    {
        fds((IwOwningTopology*)self, (dk*)rPolyRegions);
    }

    /// <summary>
    /// Composes gxk and gxj directly with no null check in between, unlike the guarded edge, loop
    /// and face versions below.
    /// </summary>
    internal static unsafe IwPolyBrep* GetPolyShellBrep(IwPolyShell* self)
    {
        return gxj(gxk(self));
    }

    /// <summary>
    /// gww is called twice, once for the test and once for the lookup. A null gww result makes this
    /// return null without calling GetPolyShellBrep.
    /// </summary>
    internal static unsafe IwPolyBrep* GetPolyFaceBrep(IwPolyFace* self)
    {
        IwPolyBrep* result;
        result = null;
        if (gww(self) != null)
        {
            result = GetPolyShellBrep(gww(self));
        }
        return result;
    }

    /// <summary>
    /// Step of the upward chain: loop to face, then GetPolyFaceBrep. Null is returned if the loop
    /// has no face.
    /// </summary>
    internal static unsafe IwPolyBrep* GetPolyLoopBrep(IwPolyLoop* self)
    {
        IwPolyBrep* result;
        result = null;
        if (gwg(self) != null)
        {
            result = GetPolyFaceBrep(gwg(self));
        }
        return result;
    }

    /// <summary>
    /// Entry point of the chain edge, loop, face, shell, brep. Example: an edge with a loop whose
    /// face has no shell returns null from GetPolyFaceBrep, and that null propagates back here.
    /// </summary>
    internal static unsafe IwPolyBrep* GetPolyEdgeBrep(IwPolyEdge* self)
    {
        IwPolyBrep* result;
        result = null;
        if (gwq(self) != null)
        {
            result = GetPolyLoopBrep(gwq(self));
        }
        return result;
    }

    internal static unsafe int GetEdgeType(IwEdge* self)
    {
        return 16016;
    }

    /// <summary>
    /// Edge type test; it uses a different code range from the poly types and defers to fdi when
    /// the code differs.
    /// </summary>
    internal static unsafe int IsEdgeOfType(IwEdge* self, int type)
    {
        int result;
        if (16016 == type)
        {
            result = 1;
        }
        else
        {
            result = fdi((IwOwningTopology*)self, type);
        }
        return result;
    }

    /// <summary>
    /// B-rep edges, vertexuses and edgeuses release their storage through fcn instead of FreeRaw
    /// when bit 0 is set.
    /// </summary>
    internal static unsafe void* DeleteEdge(IwEdge* self, uint flags)
    {
        isp(self);
        if ((1u & flags) != 0u)
        {
            fcn(self);
        }
        return self;
    }

    internal static unsafe void InitEdgeList(EdgeList* self)
    {
        hvr(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeleteEdgeList(EdgeList* self, uint flags)
    {
        hws(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe int GetVertexuseType(IwVertexuse* self)
    {
        return 16006;
    }

    /// <summary>
    /// Vertexuse and edgeuse type tests defer to fcf on IwTopology after checking their own codes.
    /// </summary>
    internal static unsafe int IsVertexuseOfType(IwVertexuse* self, int type)
    {
        int result;
        if (16006 == type)
        {
            result = 1;
        }
        else
        {
            result = fcf((IwTopology*)self, type);
        }
        return result;
    }

    internal static unsafe void* DeleteVertexuse(IwVertexuse* self, uint flags)
    {
        iyf(self);
        if ((1u & flags) != 0u)
        {
            fcn(self);
        }
        return self;
    }

    internal static unsafe int GetEdgeuseType(IwEdgeuse* self)
    {
        return 16005;
    }

    internal static unsafe int IsEdgeuseOfType(IwEdgeuse* self, int type)
    {
        int result;
        if (16005 == type)
        {
            result = 1;
        }
        else
        {
            result = fcf((IwTopology*)self, type);
        }
        return result;
    }

    internal static unsafe void* DeleteEdgeuse(IwEdgeuse* self, uint flags)
    {
        iwa(self);
        if ((1u & flags) != 0u)
        {
            fcn(self);
        }
        return self;
    }

    internal static unsafe void InitEdgeuseList(EdgeuseList* self)
    {
        hwu(self, 0u, 0L, 0u);
    }

    internal static unsafe void* DeleteEdgeuseList(EdgeuseList* self, uint flags)
    {
        hxv(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteObjectTable(gj* self, uint flags)
    {
        hxx(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeletePolyToEUVUAttr(IwPolyToEUVUAttr* self, uint flags)
    {
        gyt(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Cache type code; IsTessSrfCacheOfType pairs it with the trim-surface-cache check as
    /// fallback.
    /// </summary>
    internal static unsafe int GetTessSrfCacheType(IwTessSrfCache* self)
    {
        return 17000;
    }

    /// <summary>
    /// Returns 1 for the tessellation cache code; any other code is passed to
    /// IsTrimSurfaceCacheOfType, so a tessellation cache also passes trim-cache queries that
    /// function accepts.
    /// </summary>
    internal static unsafe int IsTessSrfCacheOfType(IwTessSrfCache* self, int type)
    {
        int result;
        if (17000 == type)
        {
            result = 1;
        }
        else
        {
            result = IsTrimSurfaceCacheOfType((IwTrimSrfCache*)self, type);
        }
        return result;
    }

    internal static unsafe void* DeleteTessSrfCache(IwTessSrfCache* self, uint flags)
    {
        iny(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Curve driver defaults: six fixed arguments to gzd, with 20.0 and 1E-05 as the only non-zero
    /// values.
    /// </summary>
    internal static unsafe void InitCurveTessDriver(IwCurveTessDriver* self)
    {
        gzd(self, 0u, 0.0, 20.0, 0.0, 1E-05, 0);
    }

    internal static unsafe void* DeleteCurveTessDriver(IwCurveTessDriver* self, uint flags)
    {
        gze(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Surface driver defaults resemble InitSubdivisionTolerances, but 0.001 sits in the fifth
    /// position here rather than the sixth, so the two records are not filled identically.
    /// </summary>
    internal static unsafe void InitSurfaceTessDriver(IwSurfaceTessDriver* self)
    {
        gzj(self, 0.0, 20.0, 0.0, 0.0, 0.001, 0.0);
    }

    internal static unsafe void* DeleteSurfaceTessDriver(IwSurfaceTessDriver* self, uint flags)
    {
        gzk(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteViewBasedTessDriver(IwViewBasedTessDriver* self, uint flags)
    {
        gzq(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteTessAux(TessAux* self, uint flags)
    {
        hab(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    internal static unsafe void* DeleteTess(IwTess* self, uint flags)
    {
        irj(self);
        if ((1u & flags) != 0u)
        {
            FreeRaw(self);
        }
        return self;
    }

    /// <summary>
    /// Assignment leaves self untouched and ignores other.
    /// </summary>
    internal static unsafe IwTrimmingTools* AssignTrimmingTools(IwTrimmingTools* self, IwTrimmingTools* other)
    {
        return self;
    }

    /// <summary>
    /// The error code is accepted and discarded; calling this has no effect.
    /// </summary>
    internal static void ReportError(int errorCode)
    {
    }

    /// <summary>
    /// Adds the element through hdw and passes its unsigned result back unchanged.
    /// </summary>
    internal static unsafe uint AddAssemblyInstance(fg* self, IwAssemblyInstance* pNewElement)
    {
        return hdw(self, pNewElement);
    }

    /// <summary>
    /// Every list type from here on returns the same code 12040. A type query therefore cannot tell
    /// one of these lists from another; only the object table uses a different code.
    /// </summary>
    internal static unsafe int GetAssemblyInstanceListType(fg* self)
    {
        return 12040;
    }

    /// <summary>
    /// Returns 1 for the shared list code and otherwise asks exb on the IwObject base.
    /// </summary>
    internal static unsafe int IsAssemblyInstanceListOfType(fg* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddFace(fi* self, IwFace* pNewElement)
    {
        return hfb(self, pNewElement);
    }

    internal static unsafe int GetFaceListType(fi* self)
    {
        return 12040;
    }

    internal static unsafe int IsFaceListOfType(fi* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe int GetObjectListType(fj* self)
    {
        return 12040;
    }

    internal static unsafe int IsObjectListOfType(fj* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe int GetObjectList2Type(fk* self)
    {
        return 12040;
    }

    internal static unsafe int IsObjectList2OfType(fk* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddAObject(fn* self, IwAObject* pNewElement)
    {
        return hhi(self, pNewElement);
    }

    internal static unsafe int GetAObjectListType(fn* self)
    {
        return 12040;
    }

    internal static unsafe int IsAObjectListOfType(fn* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddMesh(fo* self, IwMesh* pNewElement)
    {
        return hin(self, pNewElement);
    }

    internal static unsafe int GetMeshListType(fo* self)
    {
        return 12040;
    }

    internal static unsafe int IsMeshListOfType(fo* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe int GetObjectList3Type(fp* self)
    {
        return 12040;
    }

    internal static unsafe int IsObjectList3OfType(fp* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddSurface(fr* self, IwSurface* pNewElement)
    {
        return hkm(self, pNewElement);
    }

    internal static unsafe int GetSurfaceListType(fr* self)
    {
        return 12040;
    }

    internal static unsafe int IsSurfaceListOfType(fr* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddBSplineSurface(fs* self, IwBSplineSurface* pNewElement)
    {
        return hlp(self, pNewElement);
    }

    internal static unsafe int GetBSplineSurfaceListType(fs* self)
    {
        return 12040;
    }

    internal static unsafe int IsBSplineSurfaceListOfType(fs* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddTrimSurfaceCache(TrimSurfaceCacheList* self, IwTrimSrfCache* pNewElement)
    {
        return hno(self, pNewElement);
    }

    internal static unsafe int GetTrimSurfaceCacheListType(TrimSurfaceCacheList* self)
    {
        return 12040;
    }

    internal static unsafe int IsTrimSurfaceCacheListOfType(TrimSurfaceCacheList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe int GetPolyFaceListHandleType(PolyFaceListHandle* self)
    {
        return 12040;
    }

    internal static unsafe int IsPolyFaceListHandleOfType(PolyFaceListHandle* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Adds a face to a face list via hpn. The unsigned result is returned as is, without
    /// inspection.
    /// </summary>
    internal static unsafe uint AddPolyFace(PolyFaceList* self, IwPolyFace* pNewElement)
    {
        return hpn(self, pNewElement);
    }

    internal static unsafe int GetPolyFaceListType(PolyFaceList* self)
    {
        return 12040;
    }

    internal static unsafe int IsPolyFaceListOfType(PolyFaceList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddPolyBrep(PolyBrepList* self, IwPolyBrep* pNewElement)
    {
        return hqq(self, pNewElement);
    }

    internal static unsafe int GetPolyBrepListType(PolyBrepList* self)
    {
        return 12040;
    }

    internal static unsafe int IsPolyBrepListOfType(PolyBrepList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddTriangle(TriangleList* self, IwTriangle* pNewElement)
    {
        return hrt(self, pNewElement);
    }

    internal static unsafe int GetTriangleListType(TriangleList* self)
    {
        return 12040;
    }

    internal static unsafe int IsTriangleListOfType(TriangleList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddPolyEdge(PolyEdgeList* self, IwPolyEdge* pNewElement)
    {
        return hsw(self, pNewElement);
    }

    internal static unsafe int GetPolyEdgeListType(PolyEdgeList* self)
    {
        return 12040;
    }

    internal static unsafe int IsPolyEdgeListOfType(PolyEdgeList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddPolyLoop(PolyLoopList* self, IwPolyLoop* pNewElement)
    {
        return htz(self, pNewElement);
    }

    internal static unsafe int GetPolyLoopListType(PolyLoopList* self)
    {
        return 12040;
    }

    internal static unsafe int IsPolyLoopListOfType(PolyLoopList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddPolyVertex(PolyVertexList* self, IwPolyVertex* pNewElement)
    {
        return hvc(self, pNewElement);
    }

    internal static unsafe int GetPolyVertexListType(PolyVertexList* self)
    {
        return 12040;
    }

    internal static unsafe int IsPolyVertexListOfType(PolyVertexList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddEdge(EdgeList* self, IwEdge* pNewElement)
    {
        return hwf(self, pNewElement);
    }

    internal static unsafe int GetEdgeListType(EdgeList* self)
    {
        return 12040;
    }

    internal static unsafe int IsEdgeListOfType(EdgeList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    internal static unsafe uint AddEdgeuse(EdgeuseList* self, IwEdgeuse* pNewElement)
    {
        return hxi(self, pNewElement);
    }

    internal static unsafe int GetEdgeuseListType(EdgeuseList* self)
    {
        return 12040;
    }

    internal static unsafe int IsEdgeuseListOfType(EdgeuseList* self, int type)
    {
        int result;
        if (12040 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    /// <summary>
    /// The object table is the one list-like type here with its own code, 12055, distinct from the
    /// shared 12040.
    /// </summary>
    internal static unsafe int GetObjectTableType(gj* self)
    {
        return 12055;
    }

    internal static unsafe int IsObjectTableOfType(gj* self, int type)
    {
        int result;
        if (12055 == type)
        {
            result = 1;
        }
        else
        {
            result = exb((IwObject*)self, type);
        }
        return result;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its IntPtr in the first eight bytes of
    /// self. SetMeshData and GetMeshData read the handle back from that slot, so this must run
    /// before them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe gt* InitMeshDataRoot(gt* self)
    {
        IntPtr intPtr = default(IntPtr);
        // A handle to null is allocated up front so the slot always holds a valid handle whose
        // target can be replaced later without reallocating.
        intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)self = (long)intPtr;
        return self;
    }

    /// <summary>
    /// Frees the handle, which lets the garbage collector reclaim the MeshData it referenced. It
    /// then writes zero into the slot, so Set or Get must not be called afterwards.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeMeshDataRoot(gt* self)
    {
        IntPtr intPtr = default(IntPtr);
        intPtr = (IntPtr)(*(long*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Free();
        *(long*)self = 0L;
    }

    /// <summary>
    /// Replaces the handle's target with meshData. A normal handle keeps that object alive until
    /// FreeMeshDataRoot runs, and passing null simply clears the target. Returns self.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe gt* SetMeshData(gt* self, Daldarix.Exchange.Scene.Types.MeshData meshData)
    {
        gt* result;
        IntPtr intPtr = default(IntPtr);
        intPtr = (IntPtr)(*(long*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        gCHandle.Target = meshData;
        result = self;
        return result;
    }

    /// <summary>
    /// Reads the target back and casts it to MeshData. If SetMeshData was never called, the target
    /// is still the null from InitMeshDataRoot and null is returned.
    /// </summary>
    internal static unsafe Daldarix.Exchange.Scene.Types.MeshData GetMeshData(gt* self)
    {
        Daldarix.Exchange.Scene.Types.MeshData result;
        IntPtr intPtr = default(IntPtr);
        intPtr = (IntPtr)(*(long*)self);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        result = (Daldarix.Exchange.Scene.Types.MeshData)gCHandle.Target;
        return result;
    }

    /// <summary>
    /// Runs hdo on the target first and only then hdx with src. Returns self so assignments can be
    /// chained.
    /// </summary>
    internal static unsafe fg* AssignAssemblyInstanceList(fg* self, fg* src)
    {
        hdo(self);
        hdx(self, src);
        return self;
    }

    /// <summary>
    /// Constructs an empty list by passing zero to hdm.
    /// </summary>
    internal static unsafe void InitAssemblyInstanceList(fg* self)
    {
        hdm(self, 0u);
    }

    /// <summary>
    /// Linear search by pointer identity. hdk is re-read on every pass and hdq fetches the element
    /// at index i. On the first match the index is written and 1 is returned, so for [A, B, A] a
    /// search for A yields index 0. With no match, 0 is returned and *nFoundIndex is left
    /// untouched.
    /// </summary>
    internal static unsafe int FindAssemblyInstance(fg* self, IwAssemblyInstance* pObjToFind, uint* nFoundIndex)
    {
        for (uint i = 0u; i < hdk(self); i++)
        {
            IwAssemblyInstance* obj;
            obj = hdq(self, i);
            if (obj == pObjToFind)
            {
                *nFoundIndex = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same two-step assignment as the assembly list: het on the target, then hfc with src.
    /// </summary>
    internal static unsafe fi* AssignFaceList(fi* self, fi* src)
    {
        het(self);
        hfc(self, src);
        return self;
    }

    internal static unsafe void InitFaceList(fi* self)
    {
        her(self, 0u);
    }

    /// <summary>
    /// Same identity search as FindAssemblyInstance, using hep for the count and hev for element
    /// access.
    /// </summary>
    internal static unsafe int FindFace(fi* self, IwFace* pObjToFind, uint* nFoundIndex)
    {
        for (uint i = 0u; i < hep(self); i++)
        {
            IwFace* obj;
            obj = hev(self, i);
            if (obj == pObjToFind)
            {
                *nFoundIndex = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Constructs the list by passing zero to hga.
    /// </summary>
    internal static unsafe void InitObjectList2(fk* self)
    {
        hga(self, 0u);
    }

    internal static unsafe fn* AssignAObjectList(fn* self, fn* src)
    {
        hha(self);
        hhj(self, src);
        return self;
    }

    internal static unsafe void InitAObjectList(fn* self)
    {
        hgy(self, 0u);
    }

    /// <summary>
    /// Identity search using hgw and hhc. An empty list returns 0 without writing the index.
    /// </summary>
    internal static unsafe int FindAObject(fn* self, IwAObject* pObjToFind, uint* nFoundIndex)
    {
        for (uint i = 0u; i < hgw(self); i++)
        {
            IwAObject* obj;
            obj = hhc(self, i);
            if (obj == pObjToFind)
            {
                *nFoundIndex = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Assignment runs hif on the target before hio with src, then returns self.
    /// </summary>
    internal static unsafe fo* AssignMeshList(fo* self, fo* src)
    {
        hif(self);
        hio(self, src);
        return self;
    }

    internal static unsafe void InitMeshList(fo* self)
    {
        hid(self, 0u);
    }

    /// <summary>
    /// Identity search over meshes using hib and hih. Only the first matching index is reported.
    /// </summary>
    internal static unsafe int FindMesh(fo* self, IwMesh* pObjToFind, uint* nFoundIndex)
    {
        for (uint i = 0u; i < hib(self); i++)
        {
            IwMesh* obj;
            obj = hih(self, i);
            if (obj == pObjToFind)
            {
                *nFoundIndex = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Constructs the list by passing zero to hje.
    /// </summary>
    internal static unsafe void InitObjectList3(fp* self)
    {
        hje(self, 0u);
    }

    internal static unsafe fr* AssignSurfaceList(fr* self, fr* src)
    {
        hke(self);
        hkn(self, src);
        return self;
    }

    internal static unsafe void InitSurfaceList(fr* self)
    {
        hkc(self, 0u);
    }

    /// <summary>
    /// Identity search over surfaces using hka and hkg, comparing pointers rather than geometry.
    /// </summary>
    internal static unsafe int FindSurface(fr* self, IwSurface* pObjToFind, uint* nFoundIndex)
    {
        for (uint i = 0u; i < hka(self); i++)
        {
            IwSurface* obj;
            obj = hkg(self, i);
            if (obj == pObjToFind)
            {
                *nFoundIndex = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Assignment runs hlh on the target, then hlq with src.
    /// </summary>
    internal static unsafe fs* AssignBSplineSurfaceList(fs* self, fs* src)
    {
        hlh(self);
        hlq(self, src);
        return self;
    }

    internal static unsafe void InitBSplineSurfaceList(fs* self)
    {
        hlf(self, 0u);
    }

    /// <summary>
    /// Identity search over B-spline surfaces using hld and hlj. The caller must supply a writable
    /// index pointer, since it is written on a match.
    /// </summary>
    internal static unsafe int FindBSplineSurface(fs* self, IwBSplineSurface* pObjToFind, uint* nFoundIndex)
    {
        for (uint i = 0u; i < hld(self); i++)
        {
            IwBSplineSurface* obj;
            obj = hlj(self, i);
            if (obj == pObjToFind)
            {
                *nFoundIndex = i;
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Assignment runs hng on the target, then hnp with src, and returns self.
    /// </summary>
    internal static unsafe TrimSurfaceCacheList* AssignTrimSurfaceCacheList(TrimSurfaceCacheList* self, TrimSurfaceCacheList* src)
    {
        hng(self);
        hnp(self, src);
        return self;
    }

    /// <summary>
    /// Constructs an empty trim-surface-cache list by passing zero to hne.
    /// </summary>
    internal static unsafe void InitTrimSurfaceCacheList(TrimSurfaceCacheList* self)
    {
        hne(self, 0u);
    }
}
