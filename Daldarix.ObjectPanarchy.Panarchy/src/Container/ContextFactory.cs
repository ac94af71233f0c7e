/*
 * Generates a class at run time for each context interface and then creates and initializes
 * instances of it as contexts. Each generated class derives from TContainer and implements every
 * interface member by calling the container's protected GetInternal<T>(int). GetContextDefinition
 * emits the type once per interface, records one ContextEntryDefinition per emitted property or
 * method in emission order, and caches the resulting ContextDefinition in builtTypes.
 * CreateContext fetches that definition, invokes the generated type's parameterless constructor
 * and calls IInitializeContext.Initialize, passing a parent when one is given. The index baked
 * into each generated member is the position of its entry in IContextEntryDefinitions, which is
 * how GetInternal finds the entry for a call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace
#pragma warning disable 693

namespace Daldarix.ObjectPanarchy.Panarchy.Container{
	[Obfuscation( Exclude = true )]
	// ReSharper disable once ClassNeverInstantiated.Global
	public class ContextFactory<TContainer> : IContextFactory, IContextFactoryInternal where TContainer: IContext, IInitializeContext
	{
		/// <summary>
		/// Shared build objects handed to every context this factory initializes; they stay null
		/// when the protected constructor is used.
		/// </summary>
		private readonly IContextManagementInternalObjects iObjects;
		private AssemblyBuilder assemblyBuilder;
		/// <summary>
		/// Cache of generated definitions keyed by the requested context interface, so each
		/// interface is emitted at most once per factory instance.
		/// </summary>
		private readonly Dictionary<Type, IContextDefinition> builtTypes = new Dictionary<Type, IContextDefinition>();

		public ContextFactory( IContextManagementInternalObjects iObjects )
		{
			this.iObjects = iObjects;
		}

	    protected ContextFactory()
	    {
	    }

	    /// <summary>
	    /// Needs a public parameterless constructor on the generated type. TypeBuilder supplies a
	    /// default one that calls TContainer's parameterless constructor, because the emitter
	    /// defines none.
	    /// </summary>
	    private static IContext InstantiateContext(IContextDefinition contextDefinition)
		{
			return (IContext)contextDefinition.Implementation.GetConstructor( Type.EmptyTypes ).Invoke( null );
		}
		#region IContextFactoryInternal members

		IContextDefinition IContextFactoryInternal.GetContextDefinition(Type contextType)
		{
			return GetContextDefinition(contextType);
		}

	    [Conditional("DEBUG")]
		static void AssertIsUnobfuscated(Type type)
		{

		}

		#endregion
		protected IContextDefinition GetContextDefinition( Type contextType )
		{
            IContextDefinition contextDefinition;

	        // On a cache hit the whole emit below is skipped and the stored definition is
	        // returned.
	        if (!builtTypes.TryGetValue(contextType, out contextDefinition))
	        {
	            // Each cache miss defines a new run-only dynamic assembly, so every generated
	            // context type lives in its own assembly and module.
	            assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(
	                new AssemblyName("ObjectPanarchyEmitDynamicTypes"),
	                AssemblyBuilderAccess.Run);

	            // A GUID in N format (32 hex digits, no hyphens) makes the module and type names
	            // unique per emission.
	            string moduleName = Guid.NewGuid().ToString("N");
	            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(moduleName + ".dll");

	            string typeName = MakeDynamicTypeName(moduleName, contextType);

	            // The generated type subclasses TContainer, so it inherits GetInternal and all
	            // container behaviour; contextType is then added as an implemented interface.
	            TypeBuilder typeBuilder = moduleBuilder.DefineType(typeName, TypeAttributes.Public,
	                                                               typeof (TContainer));

                typeBuilder.AddInterfaceImplementation(contextType);

				// Finds the protected instance GetInternal overload that takes one int. It is
				// generic, so each member below closes it over its own return type.
				MethodInfo getInternalGenericMethod = typeof(TContainer).GetMethod("GetInternal", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null );
				if ( getInternalGenericMethod == null )
				{
					throw new Exception( "Container class does not contain a GetInternal() method" );
				}

                var isAutoEntries = new List<IContextEntryDefinition>();

				Type theInterface = contextType;

				int entryIndex = 0;

				List<Type> contextInterfaces = new List<Type>();

	            // When contextType is one of the four filtered interfaces, no members are emitted
	            // and contextInterfaces stays empty.
	            if (interfaceFilter(theInterface, null))
	            {
	                contextInterfaces.Add(theInterface);
	                // FindInterfaces returns every interface contextType inherits, direct or
	                // indirect, minus the filtered ones, so members of base context interfaces are
	                // emitted too.
	                contextInterfaces.AddRange(theInterface.FindInterfaces(interfaceFilter, null));
	                
	                foreach (Type currentInterface in contextInterfaces)
	                {
	                    foreach (PropertyInfo pi in currentInterface.GetProperties())
	                    {
                            // ReSharper disable once UnusedVariable
							Type pType = pi.PropertyType;

	                        bool pIsInterface = pType.IsInterface;
                            var getter = pi.GetGetMethod();

							// The property copies the interface property's name, attributes and
							// type, and has no index parameters.
							PropertyBuilder getPropertyBuilder = typeBuilder.DefineProperty(
	                            pi.Name,
	                            pi.Attributes,
	                            pType,
	                            Type.EmptyTypes);


							// Family combined with FamANDAssem sets the Public access bits, and
							// VtableLayoutMask equals NewSlot. The getter is therefore a public,
							// sealed, new-slot virtual that the runtime binds to the interface
							// getter by name and signature.
							const MethodAttributes overridingInterfaceProps =
                                  MethodAttributes.SpecialName
                                | MethodAttributes.NewSlot
                                | MethodAttributes.HideBySig
                                | MethodAttributes.Virtual
                                | MethodAttributes.Final
                                | MethodAttributes.FamANDAssem
                                | MethodAttributes.Family
                                | MethodAttributes.VtableLayoutMask;

							// Formatting the getter's name with pi.Name leaves it unchanged, since
							// accessor names such as get_Foo hold no placeholders.
							MethodBuilder getMethodBuilder = typeBuilder.DefineMethod(
	                            String.Format(getter.Name, pi.Name),
                                    overridingInterfaceProps,
	                            pType,
	                            Type.EmptyTypes);

	                        ILGenerator getIl1 = getMethodBuilder.GetILGenerator();

	                        // The emitted body is equivalent to return
	                        // this.GetInternal<PropertyType>(entryIndex).
	                        getIl1.Emit(OpCodes.Ldarg_0);
	                        // The entry index is shared by properties and methods in the order they
	                        // are emitted; entries are added in that same order, so this index in
	                        // IContextEntryDefinitions matches this member.
	                        getIl1.Emit(OpCodes.Ldc_I4, entryIndex);
	                        MethodInfo genericMethod = getInternalGenericMethod.MakeGenericMethod(pType);
	                        if (genericMethod == null)
	                        {
	                            throw new Exception("method null - PropertyType is " + pType);
	                        }
	                        getIl1.Emit(OpCodes.Call, genericMethod);
	                        getIl1.Emit(OpCodes.Ret);

                            try
                            {
                                getPropertyBuilder.SetGetMethod(getMethodBuilder);
                            }
							catch (NullReferenceException getEx)
							{
								throw new Exception("SetGetMethod failed", getEx);
							}

                            // The entry is added right after its getter is emitted. With
                            // entryIndex 0, 1, 2 the entries land at array positions 0, 1, 2, so
                            // the numbers match.
                            Type autoContext = GetAutoContext(pi);
                            isAutoEntries.Add(new ContextEntryDefinition(pi, autoContext));

							entryIndex++;
	                    }

	                    // Accessors are SpecialName methods already handled by the property loop,
	                    // so only plain methods get an entry here.
	                    foreach (MethodInfo mi in currentInterface.GetMethods())
	                    {
	                        // skip property accessors
	                        if ((mi.Attributes & MethodAttributes.SpecialName) != 0)
	                            continue;

                            bool retIsInterface = mi.ReturnType.IsInterface;

	                        // Uses the same access bits as the getters and declares no parameters;
	                        // its body likewise returns GetInternal<ReturnType>(entryIndex).
	                        ILGenerator il1 = typeBuilder.DefineMethod(
	                            mi.Name,
	                            MethodAttributes.Public
	                            | MethodAttributes.Virtual
								| MethodAttributes.Final
								| MethodAttributes.FamANDAssem
								| MethodAttributes.Family
								| MethodAttributes.VtableLayoutMask,
	                            mi.ReturnType,
	                            Type.EmptyTypes).GetILGenerator();

	                        // ReSharper disable once ConditionIsAlwaysTrueOrFalse
	                        if ( il1 == null )
	                        {
	                            throw new Exception("generator null");
	                        }

	                        il1.Emit(OpCodes.Ldarg_0);
	                        il1.Emit(OpCodes.Ldc_I4, entryIndex);
	                        MethodInfo genericMethod = getInternalGenericMethod.MakeGenericMethod(mi.ReturnType);
	                        if (genericMethod == null)
	                        {
	                            throw new Exception("method null - ReturnType is " + mi.ReturnType);
	                        }
	                        il1.Emit(OpCodes.Call, genericMethod);
	                        il1.Emit(OpCodes.Ret);

	                        Type autoContext = GetAutoContext(mi);
                            isAutoEntries.Add(new ContextEntryDefinition(mi, autoContext));

							entryIndex++;
	                    }
	                }
	            }

	            Type t;

			    try
                {
                    // CreateType throws TypeLoadException when an interface member has no matching
                    // public virtual implementation. The wrapper names both the failing type and
                    // the generated class.
                    t = typeBuilder.CreateType();
                }
                catch (TypeLoadException ex)
                {
                    throw new Exception(string.Format("TypeBuilder.CreateType failed on type {0} from interface {1}", ex.TypeName, typeBuilder.Name), ex);
                }

                // Generated definitions have no base definition; their entries and
                // contextInterfaces are the flat lists gathered above.
                contextDefinition = new ContextDefinition(null, isAutoEntries.ToArray(), t, contextInterfaces);
                builtTypes.Add(contextType, contextDefinition);
	        }

		    return contextDefinition;
		}

		/// <summary>
		/// Returns null for every member, so each entry built by this factory reports
		/// IsAutoContextEntry as false.
		/// </summary>
		private static Type GetAutoContext(MemberInfo info)
		{
		        return null;
		}

	    /// <summary>
	    /// Serves both as the FindInterfaces filter and as a direct check. No members are emitted
	    /// for these four interfaces, so the generated type relies on TContainer for them.
	    /// </summary>
	    private static bool interfaceFilter(Type m, object filterCriteria)
	    {
            return m != typeof(IContext) && m != typeof(IHierarchicalContext) && m != typeof(IServiceProvider) && m != typeof(IDisposable);
	    }
	    /// <summary>
	    /// For example, module &lt;module&gt; and type A.IFoo give
	    /// Daldarix.Common.ObjectPanarchy.Container.DynamicTypes.&lt;module&gt;.A.IFoo.
	    /// </summary>
	    private static string MakeDynamicTypeName(string moduleName, Type type )
		{
			return string.Format( "Daldarix.Common.ObjectPanarchy.Container.DynamicTypes.{0}.{1}", moduleName, type.FullName );
		}

		#region IContextFactory Members

		public TContextName CreateContext<TContextName>(IContext currentContext) where TContextName : IContext
		{
		    return (TContextName)CreateContext(typeof(TContextName), currentContext, true);
		}

		/// <summary>
		/// Every call instantiates a new context; only the generated type and its definition are
		/// reused.
		/// </summary>
		private IContext CreateContext (Type contextType, IContext currentContext, bool buildAutos)
		{
			IContextDefinition contextDefinition = GetContextDefinition(contextType);
			IContext iContext = InstantiateContext( contextDefinition );
			IInitializeContext iInitialize = (IInitializeContext)iContext;

			if (currentContext != null)
			{
				// A parent must be a TContainer or a subclass of it. Otherwise ArgumentException
				// is thrown and the new instance is never initialized.
				if (!typeof(TContainer).IsAssignableFrom(currentContext.GetType()))
					throw new ArgumentException("Given context was not of the correct type.");

				iInitialize.Initialize(this, currentContext, contextDefinition, iObjects, buildAutos);

// ReSharper disable RedundantJumpStatement
				return iContext;
// ReSharper restore RedundantJumpStatement
			}

			// Without a parent the context is initialized as a root.
			iInitialize.Initialize(this, contextDefinition, iObjects, buildAutos);
			return iContext;
		}

		public TContextName CreateContext<TContextName>() where TContextName : IContext
		{
			return (TContextName)CreateContext (typeof (TContextName), null, true);
		}

		#endregion
		#region IContextFactory Members

		public IContext GetContextImplementation(Type contextInterface, IContext currentContext, bool buildAutos)
		{
			return CreateContext(contextInterface, currentContext, buildAutos);
		}
		#endregion

		/// <summary>
		/// True only when IContext is among the interfaces testType implements. IContext itself
		/// does not match, because FindInterfaces does not include the searched type.
		/// ContextContainer.PreBuild uses this check to refuse building a context during a build.
		/// </summary>
		public bool IsContextInterface(Type testType)
		{
			var interfaces = testType.FindInterfaces(delegate(Type m, object filterCriteria) {  return m == typeof(IContext); }, null);
			return interfaces.Length > 0;
		}

	}
// ReSharper restore InconsistentNaming
}
#pragma warning restore 693
