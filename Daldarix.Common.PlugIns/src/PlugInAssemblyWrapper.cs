using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Exchange.Common.PlugIn;

namespace Daldarix.Common.PlugIns
{
    /// <summary>
    /// Only the fields are serialized; the Assembly held here must itself be serializable for this
    /// to succeed.
    /// </summary>
    [Serializable]
    internal class PlugInAssemblyWrapper
    {
        private readonly Dictionary<Type, PlugInAttribute> typeToPlugInAttributeDictionary =
            new Dictionary<Type, PlugInAttribute>();

        private bool initialized;

        /// <summary>
        /// Accesses the encapsulated assembly. Throws an exception if the assembly is not yet loaded or the assembly
        /// could not be loaded.
        /// </summary>
        public Assembly Assembly
        {
            get
            {
                ThrowExceptionIfNotInitialized();
                return assembly;
            }
        }
        private Assembly assembly;

        /// <summary>
        /// The path the encapsulated assembly has been loaded from.
        /// </summary>
        /// <exception cref="ApplicationException">The <see cref="LoadAssembly(string,Type)"/> method has not been called yet.</exception>
        public string Path
        {
            get
            {
                ThrowExceptionIfNotInitialized();
                return path;
            }
        }
        private string path;

        /// <summary>
        /// The version of the encapsulated assembly.
        /// </summary>
        /// <exception cref="ApplicationException">The <see cref="LoadAssembly(string,Type)"/> method has not been called yet.</exception>
        public Version Version
        {
            get
            {
                ThrowExceptionIfNotInitialized();
                // Read from the assembly on each call rather than stored.
                return assembly.GetName().Version;
            }
        }

        /// <summary>
        /// Retrieves the plugin types that could be found within the loaded assembly.
        /// </summary>
        /// <exception cref="ApplicationException">The <see cref="LoadAssembly(string,Type)"/> method has not been called yet.</exception>
        /// <returns>The list of plugin types found.</returns>
        public IEnumerable<Type> GetPlugInTypes()
        {
            ThrowExceptionIfNotInitialized();
            // A copy is returned so callers cannot change the stored set, and a later LoadAssembly
            // does not alter a list already handed out.
            return new List<Type>(typeToPlugInAttributeDictionary.Keys);
        }

        /// <summary>
        /// Retrieve the friendly name of a given plugin type.
        /// </summary>
        /// <param name="type">The plug in type to retrieve the <see cref="PlugInAttribute.FriendlyName"/> for.</param>
        /// <returns>The friendly name of the given plugin type.</returns>
        /// <exception cref="ApplicationException">The <see cref="LoadAssembly(string,Type)"/> method has not been called yet.</exception>
        public string GetPlugInTypeFriendlyName(Type type)
        {
            ThrowExceptionIfNotInitialized();
            // Throws KeyNotFoundException for a type that is not among GetPlugInTypes().
            return typeToPlugInAttributeDictionary[type].FriendlyName;
        }

        /// <summary>
        /// Retrieve the version of a given plugin type.
        /// </summary>
        /// <param name="type">The plug in type to retrieve the <see cref="PlugInAttribute.Version"/> for.</param>
        /// <returns>The version of the given plug in type.</returns>
        /// <exception cref="ApplicationException">The <see cref="LoadAssembly(string,Type)"/> method has not been called yet.</exception>
        public string GetPlugInTypeVersion(Type type)
        {
            ThrowExceptionIfNotInitialized();
            return typeToPlugInAttributeDictionary[type].Version;
        }

        /// <summary>
        /// Loads an assembly form the specified path and checks the types within the assembly
        /// for the plug in attribute type.
        /// The retrieved information can then be accessed via property or methods of this object.
        /// </summary>
        /// <param name="assemblyPath">The path to the assembly to check for plug ins.</param>
        /// <param name="lookupType">the type to look for in the assembly, it is optional.</param>
        public void LoadAssembly(string assemblyPath, Type lookupType = null)
        {
            // Clearing first lets the wrapper be loaded again. If loading throws, initialized
            // keeps its earlier value, so a reused wrapper can report the new path with the old
            // types.
            typeToPlugInAttributeDictionary.Clear();
            path = assemblyPath;

            assembly = Assembly.LoadFrom(path);

            // With a lookup type, non-public types are searched too and a partly unloadable
            // assembly still yields its good types; without one, only exported types are checked
            // and a load failure there throws.
            var types = lookupType != null
                ? assembly.GetLoadableTypes().Where(lookupType.IsAssignableFrom).ToList()
                : assembly.GetExportedTypes().ToList();

            foreach (var type in types)
            {
                // Inherited attributes are not counted, so a subclass of a plugin type is only
                // found if it carries the attribute itself; when several are present, the first is
                // used.
                var attributes = type.GetCustomAttributes(typeof(PlugInAttribute), false);
                if (attributes.Length > 0)
                    typeToPlugInAttributeDictionary.Add(type, (PlugInAttribute)attributes[0]);
            }

            // Set only after every step succeeded, so a first failed load leaves all accessors
            // throwing.
            initialized = true;
        }

        private void ThrowExceptionIfNotInitialized()
        {
            if (!initialized)
                throw new ApplicationException("LoadAssembly() must be called before any other property or method is accessed.");
        }
    }

    public static class TypeLoaderExtensions
    {
        /// <summary>
        /// Retrieve the loadable types from the assembly.
        /// </summary>
        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // GetTypes throws when some types cannot be resolved; the exception still carries
                // the types that did load, with null in the failed slots, so those nulls are
                // dropped and the rest returned.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
