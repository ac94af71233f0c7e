/*
 * Spins every turntable model of the current model set by a small angle on each playback update.
 * Update finds the model set through the document context, the visible viewport and its animation
 * currents, and does nothing when any link in that chain is missing. For each turntable model it
 * composes the current Position with a rotation about the vertical axis and passes the result to
 * the animation changer, so the turn accumulates from frame to frame.
 */
namespace Daldarix.Common.Animation.AnimationCore.Manage
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Contexts;

    /// <summary>
    /// While playing, turns the turntable models of the visible viewport's current model set about
    /// their own vertical axis, one turn a minute. The changes are not recorded for undo.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TurntablePlaybackManager : APlayer
    {
        #region Member Variables

        /// <summary>
        /// 6 degrees × 60 seconds = 360 degrees, which is one full turn.
        /// </summary>
        private const float DEGREES_PER_SECOND = 6f;

        private readonly IDocumentBaseContext documentContext;
        private readonly IAnimationChanger animationChanger;

        #endregion

        #region Construction

        public TurntablePlaybackManager(IDocumentBaseContext documentContext, IAnimationChanger animationChanger)
        {
            this.documentContext = documentContext;
            this.animationChanger = animationChanger;
        }

        #endregion

        #region Public Methods

        public override void Update(float frameTime)
        {
            var modelSet = documentContext.Get<ICurrentViewportContextProvider>()?.FindVisibleViewportViewContext()?.Get<IAnimationCurrents>()?.CurrentModelSet;
            if (modelSet == null)
            {
                return;
            }

            // frameTime counts seconds: 0.5 s gives 6 × 0.5 = 3 degrees, which is 3 / 180 × π ≈
            // 0.0524 radians.
            float radians = DEGREES_PER_SECOND * frameTime / 180f * (float)Math.PI;
            foreach (IModelInstanceDataModel model in modelSet.Models.Where(m => m.IsTurntable))
            {
                // The pivot is taken from the model's Position before that Position is replaced.
                Matrix34 position = model.Position * Matrix34.RotationAroundPoint(radians, Float3.YAxis, model.Position.d);
                animationChanger.ChangeProperty(model, "Position", position, false);
            }
        }

        #endregion
    }
}
