using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.LorbeTra.Manipulate.Camera;

namespace Daldarix.LorbeTra.Manipulate.Lights
{
    /// <summary>
    /// Editable copy of a light's settings. FromLightData fills it, and WriteToLight pushes the
    /// differences back as a single undoable step.
    /// </summary>
    public class LightManipulationData : AimableManipulationData
    {
        #region Area Lighting

        /// <summary>
        /// Gets or sets the diameter of the sphere (in cm) or length of a side for quads in area lighting.
        /// This property is only valid if the light type is set to area lighting.
        /// </summary>
        public float AreaLightSize { get; set; }

        /// <summary>
        /// Width of area light in centimeters, this corresponds to the X axis in the render view windows
        /// </summary>
        public float AreaLightWidth { get; set; }

        /// <summary>
        /// Length of area light in centimeters, this corresponds to the Z axis in the render view windows
        /// </summary>
        public float AreaLightLength { get; set; }

        ///<summary>
        ///Gets or sets the length of the cylinder (in cm) in area lighting.
        ///</summary>
        public float AreaLightLengthCylinder { get; set; }


        ///<summary>
        ///Gets or sets the radius of the cylinder (in cm) in area lighting.
        ///</summary>
        public float AreaLightRadiusCylinder { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets the power of a positional light in Watts
        /// </summary>
        public float PositionalIntensity { get; set; }

        public void FromLightData(ILightDataModel light)
        {
            FromAimableData(light);
            AreaLightSize = light.AreaLightSize;
            AreaLightWidth = light.AreaLightWidth;
            AreaLightLength = light.AreaLightLength;
            AreaLightLengthCylinder = light.AreaLightLengthCylinder;
            AreaLightRadiusCylinder = light.AreaLightRadiusCylinder;
            PositionalIntensity = light.PositionalIntensity;
        }

        public void WriteToLight(ILightDataModel light, IPositionChanger positionChanger, IChanger changer)
        {
            // The composite command groups every property change, including the aimable ones, so
            // one undo reverts the whole edit.
            using (changer.BeginCompositeCommand())
            {
                // Only values that differ are written, so no change command is recorded for a
                // field that stayed the same. The exact float comparison treats even a tiny
                // difference as a change.
                if (light.AreaLightSize != AreaLightSize)
                    changer.ChangeProperty(light, nameof(light.AreaLightSize), AreaLightSize);
                if (light.AreaLightWidth != AreaLightWidth)
                    changer.ChangeProperty(light, nameof(light.AreaLightWidth), AreaLightWidth);
                if (light.AreaLightLength != AreaLightLength)
                    changer.ChangeProperty(light, nameof(light.AreaLightLength), AreaLightLength);
                if (light.AreaLightLengthCylinder != AreaLightLengthCylinder)
                    changer.ChangeProperty(light, nameof(light.AreaLightLengthCylinder), AreaLightLengthCylinder);
                if (light.AreaLightRadiusCylinder != AreaLightRadiusCylinder)
                    changer.ChangeProperty(light, nameof(light.AreaLightRadiusCylinder), AreaLightRadiusCylinder);
                if (light.PositionalIntensity != PositionalIntensity)
                    changer.ChangeProperty(light, nameof(light.PositionalIntensity), PositionalIntensity);
                // Aim and position are written inside the same composite, after the area and
                // intensity values.
                WriteToAimable(light, positionChanger, changer);
            }
        }

        internal void LookAt(Float3 eye, Float3 focus, Float3 up)
        {
            Matrix34 matrix = Matrix34.LookAt(eye, focus, up);
            // The translation is taken from the focus point and not the eye; the look-at matrix
            // supplies the orientation.
            FromMatrices(Matrix34.Translation(focus), matrix);
        }
    }
}
