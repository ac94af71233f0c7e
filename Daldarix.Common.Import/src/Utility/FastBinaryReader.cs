/*
 * Declares a public class with no fields, methods or other members.
 */
namespace Daldarix.Common.Import.Utility
{
    public class FastBinaryReader
    {

    }
}
