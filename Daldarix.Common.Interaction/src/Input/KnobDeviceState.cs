/*
 * Stores a knob's position and orientation as two Float3 values that SharpDXInputKnobAdapter fills
 * from the raw axes and exposes through IKnobDeviceState.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.Input
{
    public class KnobDeviceState : IKnobDeviceState
    {
        #region Fields

        Float3 translation;
        Float3 rotation;

        #endregion


        #region Public Properties

        public Float3 Translation
        {
            get { return translation; }
            set { translation = value; }
        }

        public Float3 Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        #endregion


        #region Public Methods

        public override string ToString()
        {
            // Uses Float3's own ToString for both values, separated by two spaces.
            return "KnobDeviceState: Translation=" + translation + "  Rotation=" + rotation;
        }
        #endregion
    }
}
