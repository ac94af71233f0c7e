/*
 * Serializable struct pairing a Guid with a Matrix34, copied by value.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Project.Base
{
    [Serializable]
    public struct GuidMatrixPair
    {
        public Guid Guid;
        public Matrix34 Matrix;
    }
}
