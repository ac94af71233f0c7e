using System;
using System.Reflection;

namespace Daldarix.Common.Base.Types.MetaData
{
    /// <summary>
    ///     Gives a member the text shown for it in place of its name
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    [Obfuscation(Exclude = true)]
    public sealed class LabelAttribute : Attribute
    {
        public LabelAttribute(string label)
        {
            Label = label;
        }

        /// <summary>
        ///     The text shown for the member
        /// </summary>
        public string Label { get; }
    }
}
