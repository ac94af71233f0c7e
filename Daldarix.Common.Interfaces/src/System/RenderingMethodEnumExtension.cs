/*
 * Maps a text name to a RenderingMethodEnum value.
 */
using System;

namespace Daldarix.Common.Interfaces.System
{
    public static class RenderingMethodEnumExtension
    {
        #region Extensions

        /// <summary>
        /// First tries a case-insensitive enum parse, which also accepts numeric strings. Otherwise
        /// it matches the trimmed lower-case text against "fast" and "cluster", and any other text
        /// yields Accurate.
        /// </summary>
        public static RenderingMethodEnum FromName(string name)
        {
            RenderingMethodEnum result;
            if (!Enum.TryParse(name, true, out result))
            {
                switch (name.ToLowerInvariant().Trim())
                {
                    case "fast":
                        return RenderingMethodEnum.Fast;
                    case "cluster":
                        return RenderingMethodEnum.Cluster;
                    default:
                        return RenderingMethodEnum.Accurate;
                }
            }

            return result;
        }

        #endregion Extensions
    }
}
