/*
 * Abstract base for procedural shape settings: each shape gets a transform that starts as the
 * identity matrix, plus a shallow clone. The XmlInclude list names the derived shape types so that
 * XmlSerializer can write and read them through this base type.
 */
using Daldarix.Common.Base.Types;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Base class for procedural shapes
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ProceduralSphereData))]
    [XmlInclude(typeof(ProceduralBoxData))]
    [XmlInclude(typeof(ProceduralPlaneData))]
    [XmlInclude(typeof(ProceduralAxisData))]
    [XmlInclude(typeof(ProceduralGroundPlaneData))]
    [XmlInclude(typeof(ProceduralScreenCubeFaceData))]
    [XmlInclude(typeof(ProceduralGumdropData))]
    [XmlInclude(typeof(ProceduralConeData))]
    [XmlInclude(typeof(ProceduralArcData))]
    [XmlInclude(typeof(ProceduralCylinderData))]
    [XmlInclude(typeof(ProceduralTorusData))]
    [XmlInclude(typeof(ProceduralArrowData))]
    [XmlInclude(typeof(ProceduralLineData))]
    [XmlInclude(typeof(ProceduralCircleData))]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public abstract class ProceduralMeshData : Daldarix.Common.Interfaces.Draw.IProceduralMeshData, ICloneable
    {

        Matrix34 transform = Matrix34.Identity;
        public Matrix34 Transform
        {
            get => transform;
            set => transform = value;
        }

        /// <summary>
        /// MemberwiseClone copies fields as they are, so reference-type fields end up shared
        /// between original and copy; subclasses with such fields override this to clone them, as
        /// ProceduralPlaneData does for its Plane.
        /// </summary>
        public virtual object Clone()
            => MemberwiseClone();

    }
}
