/*
 * Combines several procedural meshes by keeping their type and data in two parallel lists, where
 * entry i of each list belongs together. Clone gives the copy its own lists.
 */
using System;
using System.Collections;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    [Serializable]
    public class ProceduralCombinationData : ProceduralMeshData
    {
        public ProceduralCombinationData()
            : base()
        {
        }

        internal ArrayList type = new ArrayList();
        internal ArrayList data= new ArrayList();

        /// <summary>
        /// Always adds to both lists, which keeps them the same length.
        /// </summary>
        public void AddProcedural(ProceduralMeshType type, IProceduralMeshData data)
        {
            this.type.Add(type);
            this.data.Add(data);
        }

        /// <summary>
        /// Replaces the lists taken over from base.Clone with new ones. Type entries are copied as
        /// they are, while each data entry is cloned, so the copy shares no list or data object
        /// with the original.
        /// </summary>
        public override object Clone()
        {
            ProceduralCombinationData ret = (ProceduralCombinationData)base.Clone();
            ret.type = new ArrayList();
            ret.data = new ArrayList();
            foreach (object o in this.type)
            {
                ret.type.Add(o);
            }
            foreach (IProceduralMeshData pmd in this.data)
            {
                ret.data.Add(pmd.Clone());
            }
            return ret;
        }
    }
}
