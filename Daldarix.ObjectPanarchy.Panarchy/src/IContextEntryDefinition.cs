/*
 * Describes one context member through its reflection info and any automatically created context
 * type.
 */
using System;
using System.Reflection;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IContextEntryDefinition
    {
        MemberInfo MemberInfo { get; }
        Type AutoContextType { get; }
        bool IsAutoContextEntry { get; }
    }
}
