using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Exchange.Common.PlugIn;

/// <summary>
/// <para>
/// This attribute is used to specify a method to be called after loading an assembly.
/// When an assembly is loaded, its diagnostics information (PDBs) are loaded as well.
/// The first time a method is called, the jit can be run.  At jit time, it is possible
/// that every method on the call stack will have their data loaded from the PDBs
/// just in order to determine if they are inlined.  Having this method be called
/// only will ensure that the assembly is actually loaded and that the method has
/// been jitted, so when it is called again, the assembly load will not cause
/// issues like including assembly binding redirects being called before the
/// asssembly is loaded.
/// </para>
/// <para>
/// The method must exist in a public non-generic class and be public and static,
/// with a signature of void Method() or void Method(object[] args).
/// </para>
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class OnAssemblyLoadPrerequisitesAttribute : Attribute {
    /// <summary>
    /// Construct a new OnAssemblyLoadPrerequisitesAttribute.
    /// </summary>
    /// <param name="pluginIdentifier">Name of the class containing the method to call.</param>
    /// <param name="args">Arguments to pass to the method, or null to not pass any arguments.  Best if empty array to be explicit.</param>
    public OnAssemblyLoadPrerequisitesAttribute(string pluginIdentifier, params object[] args) {
        // Params args holds an empty array when no extra arguments are given, and null only if
        // null is passed explicitly.
        this.PluginIdentifier = pluginIdentifier;
        this.Args = args;
    }

    /// <summary>
    /// Get the prerequisites classname.
    /// </summary>
    public string PluginIdentifier { get; }

    /// <summary>
    /// Get the prerequisites method arguments.
    /// </summary>
    public object[] Args { get; }

    /// <summary>
    /// This converts attribute constructor arguments read through reflection into plain values and
    /// appends them to attributes, which must be non-null. An array argument, such as the params
    /// array, arrives as a collection of typed arguments. It is flattened into one object[] entry,
    /// so two scalars plus an array produce three entries.
    /// </summary>
    public static void PrepareAttributes(IEnumerable<CustomAttributeTypedArgument> attrData, ref List<object> attributes) {
        foreach (var data in attrData) {
            var enumerable = data.Value as IEnumerable<CustomAttributeTypedArgument>;
            if (enumerable != null) {
                var ar = new List<object>();
                foreach (var a in enumerable) {
                    ar.Add(a.Value);
                }

                // The array is added as a single element so that its position matches the
                // constructor parameter it came from.
                attributes.Add(ar.ToArray());
            }
            else {
                attributes.Add(data.Value);
            }
        }
    }
}
