/*
 * Holds the state of a camera-matching panel: four arrays of reference points, some display
 * toggles, the vanishing-point setup and commands to confirm, cancel or reset. Most toggles and
 * the vanishing-point choices are read from and written to IUserSettings, so they persist beyond
 * this object. Visible, ShowGrid, the point arrays, VanishingPoints and Undefined live only here.
 * CameraMode does not store anything itself: it reads and writes the manipulation mode of the
 * toolbar of whichever viewport is visible at the moment of access. OkCommand raises OkPressed and
 * then hides the panel, while Reset and Shutdown restore the default points.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class MatchCameraViewModel : BaseViewModel
    {
        #region Data

        private readonly IUserSettings _userSettings;
        private readonly ICurrentViewportContextProvider _currentViewportContextProvider;
        private bool _visible;
        private bool _showGrid;

        /// <summary>
        /// Each instance starts from its own copy of the static defaults, so edits to these arrays
        /// never change the defaults used by later resets or other instances.
        /// </summary>
        private Point[] _startPointsFirstLine = (Point[]) DefaultStartPointsFirstLine.Clone();
        private Point[] _startPointsSecondLine = (Point[]) DefaultStartPointsSecondLine.Clone();
        private Point[] _endPointsFirstLine = (Point[]) DefaultEndPointsFirstLine.Clone();
        private Point[] _endPointsSecondLine = (Point[]) DefaultEndPointsSecondLine.Clone();

        /// <summary>
        /// Starts as null and is only filled by whoever assigns VanishingPoints; entries are
        /// nullable, so individual points may be absent.
        /// </summary>
        private Point?[] _vanishingPoints;
        private bool _undefined;

        private ICommand _resetCommand;
        private ICommand _okCommand;
        private ICommand _cancelCommand;

        #endregion

        #region Constructor

        public MatchCameraViewModel(IUserSettings userSettings, ICurrentViewportContextProvider currentViewportContextProvider)
        {
            _userSettings = userSettings;
            _currentViewportContextProvider = currentViewportContextProvider;
        }

        /// <summary>
        /// Only the four point arrays are restored, each raising its own notification; visibility,
        /// toggles and stored settings are left as they are.
        /// </summary>
        public void Shutdown()
        {
            Reset();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raised by OkCommand before the panel is hidden.
        /// </summary>
        public event EventHandler OkPressed;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaiseThisPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Defaults to true when there are no settings. Without settings the setter returns before
        /// notifying, unlike NumVanishingPoints and the axis setters, which notify regardless.
        /// </summary>
        public bool LockRotation
        {
            get { return _userSettings?.LockRotation ?? true; }
            set
            {
                if (_userSettings == null) return;
                _userSettings.LockRotation = value;
                RaiseThisPropertyChanged("LockRotation");
            }
        }

        public bool ShowGrid
        {
            get { return _showGrid; }
            set
            {
                _showGrid = value;
                RaiseThisPropertyChanged("ShowGrid");
            }
        }

        public bool ShowHorizon
        {
            get { return _userSettings?.ShowHorizon ?? false; }
            set
            {
                if (_userSettings == null) return;
                _userSettings.ShowHorizon = value;
                RaiseThisPropertyChanged("ShowHorizon");
            }
        }

        public bool ShowDashedLineExtensions
        {
            get { return _userSettings?.ShowDashedLineExtensions ?? false; }
            set
            {
                if (_userSettings == null) return;
                _userSettings.ShowDashedLineExtensions = value;
                RaiseThisPropertyChanged("ShowDashedLineExtensions");
            }
        }

        public bool ShowVanishingPoints
        {
            get { return _userSettings?.ShowVanishingPoints ?? false; }
            set
            {
                if (_userSettings == null) return;
                _userSettings.ShowVanishingPoints = value;
                RaiseThisPropertyChanged("ShowVanishingPoints");
            }
        }

        public NumberOfVanishingPoints NumVanishingPoints
        {
            get
            {
                // Without settings this yields the enum's zero value.
                return _userSettings?.NumVanishingPoints ?? default(NumberOfVanishingPoints);
            }
            set
            {
                if (_userSettings != null)
                {
                    _userSettings.NumVanishingPoints = value;
                }
                RaiseThisPropertyChanged("NumVanishingPoints");
            }
        }

        public VehicleBuilderOrientation FirstVanishingPointAxis
        {
            // The fallbacks differ per axis: Nx for the first and Nz for the second.
            get { return _userSettings?.FirstVanishingPointAxis ?? VehicleBuilderOrientation.Nx; }
            set
            {
                if (_userSettings != null)
                {
                    _userSettings.FirstVanishingPointAxis = value;
                }
                RaiseThisPropertyChanged("FirstVanishingPointAxis");
            }
        }

        public VehicleBuilderOrientation SecondVanishingPointAxis
        {
            get { return _userSettings?.SecondVanishingPointAxis ?? VehicleBuilderOrientation.Nz; }
            set
            {
                if (_userSettings != null)
                {
                    _userSettings.SecondVanishingPointAxis = value;
                }
                RaiseThisPropertyChanged("SecondVanishingPointAxis");
            }
        }

        /// <summary>
        /// The setters keep the caller's array without copying, and they notify only when the array
        /// is replaced, so changing an element in place raises no notification.
        /// </summary>
        public Point[] StartPointsFirstLine
        {
            get { return _startPointsFirstLine; }
            set
            {
                _startPointsFirstLine = value;
                RaiseThisPropertyChanged("StartPointsFirstLine");
            }
        }

        public Point[] StartPointsSecondLine
        {
            get { return _startPointsSecondLine; }
            set
            {
                _startPointsSecondLine = value;
                RaiseThisPropertyChanged("StartPointsSecondLine");
            }
        }

        public Point[] EndPointsFirstLine
        {
            get { return _endPointsFirstLine; }
            set
            {
                _endPointsFirstLine = value;
                RaiseThisPropertyChanged("EndPointsFirstLine");
            }
        }

        public Point[] EndPointsSecondLine
        {
            get { return _endPointsSecondLine; }
            set
            {
                _endPointsSecondLine = value;
                RaiseThisPropertyChanged("EndPointsSecondLine");
            }
        }

        public Point?[] VanishingPoints
        {
            get { return _vanishingPoints; }
            set
            {
                _vanishingPoints = value;
                RaiseThisPropertyChanged("VanishingPoints");
            }
        }

        public bool Undefined
        {
            get { return _undefined; }
            set
            {
                _undefined = value;
                RaiseThisPropertyChanged("Undefined");
            }
        }

        /// <summary>
        /// Only ShiftCamera, PolarCamera and ZoomCamera are accepted; any other mode, None
        /// included, returns false.
        /// </summary>
        private static bool IsSupportedCameraMode(ManipulateModes mode)
        {
            switch (mode)
            {
                case ManipulateModes.ShiftCamera:
                case ManipulateModes.PolarCamera:
                case ManipulateModes.ZoomCamera:
                    return true;
            }
            return false;
        }

        public ManipulateModes CameraMode
        {
            // This reports None both when no visible viewport or toolbar can be found and when the
            // toolbar is in a mode outside the three camera modes.
            get
            {
                IToolbarViewModel toolbarViewModel = ToolbarViewModel;
                if (toolbarViewModel == null)
                    return ManipulateModes.None;
                ManipulateModes mode = toolbarViewModel.ManipulationMode;
                return IsSupportedCameraMode(mode) ? mode : ManipulateModes.None;
            }
            // An unsupported value is written to the toolbar as None. When no toolbar is
            // reachable, the setter returns without notifying.
            set
            {
                IToolbarViewModel toolbarViewModel = ToolbarViewModel;
                if (toolbarViewModel == null)
                    return;
                toolbarViewModel.ManipulationMode = IsSupportedCameraMode(value) ?
                    value : ManipulateModes.None;
                RaiseThisPropertyChanged("CameraMode");
            }
        }

        public ICommand ResetCommand
        {
            get
            {
                // Each command is built on first access and then cached, so bindings keep getting
                // the same instance; the command parameter is ignored.
                return _resetCommand ?? (_resetCommand = new RelayCommand(param =>
                {
                    Reset();
                }));
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return _okCommand ?? (_okCommand = new RelayCommand(param =>
                {
                    // The event fires while Visible is still true, so handlers read the points and
                    // settings as the user left them.
                    OkPressed?.Invoke(this, EventArgs.Empty);
                    Visible = false;
                }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(param =>
                {
                    Visible = false;
                }));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each assignment uses a fresh clone, so arrays handed out before a reset are never shared
        /// with the new state or the defaults.
        /// </summary>
        private void Reset()
        {
            StartPointsFirstLine = (Point[])DefaultStartPointsFirstLine.Clone();
            StartPointsSecondLine = (Point[])DefaultStartPointsSecondLine.Clone();
            EndPointsFirstLine = (Point[])DefaultEndPointsFirstLine.Clone();
            EndPointsSecondLine = (Point[])DefaultEndPointsSecondLine.Clone();
        }

        #endregion

        #region Private properties

        /// <summary>
        /// This is resolved again on every access, from the visible viewport context to its
        /// IViewportViewModel to that model's ToolbarViewModel. A null at any step yields null, so
        /// callers must handle a missing toolbar.
        /// </summary>
        private IToolbarViewModel ToolbarViewModel
        {
            get
            {
                var viewportContext = _currentViewportContextProvider.FindVisibleViewportViewContext();
                var viewportViewModel = viewportContext?.Get<IViewportViewModel>();
                return viewportViewModel?.ToolbarViewModel;
            }
        }

        #endregion

        #region Static properties

        /// <summary>
        /// All four default arrays hold three points, with coordinates in steps of 0.125 between
        /// 0.125 and 0.875. The same index in a start array and its matching end array gives the
        /// two ends of one line: for example, index 0 of the first-line arrays runs from (0.125,
        /// 0.375) to (0.625, 0.125).
        /// </summary>
        private static Point[] DefaultStartPointsFirstLine { get; } = new []
        {
            new Point(0.125, 0.375),
            new Point(0.375, 0.125),
            new Point(0.125, 0.125)
        };
        private static Point[] DefaultEndPointsFirstLine { get; } = new []
        {
            new Point(0.625, 0.125),
            new Point(0.875, 0.375),
            new Point(0.375, 0.625)
        };
        private static Point[] DefaultStartPointsSecondLine { get; } = new []
        {
            new Point(0.375, 0.875),
            new Point(0.375, 0.375),
            new Point(0.625, 0.625)
        };
        private static Point[] DefaultEndPointsSecondLine { get; } = new []
        {
            new Point(0.625, 0.375),
            new Point(0.625, 0.875),
            new Point(0.875, 0.125)
        };

        #endregion
    }
}
