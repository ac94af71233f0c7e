using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Use format flags to specify the cropping and justification of text text.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    public enum DrawTextFormat
    {
        None = 0,
        Bottom = 8,
        Center = 1,
        ExpandTabs = 64,
        /// <summary>
        /// Left and Top are 0, like None, so HasFlag(Left) or HasFlag(Top) is true for every value,
        /// even with Right or Bottom set.
        /// </summary>
        Left = 0,
        NoClip = 256,
        Right = 2,
        RightToLeftReading = 131072,
        SingleLine = 32,
        Top = 0,
        VerticalCenter = 4,
        WordBreak = 16
    }
}
