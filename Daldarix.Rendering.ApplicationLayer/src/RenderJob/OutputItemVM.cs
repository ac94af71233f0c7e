/*
 * Presents one render output file in the UI. It mirrors an output data model, builds a 200-pixel
 * thumbnail for it and, for playable videos, creates a VideoPlayerVm. UpdateData chooses the
 * thumbnail source from the checksum state and the file extension. It runs at construction and
 * again whenever the data model reports a new FileInfo or checksum state. Data model notifications
 * are moved to the application dispatcher before any view property is raised.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.FFmpeg;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Presentation.BasicControls;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;

namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
  public class OutputItemVm : ViewModels.BaseViewModel
  {
    private readonly IImageManager _imageManager;
    private OutputItemDm _dataModel;
    private readonly List<string> _imageViewerUnSupportedExtensions = new List<string>();
    private ImageSource _itemThumbnail;
    private bool _isSelected;
    private bool _isChecked;
    private VideoPlayerVm _videoPlayer;
    private ICommand _outputItemSelectionCommand;

    /// <summary>
    /// Files with these extensions never get a loaded thumbnail. The match uses the extension
    /// exactly as Path.GetExtension returns it, so it is case-sensitive.
    /// </summary>
    private static List<string> UnsupportedExtensions { get; } = new List<string>
    {
      ".exe", ".html"
    };

    /// <summary>
    /// For these extensions the thumbnail is taken from a frame decoded through FFmpeg instead of
    /// the image manager.
    /// </summary>
    private static List<string> VideoExtensions { get; } = new List<string>
    {
      ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.MP4),
      ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.FLV),
      ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.MKV)
    };

    public OutputItemVm(IImageManager imageManager, IOutputItemDm dataModel)
    {
      _imageManager = imageManager;
      // The data model must be an OutputItemDm. For any other implementation the as-cast yields
      // null and the subscription on the next line throws.
      _dataModel = dataModel as OutputItemDm;
      _dataModel.PropertyChanged += DataModelPropertyChanged;
      UpdateData();
    }

    public OutputItemDm DataModel
    {
      get { return _dataModel; }
      set
      {
        _dataModel = value;
        RaiseThisPropertyChanged(nameof(DataModel));
      }
    }

    public string Name => DataModel.Name;
    public ImageSource CachedImageSource { get; set; } = null;

    public ImageSource ItemThumbnail
    {
      get { return _itemThumbnail; }
      set
      {
        _itemThumbnail = value;
        RaiseThisPropertyChanged(nameof(ItemThumbnail));
      }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        if (value == _isSelected)
          return;

        _isSelected = value;
        RaiseThisPropertyChanged(nameof(IsSelected));
      }
    }

    public bool IsChecked
    {
      get { return _isChecked; }
      set
      {
        if (value == _isChecked) return;

        _isChecked = value;
        RaiseThisPropertyChanged(nameof(IsChecked));
      }
    }

    public VideoPlayerVm VideoPlayerVm
    {
      get { return _videoPlayer; }
      set
      {
        _videoPlayer = value;
        RaiseThisPropertyChanged(nameof(VideoPlayerVm));
      }
    }


    public bool IsChecksumValid
    {
      get { return DataModel.IsChecksumValid; }
    }

    /// <summary>
    /// A null path counts as supported here; File.Exists in UpdateData then keeps it from loading.
    /// </summary>
    public bool IsExtensionSupported => DataModel.Path == null || !UnsupportedExtensions.Contains(Path.GetExtension(
                                                                                                  DataModel.Path));
    /// <summary>
    /// The extension is lowercased first, so "clip.MP4" still counts as video.
    /// </summary>
    public bool IsVideoExtension => DataModel.Path != null &&
                                    VideoExtensions.Contains(Path.GetExtension(DataModel.Path)?.ToLowerInvariant());

    /// <summary>
    /// Filled lazily on first read with FLV, MKV, .exe and .html, then reused. Among the video
    /// formats, only MP4 is left viewer-supported.
    /// </summary>
    private List<string> ImageViewerUnSupportedExtensions
    {
      get
      {
        if (!_imageViewerUnSupportedExtensions.Any())
        {
          _imageViewerUnSupportedExtensions.Add(ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.FLV));
          _imageViewerUnSupportedExtensions.Add(ImageOutputFormatsExtensions.GetAnimExtension(AnimationOutputFormats.MKV));
          _imageViewerUnSupportedExtensions.AddRange(UnsupportedExtensions);
        }
        return _imageViewerUnSupportedExtensions;
      }
    }

    public bool IsImageViewerSupported => DataModel.Path !=null && !ImageViewerUnSupportedExtensions.Contains(Path.GetExtension(DataModel.Path));
    #region Private Methods

    private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // PropertyChanged may arrive off the UI thread. In that case the handler re-queues itself on
      // the dispatcher with the same arguments and returns, so the switch below only runs on the
      // UI thread.
      if (!Application.Current.Dispatcher.CheckAccess())
      {
        Application.Current.Dispatcher.BeginInvoke(new PropertyChangedEventHandler(DataModelPropertyChanged),
                                                   sender,
                                                   e);
        return;
      }
      // Only file and checksum changes rebuild the thumbnail; all other property names are
      // ignored.
      switch (e.PropertyName)
      {
        case nameof(IOutputItemDm.FileInfo):
          UpdateData();
          RaisePropertyChanged(nameof(Name));
          break;

        case nameof(IOutputItemDm.IsChecksumValid):
          UpdateData();
          RaisePropertyChanged(nameof(IsChecksumValid));
          break;
      }
    }

    private void UpdateData()
    {
      // An output whose checksum does not match gets a plain placeholder made from a default
      // Color4F and resized to 200, instead of the file contents.
      if (!IsChecksumValid)
      {
        var image = _imageManager.CreateImageFromColor(new Common.Base.Types.Color4F());
        ItemThumbnail = _imageManager.DoResize(image, new DummyProgressState(), 200, out _);
        return;
      }

      if (IsVideoExtension)
      {
        var ffmpeg = new FFmpegMethods();
        var info = new FFmpegMethods.VideoInfostrct();
        byte[] pixelValues;
        // pixelValues stays null when no frame was read, which leaves the previous thumbnail in
        // place.
        ffmpeg.GetVideoInformation(DataModel.Path, ref info, out pixelValues);
        if (pixelValues != null)
        {
          // The buffer is read as 32-bit BGRA, so each row is Width * 4 bytes; for example, a
          // 1920-pixel-wide frame has a stride of 7680.
          ItemThumbnail = BitmapSource.Create(info.Width,
                                              info.Height,
                                              96,
                                              96,
                                              PixelFormats.Bgra32,
                                              null,
                                              pixelValues,
                                              info.Width * 4);
        }

        // Only viewer-supported formats get a player; FLV and MKV keep just the thumbnail.
        if (IsImageViewerSupported)
          VideoPlayerVm = new VideoPlayerVm(DataModel.Path);
        return;
      }

      if (File.Exists(DataModel.Path) && IsExtensionSupported)
      {
        ItemThumbnail = _imageManager.LoadBitmapSourceThumbnail(DataModel.Path, new DummyProgressState(), 200, out _);
      }
    }

    /// <summary>
    /// Only the data model stores the path, so the path-based properties here read the new location
    /// on their next access.
    /// </summary>
    public void RelocateFile(string newFilePath)
    {
      _dataModel.RelocateFile(newFilePath);
    }

    #endregion

    #region ICommands

    /// <summary>
    /// Created once, on first access. The parameter must be an IList; every other OutputItemVm in
    /// it takes this item's IsChecked value. Any other parameter is ignored.
    /// </summary>
    public ICommand OutputItemSelectionCommand =>
      _outputItemSelectionCommand ?? (_outputItemSelectionCommand = new RelayCommand(obj =>
      {
        if (!(obj is System.Collections.IList list))
          return;

        foreach (var item in list)
        {
          var outputItemVm = item as OutputItemVm;
          if (outputItemVm != null && !ReferenceEquals(this, outputItemVm))
            outputItemVm.IsChecked = IsChecked;
        }
      }));
    #endregion
  }
}
