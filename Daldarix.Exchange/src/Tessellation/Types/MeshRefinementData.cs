/*
 * Holds tessellation refinement settings as a bindable, serializable value. Each property setter
 * stores the value and raises a change notification under the property's name. CopyFrom writes the
 * backing fields directly, so copying raises no notifications. Equals compares the mode and flag
 * exactly and the four doubles through DoubleEqual. Clone builds a new instance through the
 * setters, so notifications fire only on the fresh object.
 */
using System;
using System.Runtime.Serialization;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Base.Types;

namespace Daldarix.Exchange.Tessellation.Types
{
    [Serializable]
    [DataContract]
    public class MeshRefinementData : BindableObject, IMeshRefinementData, ICloneable
    {
        public MeshRefinementData()
        {
        }

        /// <summary>
        /// A null source leaves the field defaults in place, with a distance tolerance of 1.0 and a
        /// quality of 0.5.
        /// </summary>
        public MeshRefinementData(IMeshRefinementData data)
        {
            CopyFrom(data);
        }

        public void CopyFrom(IMeshRefinementData data)
        {
            // Null input is ignored, so the current values stay unchanged.
            if (data != null)
            {
                _meshRefinement = data.MeshRefinement;
                _distTolerance = data.DistTolerance;
                _normalAngleTolerance = data.NormalAngleTolerance;
                _useMaxEdgeLength = data.UseMaxEdgeLength;
                _maxEdgeLength = data.MaxEdgeLength;
                _tessellationQuality = data.TessellationQuality;
            }
        }

        [DataMember]
        public MeshRefinementMode MeshRefinement
        {
            get { return _meshRefinement; }
            set
            {
                _meshRefinement = value;
                RaiseThisPropertyChanged("MeshRefinement");
            }
        }

        [DataMember]
        public double DistTolerance
        {
            get { return _distTolerance; }
            set
            {
                _distTolerance = value;
                RaiseThisPropertyChanged("DistTolerance");
            }
        }

        [DataMember]
        public double NormalAngleTolerance
        {
            get { return _normalAngleTolerance; }
            set
            {
                _normalAngleTolerance = value;
                RaiseThisPropertyChanged("NormalAngleTolerance");
            }
        }

        [DataMember]
        public bool UseMaxEdgeLength
        {
            get { return _useMaxEdgeLength; }
            set
            {
                _useMaxEdgeLength = value;
                RaiseThisPropertyChanged("UseMaxEdgeLength");
            }
        }

        [DataMember]
        public double MaxEdgeLength
        {
            get { return _maxEdgeLength; }
            set
            {
                _maxEdgeLength = value;
                RaiseThisPropertyChanged("MaxEdgeLength");
            }
        }

        [DataMember]
        public double TessellationQuality
        {
            get { return _tessellationQuality; }
            set
            {
                _tessellationQuality = value;
                RaiseThisPropertyChanged("TessellationQuality");
            }
        }

        public override bool Equals(Object obj)
        {
            // Null or any object that is not a MeshRefinementData gives false; checks stop at the
            // first differing member.
            MeshRefinementData mrd = obj as MeshRefinementData;
            if (mrd == null) return false;

            if (this.MeshRefinement != mrd.MeshRefinement)
                return false;
            if(!this.DistTolerance.DoubleEqual(mrd.DistTolerance))
                return false;
            if(!this.NormalAngleTolerance.DoubleEqual(mrd.NormalAngleTolerance))
                return false;
            if(this.UseMaxEdgeLength != mrd.UseMaxEdgeLength)
                return false;
            if(!this.MaxEdgeLength.DoubleEqual(mrd.MaxEdgeLength))
                return false;
            if( !this.TessellationQuality.DoubleEqual( mrd.TessellationQuality ) )
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Combines the hash of all six members by XOR, using the exact double hash codes.
            int hash = this.MeshRefinement.GetHashCode()
                       ^ this.DistTolerance.GetHashCode()
                       ^ this.NormalAngleTolerance.GetHashCode()
                       ^ this.UseMaxEdgeLength.GetHashCode()
                       ^ this.MaxEdgeLength.GetHashCode()
                       ^ this.TessellationQuality.GetHashCode();

            return hash;
        }

        public object Clone()
        {
            // The object initializer goes through the setters, each of which raises its
            // notification on the clone before anyone can be listening.
            var clone = new MeshRefinementData()
                        {
                            MeshRefinement = MeshRefinement,
                            DistTolerance = DistTolerance,
                            NormalAngleTolerance = NormalAngleTolerance,
                            UseMaxEdgeLength = UseMaxEdgeLength,
                            MaxEdgeLength = MaxEdgeLength,
                            TessellationQuality = TessellationQuality
                        };
            return clone;
        }

        /// <summary>
        /// Field initializers run only when an instance is built through a constructor, so new
        /// objects start with DistTolerance 1.00 and TessellationQuality 0.5 and every other member
        /// at its type default.
        /// </summary>
        MeshRefinementMode _meshRefinement;
        double _distTolerance = 1.00;
        double _normalAngleTolerance;
        bool _useMaxEdgeLength;
        double _maxEdgeLength;
        double _tessellationQuality = 0.5;
    }
}
