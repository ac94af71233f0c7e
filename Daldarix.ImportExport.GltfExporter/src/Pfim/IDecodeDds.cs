/*
 * ImageInfo yields a DdsLoadInfo, which Decode then takes alongside the stream, the header and the
 * config.
 */
using System.IO;

namespace Pfim
{
    internal interface IDecodeDds
    {
        DdsLoadInfo ImageInfo(DdsHeader header);

        byte[] Decode(Stream str, DdsHeader header, DdsLoadInfo imageInfo, PfimConfig config);
    }
}
