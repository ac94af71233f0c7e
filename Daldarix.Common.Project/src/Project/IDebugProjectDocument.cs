/*
 * Declares operations that fill a project with test content: a whole test project, inventory
 * materials, models and nodes, a world, and further nodes. Each operation takes a Random from the
 * caller.
 */
using System;
using Daldarix.Common.Project.Base;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Project
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IDebugProjectDocument
    {
        void BuildTestProject(Random random);
        void AddTestInventoryMaterial(Random random);
        void AddTestInventoryModel(Random random);
        void AddTestWorld(Random random);
        void AddTestInventoryNode(Random random);
        void AddNodes(Random random);
        void AddTestNode(Random random);
    }
}
