/*
 * Generic enumerable that also exposes its element count through a Count property.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface ICountableEnumerable<T> : IEnumerable<T>
    {
        int Count { get; }
    }
}
