/*
 * Lists the two roles a client can take: Coordinator or Node.
 */
namespace Boost.NordaTor
{
    public enum ClientRole
    {
        Coordinator,
        Node,
    }
}
