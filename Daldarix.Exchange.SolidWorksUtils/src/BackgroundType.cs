/*
 * Six background kinds, numbered implicitly 0 (None) through 5 (Color) in declaration order.
 */
namespace Daldarix.Exchange.SolidWorksUtils
{
    public enum BackgroundType
    {
        BackgroundType_None,
        BackgroundType_Plain,
        BackgroundType_Graduated,
        BackgroundType_Image,
        BackgroundType_UseEnvironment,
        BackgroundType_Color
    }
}
