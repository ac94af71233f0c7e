/*
 * Declares an empty public class with no members or behavior.
 */
namespace BipPlatform
{
    public class Class1
    {
    }
}
