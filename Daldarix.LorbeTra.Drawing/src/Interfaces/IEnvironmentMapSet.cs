/*
 * Holds one group of environment textures. Its maps are keyed by EnvironmentMapTypes, each with
 * its own integer version. Its gloss maps are keyed by a float roughness and also carry a version
 * and a last-used frame. Callers create render targets per map type or per roughness, read
 * textures through the indexer or the gloss accessors, and release everything with DisposeAll.
 */
using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.Base;
using System.Reflection;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Pass;
using System.Runtime.Remoting.Messaging;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    public interface IEnvironmentMapSet
    {


        bool UseBinnedGlossMaps { get; set; }

        int GetMapVersion(EnvironmentMapTypes whichmap);
        void SetMapVersion(EnvironmentMapTypes whichmap, int version);

        /// <summary>
        /// Bumps the version of one map type; SetMapVersion writes it outright and GetMapVersion
        /// reads it back.
        /// </summary>
        void IncrementMapVersion(EnvironmentMapTypes environmentMapType);
        IList<IBLSpecularMapEntry> GlossMaps { get; }

        ITextureUsage GetGlossMap(float roughness);
        int GetGlossMapVersion(float roughness);
        void SetGlossMapVersion(float roughness, int version);

        int GetGlossMapLastFrameUsed(float roughness);
        void SetGlossMapLastFrameUsed(float roughness, int frame);

        ITextureUsage GetGlossMapByIndex(int p);

        void CreateRenderTarget(EnvironmentMapTypes target, IDeviceContext deviceContext);
        void CreateGlossRenderTarget(float roughness, IDeviceContext deviceContext);

        ITextureUsage this[EnvironmentMapTypes whichmap] { get; }

        void CreateFromResources(Assembly assembly, string basename, IDeviceContext deviceContext, IProgressState progressState);

        PRTData PRTData { get; set; }

        Format GetEnvironmentMapFormat(SharpDX.Direct3D11.Device device);

        bool CanFilterEnvironmentMapFormatBilinearly(SharpDX.Direct3D11.Device device);

        Format GetDiffuseMapFormat(SharpDX.Direct3D11.Device device);

        void DisposeAll();

        /// <summary>
        /// Both arguments are frame counts, the same unit as the frame passed to
        /// SetGlossMapLastFrameUsed.
        /// </summary>
        void FlushAgedGlossMaps(int currentframecount, int agethreshold);

        Daldarix.Common.Base.Types.Color3F GetProjectedLightingInDirection(Float3 direction);

        void DumpToDDS(string fn);
    }
}
