/*
 * Looks up the definition that describes a context type, within this assembly.
 */
using System;

namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
    interface IContextFactoryInternal
    {
        IContextDefinition GetContextDefinition(Type contextType);
    }
}
