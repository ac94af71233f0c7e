/*
 * Declares four methods with one shared signature, named for corners, each taking a stream, a
 * TargaHeader and a config and returning a byte array.
 */
using System.IO;

namespace Pfim
{
    internal interface IDecodeTarga
    {
        byte[] BottomLeft(Stream str, TargaHeader header, PfimConfig config);

        byte[] BottomRight(Stream str, TargaHeader header, PfimConfig config);

        byte[] TopRight(Stream str, TargaHeader header, PfimConfig config);

        byte[] TopLeft(Stream str, TargaHeader header, PfimConfig config);
    }
}
