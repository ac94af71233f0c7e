using System.Collections.Generic;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Types;

/// <summary>
/// A parametric representation of a NURBS surface. 
/// Note that the data model does not enforce a particular orientation for the surface: 
/// The UV coordinates of the underlying surface and hence the orientation of the surface normal are unspecified. 
/// At the application's discretion, the NURBS geometry can be displayed and interpreted as either a single or double-sided surface.
/// </summary>
[DataContract(IsReference = true)]
[System.Reflection.Obfuscation(Exclude = true)]
public class NurbsSurfaceData
{
    #region USER_DEF
    /// <summary>
    /// A trim region groups the boundaries that together cut one area of the surface.
    /// </summary>
    [DataContract]
    public class TrimRegionData
    {
        [DataMember]
        public List<TrimBoundaryData> TrimBoundaries { get; private set; }

        public TrimRegionData()
        {
            TrimBoundaries = new List<TrimBoundaryData>();
        }
    }

    /// <summary>
    /// A boundary is a chain of trim curves.
    /// </summary>
    [DataContract]
    public class TrimBoundaryData
    {
        [DataMember]
        public List<NurbsCurveData> TrimCurves { get; private set; }

        public TrimBoundaryData()
        {
            TrimCurves = new List<NurbsCurveData>();
        }
    }
    #endregion

    #region NURBS curve
    /// <summary>
    /// A parametric representation of a NURBS curve that lies on the NURBS surface.
    /// </summary>
    /// <remarks>
    /// Note that the data model does not enforce a particular orientation for the curve, the orientation is unspecified.
    /// </remarks>
    [DataContract(IsReference = true)]
    public class NurbsCurveData
    {
        [DataMember]
        public float[] Knots { get; private set; }
        [DataMember]
        public Float3[] Cvs { get; private set; }
        [DataMember]
        public bool ChangeOrientation { get; set; }
        [DataMember]
        public float ParamStart { get; set; }
        [DataMember]
        public float ParamEnd { get; set; }
        /// <summary>
        /// Links to the adjacent curve; IsReference on this type keeps the link a shared instance
        /// and allows cycles.
        /// </summary>
        [DataMember]
        public NurbsCurveData Neighbor { get; set; }

        /// <summary>
        /// Knot count follows the NURBS rule cvs + degree + 1, e.g. 4 CVs at degree 3 give 8 knots.
        /// </summary>
        public NurbsCurveData(int cvCount, int degree, float paramStart, float paramEnd)
        {
            Cvs = new Float3[cvCount];
            Knots = new float[cvCount + degree + 1];
            ChangeOrientation = false;
            Neighbor = null;
            ParamStart = paramStart;
            ParamEnd = paramEnd;
        }

        /// <summary>
        /// Derived from array lengths, so it stays right only while Knots keeps cvs + degree + 1
        /// entries.
        /// </summary>
        public int Degree => Knots.Length - Cvs.Length - 1;
    }
    #endregion

    /// <summary>
    /// Kept private and readonly so array sizes stay fixed and the derived degrees stay consistent;
    /// the serializer still writes the fields.
    /// </summary>
    [DataMember]
    private readonly float[] knotsU;
    [DataMember]
    private readonly float[] knotsV;
    /// <summary>
    /// Indexed [u][v]: the outer length is the U count, each inner array the V count.
    /// </summary>
    [DataMember]
    private readonly Float4[][] cvs;

    [DataMember]
    public List<TrimRegionData> TrimRegions { get; private set; }
    [DataMember]
    public List<GeometryLayerData> GeometryLayerData { get; private set; }

    /// <summary>
    /// Whether the orientation of the underlying NURBS surface should be changed.
    /// Valid if the implicit surface normal is specified by the order of the control points, decided by the exporter.
    /// </summary>
    [DataMember]
    public bool ChangeOrientation { get; set; }
    /// <summary>
    /// Whether the surface is periodic or not on the U axis.
    /// </summary>
    [DataMember]
    public bool IsPeriodicU { get; set; }
    /// <summary>
    /// Whether the surface is periodic or not on the V axis.
    /// </summary>
    [DataMember]
    public bool IsPeriodicV { get; set; }
    [DataMember]
    public bool ApplySymmetry { get; set; }
    [DataMember]
    public Plane SymmetryPlane { get; set; }

    public int KnotCountU => knotsU.Length;
    public int KnotCountV => knotsV.Length;
    public int CvCountU => cvs.Length;
    /// <summary>
    /// An empty grid has no rows to read, so the V count is zero.
    /// </summary>
    public int CvCountV => cvs.Length == 0 ? 0 : cvs[0].Length;
    /// <summary>
    /// Inverse of the knot rule: 8 knots with 4 CVs gives degree 3.
    /// </summary>
    public int DegreeU => KnotCountU - 1 - CvCountU;
    public int DegreeV => KnotCountV - 1 - CvCountV;

    /// <summary>
    /// A cvCountU of zero leaves an empty grid that CvCountV reports as zero.
    /// </summary>
    public NurbsSurfaceData(int cvCountU, int cvCountV, int degreeU, int degreeV)
    {
        TrimRegions = new List<TrimRegionData>();
        GeometryLayerData = new List<GeometryLayerData>();
        ChangeOrientation = false;

        int knotCountU = cvCountU + degreeU + 1;
        int knotCountV = cvCountV + degreeV + 1;
            
        knotsU = new float[knotCountU];
        knotsV = new float[knotCountV];
        cvs = new Float4[cvCountU][];
        for (int u = 0; u < cvCountU; ++u)
        {
            cvs[u] = new Float4[cvCountV];
        }
    }

    /// <summary>
    /// No bounds checks beyond the array's own; indices must fit the knot counts set at
    /// construction.
    /// </summary>
    public float GetKnotU(int index) { return knotsU[index]; }
    public float GetKnotV(int index) { return knotsV[index]; }
    public void SetKnotU(int index, float val) { knotsU[index] = val; }
    public void SetKnotV(int index, float val) { knotsV[index] = val; }

    /// <summary>
    /// Both indices must stay within the counts given to the constructor.
    /// </summary>
    public Float4 GetCv(int uIndex, int vIndex) { return cvs[uIndex][vIndex]; }
    public void SetCv(int uIndex, int vIndex, Float4 val) { cvs[uIndex][vIndex] = val; }
}
