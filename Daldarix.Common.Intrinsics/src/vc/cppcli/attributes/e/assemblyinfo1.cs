/*
 * Declares thirteen identical internal attribute classes, one in each namespace from
 * vc.cppcli.attributes.e through vc.cppcli.attributes.q. Each attribute can be applied only to an
 * assembly and may appear there more than once. Each constructor takes one string and discards it.
 * The argument therefore survives only in the assembly's metadata, where reflection over custom
 * attribute data can read it, and not in any field or property.
 */
using System;

namespace vc.cppcli.attributes.e
{
    /// <summary>
    /// AllowMultiple lets one assembly carry several of these attributes at once, each with a
    /// different string argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        /// <summary>
        /// The parameter is not stored. Code that needs the value must read the constructor
        /// argument from the attribute's metadata, because an instance offers no way to get it
        /// back.
        /// </summary>
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.f
{
    /// <summary>
    /// The body matches the class in namespace e. Only the namespace makes this a distinct type, so
    /// the two cannot be used in place of each other.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.g
{
    /// <summary>
    /// Because every class shares the simple name CppInlineNamespaceAttribute, code that refers to
    /// more than one of them must qualify each with its namespace.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.h
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.i
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.j
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.k
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.l
{
    /// <summary>
    /// Repeats the same shape again. Changing the target or AllowMultiple here affects only this
    /// namespace's type, not the others.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.m
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.n
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.o
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.p
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.q
{
    /// <summary>
    /// This is the last of the thirteen namespaces. It follows the same rules: assembly targets
    /// only, repeats allowed, and the string argument is not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}
