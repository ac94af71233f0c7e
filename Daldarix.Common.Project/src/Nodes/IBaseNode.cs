using System;
using System.Collections.Generic;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// A node of the project tree and the node Guids it refers to.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IBaseNode
    {
        IList<Guid> GetAllReferencedNodes();

        void ChangeGuidReference(Guid oldGuid, Guid newGuid);
    }
}
