/*
 * Builds a name from a desired name, checked against an object type, a list or a name-count
 * dictionary. It also tests whether a name is unique in the project, leaving out one given
 * instance.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Manipulate
{
    using global::System.Collections.Generic;

    [Obfuscation(Exclude = true)]
    public interface IObjectNameManager
    {
        string CreateName(Type objectType, string desiredName);
        string CreateName(string desiredName, List<string> list, bool isFileName = false);
        string CreateName(string desiredName, Dictionary<string, int> dictionary);
        bool IsNamedObjectProjectUnique(Type objectType, string desiredName, object excludeInstanceModel);
        bool IsNamedObjectProjectUnique(string desiredName, object excludeInstanceModel);
    }
}
