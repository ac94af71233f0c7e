// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: maps every request it is set for to one type and id.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public class TypeMappingPolicy : ITypeMappingPolicy
    {
        private readonly DependencyResolutionLocatorKey key;

        public TypeMappingPolicy(Type type, string id)
        {
            key = new DependencyResolutionLocatorKey(type, id);
        }

        public DependencyResolutionLocatorKey Map(DependencyResolutionLocatorKey incomingKey)
        {
            return key;
        }
    }
}
