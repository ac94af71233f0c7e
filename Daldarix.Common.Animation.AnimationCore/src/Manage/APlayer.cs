/*
 * Runs a subclass's Update on a background-priority dispatcher timer every 10 ms, passing the
 * seconds since the previous tick. Stop halts the timer, forgets the last tick time and raises
 * OnStopped.
 */
namespace Daldarix.Common.Animation.AnimationCore.Manage;

using System.Windows.Threading;
using System;
using Daldarix.Common.Base.General;

public abstract class APlayer : BindableObject
{
    /// <summary>
    /// Caps one step in seconds, so a 250 ms gap between ticks gives Update 0.1, not 0.25.
    /// </summary>
    private const double MAX_UPDATE_TIME = 0.1f;

    private readonly DispatcherTimer timer;

    private DateTime? previousUpdateTime;

    private bool isPlaying;
    public bool IsPlaying
    {
        get { return this.isPlaying; }
        set { this.isPlaying = value; this.RaiseThisPropertyChanged(nameof(this.IsPlaying)); }
    }

    protected APlayer()
    {
        this.timer = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = new TimeSpan(0, 0, 0, 0, 10)
        };

        this.timer.Tick += this.TimerTick;
    }

    public void Play()
    {
        this.timer.Start();
        this.IsPlaying = true;
    }

    public void Stop()
    {
        // Clearing this makes the first tick after the next Play pass 0 instead of the whole
        // stopped time.
        this.previousUpdateTime = null;
        this.timer.Stop();
        this.IsPlaying = false;
        InvokeStop();
    }

    private void TimerTick(object sender, EventArgs e)
    {
        var now = DateTime.Now;

        double dt = 0.0;
        if (this.previousUpdateTime.HasValue)
        {
            dt = Math.Min(MAX_UPDATE_TIME, now.Subtract(this.previousUpdateTime.Value).TotalSeconds);
        }

        this.previousUpdateTime = now;
        this.Update((float)dt);
    }

    protected void InvokeStop()
    {
        OnStopped?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs> OnStopped;

    /// <summary>
    /// Receives seconds since the last tick: 0 on the first tick after a stop, and never more than
    /// 0.1.
    /// </summary>
    public abstract void Update(float frameTime);
}
