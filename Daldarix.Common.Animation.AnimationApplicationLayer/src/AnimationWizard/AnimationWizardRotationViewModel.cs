/*
 * Keeps the wizard's rotation angle in degrees and its counter-clockwise flag in step, and raises
 * change notification for each.
 */
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels.AnimationWizard
{
    public class AnimationWizardRotationViewModel : BindableObject
    {
        private float _totalRotation = 360f;
        private bool _isCounterClockwise = true;

        const float EPSILON = 0.01f;
        
        public float TotalRotation
        {
            get { return _totalRotation; }
            set
            {
                // Changes smaller than EPSILON are ignored. Otherwise a positive angle marks
                // counter-clockwise, and zero or a negative angle marks clockwise.
                if (System.Math.Abs(_totalRotation - value) < EPSILON) { return; }
                _totalRotation = value;
                IsCounterClockwise = _totalRotation > 0;
                RaiseThisPropertyChanged(nameof(TotalRotation));
            }
        }

        public bool IsCounterClockwise
        {
            get { return _isCounterClockwise; }
            set
            {
                if (_isCounterClockwise == value) { return; }
                _isCounterClockwise = value;
                // Setting the flag false at 360 flips the angle to -360. That setter then finds
                // the flag already false, so the two setters stop.
                if ((_isCounterClockwise && TotalRotation < 0) ||
                    (!_isCounterClockwise && TotalRotation > 0))
                {
                    TotalRotation *= -1;
                }

                RaiseThisPropertyChanged(nameof(IsCounterClockwise));
            }
        }

    }
}
