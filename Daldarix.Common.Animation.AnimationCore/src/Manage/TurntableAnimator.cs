using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    /// <summary>
    /// Turns the turntable models of the current model set about their own vertical axis for the
    /// frames of a turntable render; Shutdown puts them back. The changes are not recorded for undo.
    /// </summary>
    public class TurntableAnimator
    {
        private readonly IProjectCurrents projectCurrents;
        private readonly IAnimationChanger changer;
        private readonly Dictionary<IModelInstanceDataModel, Matrix34> originalPositions = new Dictionary<IModelInstanceDataModel, Matrix34>();

        public TurntableAnimator(IProjectCurrents projectCurrents, IAnimationChanger changer)
        {
            this.projectCurrents = projectCurrents;
            this.changer = changer;
        }

        /// <summary>
        /// Remembers the position of every turntable model, the one angle 0 stands for.
        /// </summary>
        public void Initialize()
        {
            originalPositions.Clear();
            if (projectCurrents.CurrentModelSet == null)
            {
                return;
            }

            foreach (IModelInstanceDataModel model in projectCurrents.CurrentModelSet.Models.Where(m => m.IsTurntable))
            {
                originalPositions[model] = model.Position;
            }
        }

        /// <summary>
        /// Turns each turntable model by the angle, in degrees, from its remembered position.
        /// </summary>
        public void SetupFrame(float angle)
        {
            float radians = angle / 180f * (float)Math.PI;
            foreach (KeyValuePair<IModelInstanceDataModel, Matrix34> original in originalPositions)
            {
                Matrix34 position = original.Value * Matrix34.RotationAroundPoint(radians, Float3.YAxis, original.Value.d);
                changer.ChangeProperty(original.Key, "Position", position, false);
            }
        }

        public void Shutdown()
        {
            foreach (KeyValuePair<IModelInstanceDataModel, Matrix34> original in originalPositions)
            {
                changer.ChangeProperty(original.Key, "Position", original.Value, false);
            }

            originalPositions.Clear();
        }
    }
}
