/*
 * Stores the current world, model set, camera, scene, light set, background, background and
 * foreground plates, animation set, animation and configuration as Guids. CopyFromProjectCurrents
 * fills them from an ISimpleCurrents. FetchCurrents takes an IGetNode and returns an
 * ISimpleCurrents. ICloneable lets callers copy the storage.
 */
using System;
using Daldarix.Common.Project.Project;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Project
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IProjectCurrentsStorage : ICloneable
    {
        Guid World { get; set; }
        Guid ModelSet { get; set; }
        Guid Camera { get; set; }
        Guid Scene { get; set; }
        Guid LightSet { get; set; }
        Guid Background { get; set; }
        Guid BackgroundPlate { get; set; }
        Guid ForegroundPlate { get; set; }
        Guid AnimationSet { get; set; }
        Guid Animation { get; set; }
        Guid Configuration { get; set; }
        void CopyFromProjectCurrents(ISimpleCurrents projectCurrents);
        ISimpleCurrents FetchCurrents(IGetNode getNode);
    }
}
