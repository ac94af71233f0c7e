/*
 * Immutable description of one context: its entries, whose array positions the generated members
 * index into, plus the implementing type, the context interfaces it covers and an optional base
 * definition. The constructor sets every value once, and the properties return them as given.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.ObjectPanarchy.Panarchy.Container{

// ReSharper disable once InconsistentNaming
    class ContextDefinition : IContextDefinition
    {
        private readonly IContextEntryDefinition[] iContextEntryDefinitions;
        /// <summary>
        /// Null for definitions built by DefinitionManager; for ContextFactory definitions it is
        /// the generated class.
        /// </summary>
        private readonly Type implementation;
        /// <summary>
        /// Null when there is no base. ContextFactory always passes null, while DefinitionManager
        /// links the definition of a base interface.
        /// </summary>
        private readonly ContextDefinition baseDefinition;
        private readonly ICollection<Type> contextsInterfaces;

        public ContextDefinition (ContextDefinition baseDefinition, 
                                    IContextEntryDefinition[] iContextEntryDefinitions, 
                                        Type implementation,
                                            ICollection<Type> contextsInterfaces)
        {
            this.iContextEntryDefinitions = iContextEntryDefinitions;
            this.contextsInterfaces = contextsInterfaces;
            this.baseDefinition = baseDefinition;
            this.implementation = implementation;
        }

        public IContextEntryDefinition[] IContextEntryDefinitions
        {
            get { return iContextEntryDefinitions; }
        }

        public Type Implementation
        {
            get { return implementation; }
        }

        public IContextDefinition BaseDefinition
        {
            get { return baseDefinition; }
        }

        public ICollection<Type> ContextsInterfaces
        {
            get { return contextsInterfaces; }
        }
    }
}
