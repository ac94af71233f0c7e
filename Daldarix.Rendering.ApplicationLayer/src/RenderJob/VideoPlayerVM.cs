/*
 * Plays a video file through a WPF MediaPlayer and exposes the current frame as a bitmap, raising
 * FrameReady after each new frame. While IsPlaying is true, a background-priority timer renders a
 * frame every 10 ms. While paused, each MediaPlayer change, such as a new position set through
 * Seek, renders a single frame instead. No frame is rendered until MediaOpened has fired.
 */
using Daldarix.Common.Base.Maths;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
  public class VideoPlayerVm
  {
    private readonly DispatcherTimer _frameUpdater;
    private readonly MediaPlayer _mediaPlayer;
    private bool _mediaLoaded;
    private bool _isPlaying;

    public event EventHandler FrameReady;

    /// <summary>
    /// The default scale of 1 gives 96 pixels per inch for the frame bitmaps.
    /// </summary>
    public DpiScale Dpi { get; set; } = new DpiScale(1, 1);

    public VideoPlayerVm(string mediaPath)
    {
      _frameUpdater = new DispatcherTimer(DispatcherPriority.Background)
      {
        Interval = TimeSpan.FromMilliseconds(10)
      };

      _mediaPlayer = new MediaPlayer
      {
        ScrubbingEnabled = true
      };

      _frameUpdater.Tick += (s, e) => UpdateFrame();
      _mediaPlayer.MediaOpened += (s, e) =>
      {
        _mediaLoaded = true;
      };
      _mediaPlayer.Changed += (s,e)=>
      {
        if (IsPlaying)
          return;
        UpdateFrame();
      };
      _mediaPlayer.Open(new Uri(mediaPath));
    }

    public double Duration
    {
      get
      {
        // Reports 0 until the media's natural duration is known.
        if (!_mediaPlayer.NaturalDuration.HasTimeSpan)
          return 0;
        return _mediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
      }
    }

    public double Seek
    {
      get => _mediaPlayer.Position.TotalSeconds;
      set
      {
        // A position within 0.001 s of the current one is ignored, so setting the same position
        // again does not re-seek the player.
        if(MathHelpers.IsWithinEpsilon(_mediaPlayer.Position.TotalSeconds, value, .001))
          return;
        _mediaPlayer.Position = TimeSpan.FromSeconds(value);
      }
    }

    public BitmapSource CurrentFrame { get; private set; }

    public bool IsPlaying
    {
      get { return _isPlaying; }
      set
      {
        if (_isPlaying == value)
          return;
        _isPlaying = value;

        if (_isPlaying)
        {
          Play();
        }
        else
        {
         Pause();
        }
      }
    }

    private void Play()
    {
      // Starting at the end rewinds first: a 12.5 s clip paused at 12.5 s restarts at 0. The
      // comparison is exact.
      if (Seek == Duration)
        Seek = 0;
      _frameUpdater.Start();
      _mediaPlayer.Play();
    }

    private void Pause()
    {
      _frameUpdater.Stop();
      _mediaPlayer.Pause();
    }

    private void UpdateFrame()
    {
      if (!_mediaLoaded)
        return;

      // Each frame is rendered into a new bitmap at the video's natural size, so an earlier
      // CurrentFrame is never redrawn in place.
      var visual = new DrawingVisual();
      var renderTargetBitmap = new RenderTargetBitmap(_mediaPlayer.NaturalVideoWidth,
                                                      _mediaPlayer.NaturalVideoHeight, Dpi.PixelsPerInchX,
                                                      Dpi.PixelsPerInchY,
                                                      PixelFormats.Default);
      using (var dc = visual.RenderOpen())
      {
        dc.DrawVideo(_mediaPlayer,
                     new Rect(0, 0, _mediaPlayer.NaturalVideoWidth, _mediaPlayer.NaturalVideoHeight));
      }
      renderTargetBitmap.Render(visual);
      CurrentFrame = renderTargetBitmap;
      FrameReady?.Invoke(this, EventArgs.Empty);
    }
  }
}
