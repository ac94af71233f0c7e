/*
 * Defines the actions a cloud processor can be told to take, read from request bodies.
 */
namespace Daldarix.Cloud.Common.Enumerator
{
    public enum CloudProcessorAction
    {
        Unspecified
    }
}
