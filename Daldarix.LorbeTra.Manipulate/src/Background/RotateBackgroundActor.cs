/*
 * Rotates the current project's background in response to horizontal mouse drags. Each motion step
 * subtracts an angle from the background's Rotation and snaps the result back into the 0 to 2π
 * range. The new value is applied through the view context's IUiChanger rather than assigned
 * directly.
 */
using System;
using System.Windows;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Background
{
    public class RotateBackgroundActor : BackgroundMotionActor
    {
        public RotateBackgroundActor(IDrawControlManager drawControlManager) : base(drawControlManager) { }

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            const float acceleration = 0.2f;

            // Signed square of each component, so fast moves add disproportionately more rotation
            // than slow ones.
            var accelerationVector = new Vector(mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X), mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y));

            if (DrawControlManager != null && DrawControlManager.CurrentProjectCurrents != null && ((IWriteableCurrents) DrawControlManager.CurrentProjectCurrents).CurrentBackground != null)
            {
                var backgroundDataModel = ((IWriteableCurrents) DrawControlManager.CurrentProjectCurrents).CurrentBackground;
                // Example: X = 10 pixels gives 10 × 0.0005 + 100 × 0.0005 × 0.2 = 0.015 radians
                // subtracted, so moving right lowers the angle.
                var rotationRadians = backgroundDataModel.Rotation - (float) (mouseMotion.X * RotationRate + accelerationVector.X * RotationRate * acceleration);
                var rotationDegrees = (float) (rotationRadians * 180d / Math.PI);
                // A value past 360 degrees snaps to 0, and a negative value snaps to a full turn,
                // instead of keeping the excess.
                if (rotationDegrees > 360)
                    rotationRadians = 0;

                if (rotationDegrees < 0)
                    rotationRadians = (float) (2 * Math.PI);

                var uiChanger = ((IContext) DrawControlManager.CurrentViewContext).Get<IUiChanger>();

                uiChanger?.ChangeProperty(backgroundDataModel, "Rotation", rotationRadians);
            }

            return true;
        }

        private const float RotationRate = 0.0005f;
    }
}
