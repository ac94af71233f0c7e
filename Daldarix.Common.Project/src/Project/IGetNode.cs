/*
 * Looks up a BaseNode by its Guid.
 */
using System;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.Project.Project
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IGetNode
    {
        BaseNode GetNode(Guid guid);
    }
}
