/*
 * Pairs one context member, either a property or a method, with an optional auto-context type.
 * ContextContainer reads the Build and Implementation attributes from this MemberInfo to decide
 * when the member is built.
 */
using System;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace Daldarix.ObjectPanarchy.Panarchy.Container{

    class ContextEntryDefinition : IContextEntryDefinition
    {
        private readonly MemberInfo memberInfo;
        private readonly Type autoContextType;

        public ContextEntryDefinition(MemberInfo memberInfo)
        {
            this.memberInfo = memberInfo;
        }

        public ContextEntryDefinition(MemberInfo memberInfo, Type autoContextType) :
            this(memberInfo)
        {
            this.autoContextType = autoContextType;
        }

        public MemberInfo MemberInfo
        {
            get
            {
                return memberInfo;
            }
        }

        public Type AutoContextType
        {
            get
            {
                return autoContextType;
            }
        }

        /// <summary>
        /// True only when the two-argument constructor was given a non-null type.
        /// </summary>
        public bool IsAutoContextEntry
        {
            get
            {
                return autoContextType != null;
            }
        }
    }
}
