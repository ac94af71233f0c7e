using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Base.General
{
    public static class EnumHelpers
    {
        /// <summary>
        /// False when the enum member is marked [Browsable(false)], so selection lists leave it
        /// out; members without the attribute are browsable.
        /// </summary>
        public static bool IsBrowsable<T>(T value) where T : struct
        {
            var field = typeof(T).GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            var attribute = field?.GetCustomAttributes(typeof(BrowsableAttribute), false).OfType<BrowsableAttribute>().FirstOrDefault();
            return attribute == null || attribute.Browsable;
        }
    }
}
