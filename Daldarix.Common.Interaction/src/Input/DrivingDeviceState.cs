/*
 * Holds one snapshot of driving controls as a mutable object that input adapters overwrite in
 * place and consumers read through IDrivingDeviceState. Throttle, Steering and Brake are floats
 * whose range depends on the adapter that writes them. The remaining members are on/off flags for
 * the handbrake, the menu buttons, and next/previous navigation of model sets, cameras, scenes and
 * environments. Adapters keep a single instance and return it from DeviceState, so readers see
 * each Update's values without a new object being created.
 */
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.Input
{
    public class DrivingDeviceState : IDrivingDeviceState
    {
        #region Fields

        float _throttle;
        float _steering;
        float _brake;
        bool _handBrake;

        bool _select;
        bool _start;
        bool _record;
        bool _nextModelSet;
        bool _prevModelSet;
        bool _nextCamera;
        bool _prevCamera;
        bool _nextScene;
        bool _prevScene;
        bool _nextEnv;
        bool _prevEnv;

        #endregion


        #region Public Properties

        public float Throttle
        { get { return _throttle; } set { _throttle = value; } }

        public float Steering
        { get { return _steering; } set { _steering = value; } }

        public float Brake
        { get { return _brake; } set { _brake = value; } }

        public bool HandBrake
        { get { return _handBrake; } set { _handBrake = value; } }


        public bool Select
        { get { return _select; } set { _select = value; } }

        public bool Start
        { get { return _start; } set { _start = value; } }

        public bool Record
        { get { return _record; } set { _record = value; } }


        public bool NextModelSet
        { get { return _nextModelSet; } set { _nextModelSet = value; } }

        public bool PrevModelSet
        { get { return _prevModelSet; } set { _prevModelSet = value; } }


        public bool NextCamera
        { get { return _nextCamera; } set { _nextCamera = value; } }

        public bool PrevCamera
        { get { return _prevCamera; } set { _prevCamera = value; } }


        public bool NextScene
        { get { return _nextScene; } set { _nextScene = value; } }

        public bool PrevScene
        { get { return _prevScene; } set { _prevScene = value; } }


        public bool PrevEnv
        { get { return _prevEnv; } set { _prevEnv = value; } }

        public bool NextEnv
        { get { return _nextEnv; } set { _nextEnv = value; } }

        #endregion


        #region Public Methods
        /// <summary>
        /// Returns every control to rest: the three analog values to 0 and all twelve flags to
        /// false.
        /// </summary>
        public void Zero()
        {
            _throttle = 0;
            _steering = 0;
            _brake = 0;
            _handBrake = false;

            _select = false ;
            _start = false;
            _record = false ;
            _nextModelSet= false ;
            _prevModelSet  = false;
            _nextCamera = false ;
            _prevCamera = false;
            _nextScene= false ;
            _prevScene  = false;
            _nextEnv  = false;
            _prevEnv = false;
        }

        /// <summary>
        /// Lists the three analog values and appends only the HandBrake, Select, Start and Record
        /// flags that are set; the navigation flags never appear. Example: Throttle 0.5, Steering
        /// -1, with HandBrake and Start set, gives "DrivingDeviceState: Throttle=0.5 Steering=-1
        /// Brake=0 HandBrake Start", with number formatting following the current culture.
        /// </summary>
        public override string ToString()
        {
            var s = "DrivingDeviceState: Throttle=" + _throttle + " Steering=" + _steering + " Brake=" + _brake;
            if (_handBrake) s += " HandBrake";

            if(_select) s += " Select";
            if(_start) s += " Start";
            if(_record) s += " Record";

            return s;
        }
        #endregion
    }
}
