/*
 * Declares how an environment map set, for a given request, gets its textures built on a device
 * and its filter passes generated.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [Obfuscation( Exclude = true )]
    public interface ICubeMapPassGenerator
    {
        /// <summary>
        /// The passes come back as one IPassSequence for the frame.
        /// </summary>
        IPassSequence GenerateFilterPasses( IEnvironmentMapSet maps, BaseFrameContext frame, EnvironmentMapSetRequest request );
        void BuildTexturesFor( IEnvironmentMapSet environmentMapSet, EnvironmentMapSetRequest requestedMaps, IDeviceContext deviceContext );
    }
}
