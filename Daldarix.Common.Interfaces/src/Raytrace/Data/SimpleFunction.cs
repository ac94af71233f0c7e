/*
 * Wraps a function declaration string; two instances are equal when their declarations match
 * ordinally.
 */
using System;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    [Serializable]
    public class SimpleFunction
    {
        public string FunctionDecl { get; set; }

        public override bool Equals(object o)
        {
            var other = o as SimpleFunction;
            return other != null && string.Equals(this.FunctionDecl, other.FunctionDecl);
        }
        public override int GetHashCode()
        {
            // ToString is not overridden, so every instance gets its type name's hash, which stays
            // consistent with Equals.
            return this.ToString().GetHashCode();
        }
    }
}
