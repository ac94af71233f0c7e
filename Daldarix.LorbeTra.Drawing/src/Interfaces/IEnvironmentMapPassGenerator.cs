/*
 * Hands out environment map sets, either for a whole scene by its Guid or for one model by its
 * Guid and center point. It lets callers look up sets and single maps by an integer index, and
 * turns a frame into a pass sequence. BlockEnvironmentMapCreation is a settable switch, and gloss
 * maps can be flushed by age.
 */
using System;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Events;
using System.Reflection;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IEnvironmentMapPassGenerator
    {
        bool BlockEnvironmentMapCreation { get; set; }

        IEnvironmentMapSet RequestSceneEnvironmentMaps(Guid sceneGuid, EnvironmentMapSetRequest requestedMaps, BaseFrameContext frame);

        IEnvironmentMapSet RequestModelEnvironmentMaps(BaseFrameContext frame, Guid modelGuid, Float3 modelCenter, EnvironmentMapSetRequest requestedMaps);

        IEnvironmentMapSet GetEnvironmentMapsByIndex(int index);
        /// <summary>
        /// Takes the same index as GetEnvironmentMapsByIndex, plus an integer, which, that selects
        /// one map inside that set.
        /// </summary>
        ITextureUsage GetEnvironmentMapByIndexAndType(int index, int which);

        IPassSequence GeneratePasses(BaseFrameContext frame);

        void FlushAgedGlossMaps(int currentframecount, int agethreshold);

        IEnvironmentMapSet LoadPrebuiltEnvironment(string p, IDeviceContext deviceContext, IProgressState progressState);
    }
}
