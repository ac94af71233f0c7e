/*
 * Declares a callback that receives only a client's connection id string.
 */
namespace Boost.NordaTor
{
    public delegate void ClientConnectionEventHandler(
    string connectionId);
}
