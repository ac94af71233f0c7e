/*
 * Holds one cached shader record: the description it was built from, vertex and pixel bytecode
 * lists that share a sequence index, and the blend type used between passes. The class is marked
 * Serializable so the whole record can be written and read back as one object graph.
 */
namespace Daldarix.LorbeTra.Drawing.Shader.Interfaces
{
    #region Namespaces

    using System;
    using System.Collections.Generic;

    using Daldarix.LorbeTra.Drawing.Shader.Base;

    #endregion

    [Serializable]
    public class ShaderDiskCacheEntry
    {
        #region Properties

        public ShaderDescription ShaderDescription
        {
            get
            {
                return shaderDescription;
            }
            set
            {
                shaderDescription = value;
            }
        }

        public List<byte[]> VertexByteStreams
        {
            get
            {
                return vertexByteStreams;
            }
            set
            {
                vertexByteStreams = value;
            }
        }

        public List<byte[]> PixelByteStreams
        {
            get
            {
                return pixelByteStreams;
            }
            set
            {
                pixelByteStreams = value;
            }
        }
        public MultiPassBlendType MultiPassBlendType
        {
            get
            {
                return multiPassBlendType;
            }
            set
            {
                multiPassBlendType = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The count comes only from the vertex list, so callers that index both lists with it rely
        /// on the two lists having the same length.
        /// </summary>
        public int GetSequenceCount()
        {
            return (vertexByteStreams.Count);
        }

        /// <summary>
        /// An index outside the list, such as -1 or Count, returns null instead of throwing, so
        /// callers must check the result for null.
        /// </summary>
        public byte[] GetVertexStream(int index)
        {
            if ((index < 0) || (index >= vertexByteStreams.Count))
                return (null);

            return (vertexByteStreams[index]);
        }

        /// <summary>
        /// The bounds check matches GetVertexStream but uses the pixel list's own length.
        /// </summary>
        public byte[] GetPixelStream(int index)
        {
            if ((index < 0) || (index >= pixelByteStreams.Count))
                return (null);

            return (pixelByteStreams[index]);
        }

        #endregion

        #region Private Fields

        private ShaderDescription                   shaderDescription = null;
        /// <summary>
        /// Both lists start empty rather than null, so a new entry reports a sequence count of 0.
        /// </summary>
        private List<byte[]>                        vertexByteStreams = new List<byte[]>();
        private List<byte[]>                        pixelByteStreams  = new List<byte[]>();
        private MultiPassBlendType                  multiPassBlendType = MultiPassBlendType.None;

        #endregion
    }
}
