using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    /// <summary>
    /// Draws the path of each keyframed animation whose ribbon is on: a marker at every shown
    /// keyframe and a ribbon line between neighbouring keyframes, in the animation's colour.
    /// Markers pick as their keyframe, ribbons as the animation of its node.
    /// </summary>
    public class AnimationVisualizer
    {
        private readonly IToolKit toolkit;

        public AnimationVisualizer(IToolKit toolkit)
        {
            this.toolkit = toolkit;
        }

        /// <summary>
        /// The animated nodes are the cameras of the current world, the models of the current
        /// model set and the lights of the current light set; only their animations in the current
        /// animation set count.
        /// </summary>
        public void ShowAnimationPaths(IProjectDrawingStrategy strategy, IDrawingPass pass)
        {
            var currents = strategy.SimpleCurrents;
            if (currents?.CurrentWorld == null)
                return;

            var animatables = new List<IAnimatableDataModel>(currents.CurrentWorld.Cameras);
            if (currents.CurrentModelSet != null)
                animatables.AddRange(currents.CurrentModelSet.Models);
            if (currents.CurrentLightSet != null)
                animatables.AddRange(currents.CurrentLightSet.Lights);

            foreach (var animatable in animatables)
            {
                foreach (var animation in animatable.GetCurrentAnimations(currents).OfType<IKeyframedAnimationDataModel>())
                {
                    if (animation.RibbonEnabled)
                        ShowAnimationPath(pass, animatable, animation);
                }
            }
        }

        private void ShowAnimationPath(IDrawingPass pass, IAnimatableDataModel animated, IKeyframedAnimationDataModel animation)
        {
            var color = animation.ElementColor?.Color ?? Color3F.White;
            var material = new ColorMaterial { Color = color.ToColor4F(1f) };
            // Cutting planes are off so the path stays whole while the model is cut.
            var drawState = new DrawState { EnableCuttingPlanes = false };

            Float3? previous = null;
            foreach (var keyframe in animation.AnimationKeyframes.OrderBy(keyframe => keyframe.Time))
            {
                var position = keyframe.GetWorldMatrix().d;
                if (!keyframe.Hidden)
                {
                    // The marker keeps about the same size on screen at any distance.
                    var marker = Matrix34.Scale(pass.DrawingCamera.GetDistanceScalingAtPoint(position, 0.012f));
                    marker.d = position;
                    pass.DrawList.AddDrawable(material, toolkit.Box, marker, new AnimationKeyframePickable { Data = keyframe }, null, false, Guid.Empty, Guid.Empty, drawState);
                }

                if (previous != null)
                {
                    pass.DrawList.AddDrawable(material, toolkit.LineMesh, DrawHelpers.GetLineDrawingMatrix(previous.Value, position),
                        new AnimationRibbonPickable { Animation = animation, Animated = animated }, null, false, Guid.Empty, Guid.Empty, drawState);
                }
                previous = position;
            }
        }
    }
}
