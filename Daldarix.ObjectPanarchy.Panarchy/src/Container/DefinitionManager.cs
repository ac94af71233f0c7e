/*
 * Builds and caches context definitions directly from context interfaces, without emitting any
 * type. Each definition gets the interface's public properties as entries and links to a
 * definition built for a base interface. GetDefinition recurses through base interfaces until it
 * reaches IContext, which ends the chain with no base and no entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Container.Strategies;

// ReSharper disable once CheckNamespace
namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
	public class DefinitionManager
	{
		/// <summary>
		/// Keyed by context interface; both the requested interface and each base visited during
		/// recursion are stored.
		/// </summary>
		private readonly Dictionary<Type, ContextDefinition> definitions = new Dictionary<Type, ContextDefinition>();

		public IContextDefinition GetDefinition<TContextInterface>() where TContextInterface : IContext
		{
			return GetDefinition(typeof (TContextInterface));
		}

		private ContextDefinition GetDefinition(Type contextInterface)
        {
            ContextDefinition retDef;
            if (definitions.TryGetValue(contextInterface, out retDef))
                return retDef;

			List<IContextEntryDefinition> entries = new List<IContextEntryDefinition>();
			AddAllMethods(contextInterface, entries);

			ContextDefinition baseDefinition = null;
			List<Type> interfaces = new List<Type>();
			if (contextInterface != typeof(IContext))
			{
				interfaces.AddRange(contextInterface.GetInterfaces());

				// Any context interface other than IContext that has no base interface at all is
				// rejected.
				if (interfaces.Count == 0)
					throw new InvalidConfigurationException("Context interfaces must have a base interface, or IContext");

				baseDefinition = GetDefinition(interfaces[0]);
			}

			// Implementation is null here, so these definitions describe entries only.
			retDef = new ContextDefinition(baseDefinition, entries.ToArray(), null, interfaces);
			definitions.Add(contextInterface, retDef);
			return retDef;
		}

		private static void AddAllMethods(Type contextInterface, ICollection<IContextEntryDefinition> entries)
		{
			AddMethods(contextInterface, entries);

			foreach (Type type in contextInterface.GetInterfaces())
			{
				AddMethods(type, entries);
			}
		}

		private static void AddMethods(Type type, ICollection<IContextEntryDefinition> entries)
		{
			// IContext contributes no entries, even when it is reached as an inherited interface.
			if (type == typeof(IContext))
				return;
			
			foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				entries.Add(new ContextEntryDefinition(pi));
			}
		}
	}
}
