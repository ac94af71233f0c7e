using System;
using System.Reflection;

namespace Daldarix.Common.Base.Types.MetaData
{
    /// <summary>
    ///     Shows a property as one cell of a table in a property grid: the table, its row and its column
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    [Obfuscation(Exclude = true)]
    public sealed class GroupAsTableAttribute : Attribute
    {
        public GroupAsTableAttribute(string table, string row, string column)
        {
        }
    }
}
