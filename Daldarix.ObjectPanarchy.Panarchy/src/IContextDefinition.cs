/*
 * Describes a context type: its entry definitions, its implementing type, its base definition and
 * the context interfaces it covers.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IContextDefinition
    {
        IContextEntryDefinition[] IContextEntryDefinitions { get; }

        Type Implementation { get; }

        IContextDefinition BaseDefinition { get; }

        ICollection<Type> ContextsInterfaces { get; }
    }
}
