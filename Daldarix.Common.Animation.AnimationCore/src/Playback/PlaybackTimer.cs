/*
 * Keeps a playback time inside [MinTime, MaxTime] and moves it forward from an outside frame loop.
 * A caller sets the extents, calls Play, and then passes each frame's elapsed time to Update,
 * which scales it by Speed, wraps or stops at the ends, and stores the result through the
 * CurrentTime setter. Every time change, including a wrap, a clamp or Reset, ends in the
 * OnTimeChanged hook, while Play and Stop end in OnPlay and OnStop. Properties announce a change
 * only when the value really differs.
 */
namespace Daldarix.Common.Animation.AnimationCore.Playback
{
    using System;
    using System.Reflection;

    using Daldarix.Common.Base.General;
    using Daldarix.Common.Interfaces.Playback;

    /// <summary>
    /// A clock over [MinTime, MaxTime]: Update advances the current time by the frame time times
    /// Speed while playing, wrapping when looping and stopping at the end otherwise. Subclasses
    /// drive Update and react to OnPlay, OnStop and OnTimeChanged.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public abstract class PlaybackTimer : BindableObject, IPlaybackTimer
    {
        #region Member Variables

        private readonly Guid guid;
        private float currentTime;
        private float minTime;
        private float maxTime;
        /// <summary>
        /// Starts at 1, so a new timer plays at the rate of the frame times it is given. A negative
        /// value makes Update move backwards, and it then wraps or stops at MinTime.
        /// </summary>
        private float speed = 1f;
        private bool isPlaying;
        private bool isLooping;

        #endregion

        #region Construction

        protected PlaybackTimer(Guid guid)
        {
            this.guid = guid;
        }

        #endregion

        #region Public Properties

        public Guid Guid
        {
            get { return this.guid; }
        }

        public float MinTime
        {
            get { return this.minTime; }
        }

        public float MaxTime
        {
            get { return this.maxTime; }
        }

        public bool IsLoopable
        {
            get { return true; }
        }

        public bool IsLooping
        {
            get { return this.isLooping; }

            set
            {
                if (this.isLooping == value)
                    return;

                this.isLooping = value;
                this.RaiseThisPropertyChanged();
            }
        }

        public float Speed
        {
            get { return this.speed; }

            set
            {
                if (this.speed == value)
                    return;

                this.speed = value;
                this.RaiseThisPropertyChanged();
            }
        }

        public bool IsPlaying
        {
            get { return this.isPlaying; }

            private set
            {
                if (this.isPlaying == value)
                    return;

                this.isPlaying = value;
                this.RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Setting the time clamps it into [MinTime, MaxTime] and poses through OnTimeChanged, also
        /// when the time stays the same.
        /// </summary>
        public float CurrentTime
        {
            get { return this.currentTime; }

            set
            {
                // Clamps with Min and then Max, so inverted extents (MinTime above MaxTime) put
                // every value on MinTime: with 5 and 2, a value of 3 gives 5.
                float time = Math.Max(this.minTime, Math.Min(this.maxTime, value));
                if (this.currentTime != time)
                {
                    this.currentTime = time;
                    this.RaiseThisPropertyChanged();
                }

                this.OnTimeChanged();
            }
        }

        #endregion

        #region Public Methods

        public void SetTimeExtents(float newMinTime, float newMaxTime)
        {
            if (this.minTime != newMinTime)
            {
                this.minTime = newMinTime;
                this.RaisePropertyChanged("MinTime");
            }
            if (this.maxTime != newMaxTime)
            {
                this.maxTime = newMaxTime;
                this.RaisePropertyChanged("MaxTime");
            }

            // Only a time that falls outside the new range is set again, which clamps it and calls
            // OnTimeChanged; a time still inside causes no OnTimeChanged. The extents are taken as
            // given, without a check that the minimum lies below the maximum.
            if (this.currentTime < this.minTime || this.currentTime > this.maxTime)
                this.CurrentTime = this.currentTime;
        }

        public void Play()
        {
            if (this.IsPlaying)
                return;

            // IsPlaying is set before OnPlay, so the hook already sees the timer as playing. The
            // early return above keeps a second Play from calling OnPlay twice.
            this.IsPlaying = true;
            this.OnPlay();
        }

        public void Stop()
        {
            if (!this.IsPlaying)
                return;

            this.IsPlaying = false;
            this.OnStop();
        }

        /// <summary>
        /// Halts playback and keeps the current time.
        /// </summary>
        public void Pause()
        {
            this.Stop();
        }

        public void Refresh()
        {
            this.OnTimeChanged();
        }

        public void Initialize()
        {
            this.Reset();
        }

        public void Reset()
        {
            this.CurrentTime = this.minTime;
        }

        public void Update(float frameTime)
        {
            if (!this.IsPlaying)
                return;

            float length = this.maxTime - this.minTime;
            // A negative frameTime or Speed moves the time backwards. A zero Speed keeps the time
            // but still calls OnTimeChanged through the setter.
            float time = this.currentTime + frameTime * this.speed;

            if (time > this.maxTime || time < this.minTime)
            {
                // The check length > 0 is needed because x % 0 is NaN for floats, so an empty
                // range stops instead of wrapping.
                if (this.isLooping && this.IsLoopable && length > 0)
                {
                    // Wraps into [MinTime, MaxTime) over any number of laps, and the second modulo
                    // turns a negative remainder positive. With 0..10, 12 gives 2, 35 gives 5, and
                    // -3 gives (-3 + 10) % 10 = 7.
                    time = this.minTime + (((time - this.minTime) % length) + length) % length;
                }
                else
                {
                    // Setting the overshooting time lets the setter clamp it onto the end that was
                    // reached, so OnTimeChanged shows that last frame before Stop calls OnStop.
                    this.CurrentTime = time;
                    this.Stop();
                    return;
                }
            }

            this.CurrentTime = time;
        }

        #endregion

        #region Non-Public Methods

        protected virtual void OnPlay()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnTimeChanged()
        {
        }

        #endregion
    }
}
