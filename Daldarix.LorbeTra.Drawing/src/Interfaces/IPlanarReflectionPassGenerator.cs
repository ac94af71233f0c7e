/*
 * Builds support passes for planar reflection maps and hands a reflection texture to a drawing
 * pass for a pickable surface and its plane. Three settable flags enable reflections, always
 * render the maps, or block map creation.
 */
using System;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IPlanarReflectionPassGenerator
    {
        bool PlanarReflectionEnabled { get; set; }
        bool AlwaysRenderPlanarReflectionMaps { get; set; }
        bool BlockPlanarReflectionMapCreation { get; set; }

        IPassSequence GenerateSupportPasses(BaseFrameContext frame);

        ITextureUsage RequestPlanarReflectionEnvironmentMaps(Guid sourceGuid, IPickable sourcePickable, Plane plane, IDrawingPass pass);
    }
}
