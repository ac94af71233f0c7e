/*
 * Turns a context definition's entries into container policies. For each entry it picks the
 * implementation type, registers it unless the member is a method or a NewAlways property, and
 * collects type mappings from Implementation, Override and Provides attributes. Clashing mappings
 * are settled by declaring-type inheritance and default flags. Chains of mappings are then
 * collapsed to their final type and written to the policy target. One overload writes to
 * IContextPolicies and another to a PolicyList; MappingEntry holds one candidate mapping, and
 * InvalidConfigurationException reports bad definitions.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Container.Strategies
{
	using Microsoft.Practices.ObjectBuilder;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System;
	using System.Collections.Generic;
	using Attributes;

	public class PolicyBuilder
    {
        public void UpdatePolicies(IContextDefinition definition, IBuilder<BuilderStage> builder)
        {
            // IBuilder's Policies is a PolicyList, so this call goes to the PolicyList overload.
            var policies = builder.Policies;
            UpdatePolicies(definition, policies);
            
        }

        public void UpdatePolicies(IContextDefinition definition, IContextPolicies policyContainer)
        {
            // Keyed by the source type. Each key ends up holding the single entry that
            // UpdateMapping let win.
            var typeMappings = new Dictionary<Type, MappingEntry>();
            foreach (var entry in definition.IContextEntryDefinitions)
            {
                var targetType = GetTargetType(entry.MemberInfo);
                var declaringType = entry.MemberInfo.DeclaringType;

                ImplementationAttribute implementationAttribute = ContextContainer.GetFirstAttribute<ImplementationAttribute>(entry.MemberInfo);

                // Entries without an Implementation attribute default to implementing their own
                // target type. Auto-context entries are left with no attribute, so they add no
                // primary mapping.
                if (implementationAttribute == null && !entry.IsAutoContextEntry)
                {
                    // An abstract target type is allowed only when a mapping for it was collected
                    // earlier, when it is a context, or when its member is built
                    // OnThreadInitializeFromParent. A mapping declared by a later entry does not
                    // count.
                    if (targetType.IsAbstract && !typeMappings.ContainsKey(targetType) && !IsContext(targetType))
                    {
                        var buildAttribute = ContextContainer.GetFirstAttribute<BuildAttribute>(entry.MemberInfo);
                        if (buildAttribute == null || buildAttribute.When != CreationRules.OnThreadInitializeFromParent)
                            throw new InvalidConfigurationException(string.Format("TargetType is abstract for {0}", entry.MemberInfo.Name));
                    }
                    // Maps the target type onto itself, so a concrete target still gets an
                    // identity mapping, and that mapping stops the chain walk below.
                    implementationAttribute = new ImplementationAttribute(targetType);
                }

                Type actualImplementation = implementationAttribute != null ? implementationAttribute.Type : targetType;

                if (entry.MemberInfo is PropertyInfo)
                {
                    // NewAlways properties stay unregistered, so like methods they build anew on
                    // every access.
                    CreationRules creationRule = ContextContainer.GetCreationRule(entry.MemberInfo);
                    // we must make sure container is back filled correctly. this is the important line.
                    // in the case of method, the implementation won't be backfilled.
                    if (creationRule != CreationRules.NewAlways)
                        policyContainer.RegisterService(actualImplementation);
                    // InstancePerApplicationContext members are registered twice: as an ordinary
                    // service and as an application service.
                    if (creationRule == CreationRules.InstancePerApplicationContext)
                        policyContainer.RegisterApplicationService(actualImplementation);
                }
                if (implementationAttribute != null)
                {
                    // Example: a property typed IFoo with Implementation(typeof(Bar)) throws here
                    // unless Bar implements or derives from IFoo.
                    if (!targetType.IsAssignableFrom(implementationAttribute.Type))
                    {
                        throw new InvalidConfigurationException(string.Format("Implementation {0} is incompatible with target type {1}", implementationAttribute.Type.Name, targetType.Name));
                    }
                    // Implementation mappings are default only when the attribute says so. Two
                    // non-default ones, or two default ones, in the same declaring type therefore
                    // clash.
                    var mapping = new MappingEntry(declaringType, targetType, actualImplementation, implementationAttribute.Default, implementationAttribute, false);
                    UpdateMapping(typeMappings, mapping);
                }


                var overrideAttributes = (OverrideAttribute[])entry.MemberInfo.GetCustomAttributes(typeof (OverrideAttribute), false);

                foreach (OverrideAttribute overrideAttribute in overrideAttributes)
                {
                    // Override mappings always count as default and map the attribute's type to
                    // this entry's implementation.
                    var mapping = new MappingEntry(declaringType, overrideAttribute.Type, actualImplementation, true, overrideAttribute, true);
                    UpdateMapping(typeMappings, mapping);
                }


                var providesAttributes = (ProvidesAttribute[])entry.MemberInfo.GetCustomAttributes(typeof (ProvidesAttribute), false);

                foreach (ProvidesAttribute providesAttribute in providesAttributes)
                {
                    // Provides mappings also count as default. A Provides and a default
                    // Implementation for one type in one declaring type therefore clash, unless
                    // both name the same implementation.
                    var mapping = new MappingEntry(declaringType, providesAttribute.ProvidedType, actualImplementation, true, providesAttribute, false);
                    UpdateMapping(typeMappings, mapping);
                }
            }

            foreach (KeyValuePair<Type, MappingEntry> kvp in typeMappings)
            {
                // Any mapping from one of the context's own interfaces is rejected, whichever
                // attribute produced it.
                if (definition.ContextsInterfaces.Contains(kvp.Key))
                {
                    throw new InvalidConfigurationException(string.Format("Interface mapping from {0} to {1} conflicts with context's interface", kvp.Key.Name, kvp.Value.ToType.Name));
                }

                Type ultimateType = kvp.Value.ToType;
                // Follows mappings until a type maps to itself or has no mapping. Example:
                // IFoo→IBar, IBar→Bar and the identity Bar→Bar give IFoo→Bar; the identity entry
                // ends the walk.
                while (typeMappings.TryGetValue(ultimateType, out var deeper) && ultimateType != deeper.ToType)
                {
                    ultimateType = deeper.ToType;
                }

                policyContainer.SetTypeMapping(kvp.Key, ultimateType);
            }
        }

        private bool IsContext(Type targetType)
        {
            return typeof(IContext).IsAssignableFrom(targetType);
        }

        /// <summary>
        /// Same pass as the IContextPolicies overload, but registration becomes a singleton policy
        /// on the implementation and each mapping becomes a type-mapping policy. The abstract-type
        /// check here has no exemption for context types.
        /// </summary>
        public void UpdatePolicies(IContextDefinition definition, PolicyList policies)
        {
            var typeMappings = new Dictionary<Type, MappingEntry>();
            foreach (var entry in definition.IContextEntryDefinitions)
            {
                var targetType = GetTargetType(entry.MemberInfo);
                var declaringType = entry.MemberInfo.DeclaringType;

                ImplementationAttribute implementationAttribute = ContextContainer.GetFirstAttribute<ImplementationAttribute>(entry.MemberInfo);

                if (implementationAttribute == null && !entry.IsAutoContextEntry)
                {
                    if (targetType.IsAbstract && !typeMappings.ContainsKey(targetType))
                    {
                        var buildAttribute = ContextContainer.GetFirstAttribute<BuildAttribute>(entry.MemberInfo);
                        if (buildAttribute == null || buildAttribute.When != CreationRules.OnThreadInitializeFromParent)
                            throw new InvalidConfigurationException(string.Format("TargetType is abstract for {0}", entry.MemberInfo.Name));
                    } 
                    implementationAttribute = new ImplementationAttribute(targetType);
                }

                Type actualImplementation = implementationAttribute != null ? implementationAttribute.Type : targetType;

                // Properties other than NewAlways get a singleton policy on their implementation
                // type. Methods and NewAlways properties get none.
                if (entry.MemberInfo is PropertyInfo && ContextContainer.GetCreationRule(entry.MemberInfo) != CreationRules.NewAlways)
                {
                    // we must make sure container is back filled correctly. this is the important line.
                    // in the case of method, the implementation won't be backfilled.
                    policies.Set<ISingletonPolicy>(new SingletonPolicy(true), actualImplementation, null);
                }
                if (implementationAttribute != null)
                {
                    if (!targetType.IsAssignableFrom(implementationAttribute.Type))
                    {
                        throw new InvalidConfigurationException(string.Format("Implementation {0} is incompatible with target type {1}", implementationAttribute.Type.Name, targetType.Name));
                    }
                    var mapping = new MappingEntry(declaringType, targetType, actualImplementation, implementationAttribute.Default, implementationAttribute, false);
                    UpdateMapping(typeMappings, mapping);
                }


                var overrideAttributes = (OverrideAttribute[])entry.MemberInfo.GetCustomAttributes(typeof(OverrideAttribute), false);

                foreach (OverrideAttribute overrideAttribute in overrideAttributes)
                {
                    var mapping = new MappingEntry(declaringType, overrideAttribute.Type, actualImplementation, true, overrideAttribute, true);
                    UpdateMapping(typeMappings, mapping);
                }


                var providesAttributes = (ProvidesAttribute[])entry.MemberInfo.GetCustomAttributes(typeof(ProvidesAttribute), false);

                foreach (ProvidesAttribute providesAttribute in providesAttributes)
                {
                    var mapping = new MappingEntry(declaringType, providesAttribute.ProvidedType, actualImplementation, true, providesAttribute, false);
                    UpdateMapping(typeMappings, mapping);
                }
            }

            foreach (KeyValuePair<Type, MappingEntry> kvp in typeMappings)
            {
                if (definition.ContextsInterfaces.Contains(kvp.Key))
                {
                    throw new InvalidConfigurationException(string.Format("Interface mapping from {0} to {1} conflicts with context's interface", kvp.Key.Name, kvp.Value.ToType.Name));
                }

                Type ultimateType = kvp.Value.ToType;
                while (typeMappings.TryGetValue(ultimateType, out var deeper) && ultimateType != deeper.ToType)
                {
                    ultimateType = deeper.ToType;
                }

            // The policy is keyed by the source type with a null id, so it applies to unnamed
            // builds of that type.
            policies.Set<ITypeMappingPolicy>(new TypeMappingPolicy(ultimateType, null), kvp.Key, null);
            }
        }

        /// <summary>
        /// Decides whether a new mapping replaces the one already held for its source type. A
        /// mapping from a more derived declaring type wins whatever the order of arrival. Example:
        /// with Base declaring IFoo→A and Derived declaring IFoo→B, Derived's entry replaces
        /// Base's, and Base's entry arriving after Derived's is ignored.
        /// </summary>
        private void UpdateMapping(Dictionary<Type, MappingEntry> typeMappings, MappingEntry mapping)
        {
            if (typeMappings.TryGetValue(mapping.FromType, out var existing))
            {
                // A matching implementation type counts as equivalent whatever the declaring type
                // or default flag, and the existing entry is kept.
                if (mapping.IsEquivalent(existing))
                {
                    return;
                }
                // Here the new mapping does not come from the same or a derived declaring type. It
                // is ignored if its declaring type is an ancestor, and it throws if the two
                // declaring types are unrelated.
                if (!existing.DeclaringType.IsAssignableFrom(mapping.DeclaringType))
                {
                    if (!mapping.DeclaringType.IsAssignableFrom(existing.DeclaringType))
                    {
                        throw new InvalidConfigurationException(string.Format("Mapping entries {0} and - {1} are incompatible and declared in alternate hierarchies.", existing, mapping));
                    }
                    return;
                }
                if (existing.DeclaringType == mapping.DeclaringType) // we need to check defaults.
                {
                    // Within one declaring type exactly one of the two mappings must be default,
                    // and the default one is kept.
                    if (!(existing.DefaultDeclared ^ mapping.DefaultDeclared))
                    {
                        throw new InvalidConfigurationException(string.Format("Mapping entries {0} and - {1} are incompatible.", existing, mapping));
                    }
                    if (!mapping.DefaultDeclared)
                    {
                        return;
                    }
                }
            }
            typeMappings[mapping.FromType] = mapping;
        }

        /// <summary>
        /// Applies at most one mapping hop for the type with a null id. With no type-mapping
        /// policy, the type comes back unchanged.
        /// </summary>
        internal static Type GetMappedType(PolicyList list, Type build)
        {
            var key = new DependencyResolutionLocatorKey(build, null);
            var policy = list.Get<ITypeMappingPolicy>(build, null);
            if (policy != null)
            {
                key = policy.Map(key);
            }
            return key.Type;
        }

        /// <summary>
        /// Returns a property's type or a method's return type. Any other member kind throws
        /// NotImplementedException.
        /// </summary>
        public static Type GetTargetType(MemberInfo info)
        {
            var combo = info as PropertyInfo;
            if (combo != null)
            {
                return combo.PropertyType;
            }
            var method = info as MethodInfo;
            if (method != null)
            {
                return method.ReturnType;
            }
            throw new NotImplementedException("Only PropertyInfo is supported");
        }

	}

    /// <summary>
    /// One candidate mapping from a source type to an implementation, with the type that declared
    /// it and the attribute that produced it. The default flag decides clashes within one declaring
    /// type.
    /// </summary>
    public class MappingEntry
    {
        private readonly Type declaringType;
        private readonly Type fromType;
        private Type toType;
        private Attribute definingAttribute;
        private readonly bool isOverride;
        private bool defaultDeclared;

        public override string ToString()
        {
            return string.Format("{0}( {1} to - {2})", base.ToString(), fromType.Name, toType.Name);
        }

        public MappingEntry(Type declaringType, Type fromType, Type toType, bool defaultDeclared, Attribute definingAttribute, bool isOverride)
        {
            this.declaringType = declaringType;
            this.fromType = fromType;
            this.toType = toType;
            this.defaultDeclared = defaultDeclared;
            this.definingAttribute = definingAttribute;
            this.isOverride = isOverride;
        }

        public bool DefaultDeclared
        {
            get { return defaultDeclared; }
            set { defaultDeclared = value; }
        }

        public Attribute DefiningAttribute
        {
            get { return definingAttribute; }
            set { definingAttribute = value; }
        }

        public Type ToType
        {
            get { return toType; }
            set { toType = value; }
        }

        public Type FromType
        {
            get { return fromType; }
        }

        public Type DeclaringType
        {
            get { return declaringType; }
        }

        public bool IsOverride
        {
            get { return isOverride; }
        }

        /// <summary>
        /// Takes over the other mapping's target, attribute and default flag only when that mapping
        /// alone is default. When only this one is default it keeps its own values, and when both
        /// or neither are default it throws.
        /// </summary>
        public void Update(MappingEntry mapping)
        {
            if (DefaultDeclared ^ mapping.DefaultDeclared)
            {
                if (mapping.DefaultDeclared )
                {
                    toType = mapping.toType;
                    definingAttribute = mapping.definingAttribute;
                    defaultDeclared = mapping.defaultDeclared;
                }
            }
            else
            {
                throw new InvalidConfigurationException(string.Format("Mapping entries {0} and {1} are incompatible.", this, mapping));
            }
        }

        /// <summary>
        /// Compares only the target types, ignoring the source type, declaring type and flags.
        /// </summary>
        public bool IsEquivalent(MappingEntry existing)
        {
            return existing.toType == toType;
        }
    }
    /// <summary>
    /// Thrown for a context definition with an abstract target and no implementation, an
    /// incompatible implementation or clashing mappings.
    /// </summary>
    [Serializable]
	public class InvalidConfigurationException : Exception
	{
		public InvalidConfigurationException() {}
		public InvalidConfigurationException(string message) : base(message) {}
		protected InvalidConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
