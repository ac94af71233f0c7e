/*
 * Read-only view of the current node of each kind: world, model set, camera, scene, light set,
 * background, foreground and background plates, animation set, animation and configuration. These
 * match, as typed nodes, the selections that IProjectCurrentsStorage keeps as Guids.
 */
using Daldarix.Common.Project.Nodes;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Project
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ISimpleCurrents
    {
        WorldNode CurrentWorldNode { get; }

        ModelSetNode CurrentModelSetNode { get; }

        CameraNode CurrentCameraNode { get; }

        SceneNode CurrentSceneNode { get; }

        LightSetNode CurrentLightSetNode { get; }

        BackgroundNode CurrentBackgroundNode { get; }

        ForegroundPlateNode CurrentForegroundPlateNode { get; }

        BackgroundPlateNode CurrentBackgroundPlateNode { get; }

        AnimationSetNode CurrentAnimationSetNode { get; }
       
        AnimationNode CurrentAnimationNode { get; }

        ConfigurationNode CurrentConfigurationNode { get; }
    }
}
