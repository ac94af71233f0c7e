using System;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class AnimationOutputFormatsExtensions
    {
        /// <summary>
        /// The extension of a movie format, from its FileExtensionAttribute.
        /// </summary>
        public static String GetExtension(this AnimationOutputFormats format)
        {
            return FileExtensionAttribute.GetExtension(format);
        }
    }
}
