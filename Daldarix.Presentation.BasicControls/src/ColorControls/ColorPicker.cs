/*
 * Keeps one WPF Color in sync with three editable views of it: RGB bytes, HSV doubles and CMYK
 * doubles. It also derives gradient endpoint colors for each channel's slider. Changes to Color go
 * through OnColorChanged, which writes the other models. Edits to a channel go through
 * OnRGBChanged, OnHsvChanged or OnCmykChanged, which rebuild Color. The SourceOfColorChange
 * property records which side started a change, so the nested callbacks that each write triggers
 * neither undo the user's input nor loop. Recent colors and swatch palettes live in a shared state
 * manager, resolved lazily from a context reached through WindowBaseContext or
 * FloatingWindowContext. An eyedropper mode captures the mouse, samples the screen pixel under the
 * cursor and moves a small color chip window along with the pointer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.Win32;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using MessageBoxImage = System.Windows.MessageBoxImage;
using QueryContinueDragEventArgs = System.Windows.QueryContinueDragEventArgs;
using WindowBase = Daldarix.Presentation.BasicControls.WindowBase;
using Point = System.Windows.Point;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    /// <summary>
    /// Each template part is looked up by name in AssociateParts. Every lookup is optional: a part
    /// that is missing, or is of another type, simply gets no handler.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TemplatePart(Name = PART_EYEDROPPER_NAME, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = PART_RECENTITEMCONTROL_NAME, Type = typeof(ItemsControl))]
    [TemplatePart(Name = PART_SWATCHITEMCONTROL_NAME, Type = typeof(ItemsControl))]
    [TemplatePart(Name = PART_NEWCOLORBUTTON_NAME, Type = typeof(Button))]
    [TemplatePart(Name = PART_COLORBUTTONSTYLE_NAME, Type = typeof(Style))]
    [TemplatePart(Name = PART_ORIGINALCOLORBUTTON_NAME, Type = typeof(Button))]
    public class ColorPicker : UserControl
    {
        /// <summary>
        /// These strings must match the x:Name values in the control template, because
        /// AssociateParts finds the parts with Template.FindName.
        /// </summary>
        private const string PART_EYEDROPPER_NAME = "PART_colorEyeDropper";
        private const string PART_ORIGINALCOLORBUTTON_NAME = "PART_OriginalColorButton";
        private const string PART_NEWCOLORBUTTON_NAME = "PART_NewColorButton";
        private const string PART_COLORBUTTONSTYLE_NAME = "ColorPickerNewOldColorButtonStyle";
        private const string PART_RECENTITEMCONTROL_NAME = "PART_RecentItemsControl";
        private const string PART_SWATCHITEMCONTROL_NAME = "PART_SwatchItemsControl";


        /// <summary>
        /// Comes from the template through an "as Image" cast, so it stays null when the eyedropper
        /// part is absent or is not an Image. Its left-button press starts the eyedropper.
        /// </summary>
        private FrameworkElement _colorEyeDropperImage;
        /// <summary>
        /// Built on first use by GetDragCursor and reused after that.
        /// </summary>
        private System.Windows.Input.Cursor _eyedropperCursor;

        /// <summary>
        /// Backing field for ColorPickerVM. Once it is non-null it is never replaced, even if the
        /// window or viewport context changes later.
        /// </summary>
        private ColorPickerControlSharedStateManager _colorPickerVM;


        /// <summary>
        /// Each command is created on first read of its property and cached, so every binding that
        /// reads the property receives the same instance.
        /// </summary>
        private ICommand _revertToOriginalColorCommand;
        private ICommand _setOriginalColorToCurrentColorCommand;
        private ICommand _useRecentColorsCommand;
        private ICommand _addToRecentColorsCommand;
        private ICommand _resetRecentColorsCommand;
        private ICommand _exportSwatchPaletteCommand;
        private ICommand _importSwatchPaletteCommand;
        private ICommand _searchSwatchPaletteCommand;

        /// <summary>
        /// Resolves the shared manager from the bound contexts. A viewport view model in
        /// WindowBaseContext supplies its context directly. Otherwise a main window view model is
        /// taken from WindowBaseContext, or failing that from FloatingWindowContext, and its
        /// current viewport's context is used. Callers must handle null, because the getter returns
        /// null until a context is available.
        /// </summary>
        public ColorPickerControlSharedStateManager ColorPickerVM
        {
            get
            {
                if (_colorPickerVM == null)
                {
                    // Stays null when neither context matches or no viewport is open; the getter
                    // then returns null and tries again on the next access.
                    IContext ctx = null;

                    IViewportViewModel viewportViewModel = WindowBaseContext as IViewportViewModel;
                    if (viewportViewModel != null)
                    {
                        ctx = viewportViewModel.Context;
                    }
                    else
                    {
                        IMainWindowViewModel windowVM = null;
                        IMainWindowViewModel mainWindowViewModel = WindowBaseContext as IMainWindowViewModel;
                        if (mainWindowViewModel != null)
                        {
                            windowVM = mainWindowViewModel;
                        }
                        else
                        {
                            IMainWindowViewModel mainWindowViewModel1 = FloatingWindowContext as IMainWindowViewModel;
                            if (mainWindowViewModel1 != null)
                            {
                                windowVM = mainWindowViewModel1;
                            }
                        }

                        if (windowVM != null)
                        {
                            ctx = windowVM.CurrentViewport?.Context;
                            // Removing the handler before adding it keeps exactly one
                            // subscription, even though this branch runs on every access while the
                            // context is still null. Removing a handler that is not attached does
                            // nothing.
                            windowVM.PropertyChanged -= OnMainWindowViewModelPropertyChanged;
                            windowVM.PropertyChanged += OnMainWindowViewModelPropertyChanged;
                        }
                    }

                    if (ctx == null)
                    {
                        return null;
                    }

                    // All services are pulled from the same context through Get<T>, and only on
                    // the access that actually builds the manager.
                    var paletteDialog = new SwatchPaletteFileDialogCommandHandler(ctx.Get<IFileDialogManager>(),
                        ctx.Get<Common.DataModel.Asset.ISwatchPaletteFileOperator>());
                    var provider = new ColorSwatchPaletteDataProvider(ctx.Get<IUserApplicationDataFolders>());
                    
                    // The manager is built from the palette data provider, the file dialog
                    // handler, user settings and notifications. The result is cached in the field,
                    // so later accesses skip the context lookup entirely.
                    _colorPickerVM = ColorPickerControlSharedStateManager.GetInstance(provider, paletteDialog, ctx.Get<IUserSettings>(),ctx.Get<INotifications>());
                }

                return _colorPickerVM;
            }
        }

        public ColorPicker()
        {
            // A mouse press anywhere in the picker that no child has handled ends up in
            // ColorPicker_MouseDown.
            MouseDown += ColorPicker_MouseDown;
        }

        /// <summary>
        /// Marks the press as handled so it bubbles no further, then moves focus away from whatever
        /// field inside the picker held it.
        /// </summary>
        private void ColorPicker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ClearKeyboardFocus(sender as FrameworkElement);
        }

        /// <summary>
        /// Clears the keyboard focus by directing it to first focusable ancestor containing the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        public static void ClearKeyboardFocus(FrameworkElement element)
        {
            // The search starts at the element's logical parent, not the element itself, and
            // climbs Parent links until it finds a Focusable element or runs out of parents.
            var focusAvailable = (FrameworkElement) element.Parent;
            while (focusAvailable != null && !focusAvailable.Focusable)
            {
                focusAvailable = (FrameworkElement) focusAvailable.Parent;
            }

            // Sets logical focus within the element's focus scope to the found ancestor, or to
            // null when there is none. Keyboard.ClearFocus then removes keyboard focus, so no
            // element inside keeps the caret.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(element), focusAvailable);
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Listens to the main window view model. The picker shuts down when the output viewer
        /// becomes visible or when the current viewport becomes null. In both cases subscribers get
        /// Terminate first, and the swatch palettes are saved afterwards.
        /// </summary>
        private void OnMainWindowViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMainWindowViewModel.OutputViewerVisible))
            {
                var mainW = sender as IMainWindowViewModel;
                if (mainW != null)
                {
                    if (mainW.OutputViewerVisible)
                    {
                        Terminate?.Invoke(this, EventArgs.Empty);
                        // ColorPickerVM may try to resolve the manager again at this point, so the
                        // null-conditional call skips saving when no manager can be built.
                        ColorPickerVM?.SaveSwatchPalettes();
                    }
                }
            }
            else if (e.PropertyName == nameof(IMainWindowViewModel.CurrentViewport))
            {
                var viewModel = sender as IMainWindowViewModel;
                if (viewModel != null && viewModel.CurrentViewport == null)
                {
                    Terminate?.Invoke(this, EventArgs.Empty);
                    ColorPickerVM?.SaveSwatchPalettes();
                }
            }
        }

        /// <summary>
        /// Raised only from OnMainWindowViewModelPropertyChanged, always with EventArgs.Empty and
        /// this picker as the sender.
        /// </summary>
        public event EventHandler<EventArgs> Terminate;

        #region DependancyProperty's

        /// <summary>
        /// The central value. Its default is Transparent, and every change runs OnColorChanged,
        /// which fans the color out to the RGB, HSV and CMYK properties.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Transparent,
                    OnColorChanged));

        /// <summary>
        /// The byte range of 0 to 255 matches Color's own R, G and B channels, so no conversion is
        /// needed in either direction.
        /// </summary>
        public static readonly DependencyProperty RedProperty =
            DependencyProperty.Register("Red", typeof(byte), typeof(ColorPicker),
                new FrameworkPropertyMetadata((byte)0,
                    OnRGBChanged));

        public static readonly DependencyProperty GreenProperty =
            DependencyProperty.Register("Green", typeof(byte), typeof(ColorPicker),
                new FrameworkPropertyMetadata((byte)0,
                    OnRGBChanged));

        public static readonly DependencyProperty BlueProperty =
            DependencyProperty.Register("Blue", typeof(byte), typeof(ColorPicker),
                new FrameworkPropertyMetadata((byte)0,
                    OnRGBChanged));

        /// <summary>
        /// The Min/Max color properties are gradient endpoints for the sliders. Their change
        /// callback is empty; UpdateColorsUsedBySliders recomputes all of them on every color sync.
        /// </summary>
        public static readonly DependencyProperty MinRedColorProperty =
            DependencyProperty.Register("MinRedColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxRedColorProperty =
            DependencyProperty.Register("MaxRedColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MinGreenColorProperty =
            DependencyProperty.Register("MinGreenColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxGreenColorProperty =
            DependencyProperty.Register("MaxGreenColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MinBlueColorProperty =
            DependencyProperty.Register("MinBlueColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxBlueColorProperty =
            DependencyProperty.Register("MaxBlueColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        /// <summary>
        /// The HSV components are doubles kept in the form HsvConverters produces and accepts.
        /// OnHsvChanged turns edits of them back into Color.
        /// </summary>
        public static readonly DependencyProperty HueHsvProperty =
            DependencyProperty.Register("HueHsv", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnHsvChanged));

        public static readonly DependencyProperty SaturationHsvProperty =
            DependencyProperty.Register("SaturationHsv", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnHsvChanged));

        public static readonly DependencyProperty ValueHsvProperty =
            DependencyProperty.Register("ValueHsv", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnHsvChanged));

        public static readonly DependencyProperty MaxHueColorProperty =
            DependencyProperty.Register("MaxHueColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MinSaturationColorProperty =
            DependencyProperty.Register("MinSaturationColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxSaturationColorProperty =
            DependencyProperty.Register("MaxSaturationColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxValueColorProperty =
            DependencyProperty.Register("MaxValueColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Black,
                    OnColorStopsChanged));

        /// <summary>
        /// The CMYK components are doubles. UpdateColorsUsedBySliders treats 0 and 1 as each
        /// channel's two ends.
        /// </summary>
        public static readonly DependencyProperty CyanCmykProperty =
            DependencyProperty.Register("CyanCmyk", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnCmykChanged));

        public static readonly DependencyProperty MagentaCmykProperty =
            DependencyProperty.Register("MagentaCmyk", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnCmykChanged));

        public static readonly DependencyProperty YellowCmykProperty =
            DependencyProperty.Register("YellowCmyk", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnCmykChanged));

        public static readonly DependencyProperty BlackCmykProperty =
            DependencyProperty.Register("BlackCmyk", typeof(double), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0,
                    OnCmykChanged));

        /// <summary>
        /// These defaults (LightCyan, DarkCyan and so on) show only until the first color sync
        /// overwrites them.
        /// </summary>
        public static readonly DependencyProperty MinCyanColorProperty =
            DependencyProperty.Register("MinCyanColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.LightCyan,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxCyanColorProperty =
            DependencyProperty.Register("MaxCyanColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.DarkCyan,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MinMagentaColorProperty =
            DependencyProperty.Register("MinMagentaColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Magenta,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxMagentaColorProperty =
            DependencyProperty.Register("MaxMagentaColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.DarkMagenta,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MinYellowColorProperty =
            DependencyProperty.Register("MinYellowColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.LightYellow,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxYellowColorProperty =
            DependencyProperty.Register("MaxYellowColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.Yellow,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MinBlackColorProperty =
            DependencyProperty.Register("MinBlackColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.LightGray,
                    OnColorStopsChanged));

        public static readonly DependencyProperty MaxBlackColorProperty =
            DependencyProperty.Register("MaxBlackColor", typeof(Color), typeof(ColorPicker),
                new FrameworkPropertyMetadata(Colors.DarkGray,
                    OnColorStopsChanged));

        /// <summary>
        /// Guards the two-way sync. Done means no change is in progress. NewColor, RgbChange,
        /// HsvChange and CmykChange name the side that started the current cascade, and only that
        /// side resets the value to Done.
        /// </summary>
        public static readonly DependencyProperty SourceOfColorChangeProperty =
            DependencyProperty.Register("SourceOfColorChange", typeof(ColorPickerSourceOfColorChange),
                typeof(ColorPicker),
                new FrameworkPropertyMetadata(ColorPickerSourceOfColorChange.Done,
                    OnSourceOfColorChanged));

        /// <summary>
        /// Registered without metadata, so its default is default(Color) with every channel zero.
        /// Revert and UpdateRecentColors compare against it or copy from it.
        /// </summary>
        public static readonly DependencyProperty OriginalColorProperty =
            DependencyProperty.Register("OriginalColor", typeof(Color), typeof(ColorPicker));

        /// <summary>
        /// Turning this on or off switches the drag-feedback handlers, the cursor and the Topmost
        /// state of the hosting window together.
        /// </summary>
        public static readonly DependencyProperty EyeDropperActiveProperty =
            DependencyProperty.Register("EyeDropperActive", typeof(bool), typeof(ColorPicker),
                new PropertyMetadata(OnEyeDropperActiveChanged));

        /// <summary>
        /// Both context properties are untyped. The ColorPickerVM getter tests them with "as"
        /// casts, and any other object type leaves the manager unresolved.
        /// </summary>
        public static readonly DependencyProperty WindowBaseContextProperty =
            DependencyProperty.Register("WindowBaseContext", typeof(object), typeof(ColorPicker));

        public static readonly DependencyProperty FloatingWindowContextProperty =
            DependencyProperty.Register("FloatingWindowContext", typeof(object), typeof(ColorPicker));

        static ColorPicker()
        {
            // Makes the theme style lookup use ColorPicker as its key, so the default template is
            // found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker),
                new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Each routed swatch command is bound to an execute handler and a can-execute handler
            // on this control. Invocations from inside the template therefore reach them by
            // bubbling up.
            CommandBindings.Add(new CommandBinding(ColorPickerCommands.UseSwatchColors, ExecuteUseSwatchColors,
                CanExecuteExecuteUseSwatchColors));
            CommandBindings.Add(new CommandBinding(ColorPickerCommands.AddColorToPallet, ExecuteAddColorToPallet,
                CanExecuteAddColorToPallet));
            CommandBindings.Add(new CommandBinding(ColorPickerCommands.OverwriteSwatchWithColor,
                ExecuteOverwriteSwatchWithColor, CanExecuteOverwriteSwatchWithColor));
            CommandBindings.Add(new CommandBinding(ColorPickerCommands.RemoveSwatchFromPallet,
                ExecuteRemoveSwatchFromPallet, CanExecuteRemoveSwatchFromPallet));
        }

        #endregion

        public override void OnApplyTemplate()
        {
            // The parts are wired up before the base call. Template.FindName works only once the
            // template has been applied to this control, which is the case by the time
            // OnApplyTemplate runs.
            AssociateParts();
            base.OnApplyTemplate();
        }

        private void AssociateParts()
        {
            _colorEyeDropperImage = (Template.FindName(PART_EYEDROPPER_NAME, this) as System.Windows.Controls.Image);
            if (_colorEyeDropperImage != null)
            {
                _colorEyeDropperImage.MouseLeftButtonDown += HandleColorEyeDropperMouseLeftButtonDown;
            }

            Button originalColorButton = Template.FindName(PART_ORIGINALCOLORBUTTON_NAME, this) as Button;
            if (originalColorButton != null)
            {
                originalColorButton.ContextMenuOpening += ControlContextMenuOpening;
            }

            Button newColorButton = Template.FindName(PART_NEWCOLORBUTTON_NAME, this) as Button;
            if (newColorButton != null)
            {
                newColorButton.ContextMenuOpening += ControlContextMenuOpening;
            }

            ItemsControl recentColorsControl = Template.FindName(PART_RECENTITEMCONTROL_NAME, this) as ItemsControl;
            if (recentColorsControl != null)
            {
                recentColorsControl.ContextMenuOpening += ControlContextMenuOpening;
            }

            ItemsControl swatchItemsControl = Template.FindName(PART_SWATCHITEMCONTROL_NAME, this) as ItemsControl;
            if (swatchItemsControl != null)
            {
                swatchItemsControl.ContextMenuOpening += ControlContextMenuOpening;
            }
        }

        #region EyeDropService

        /// <summary>
        /// The chip window is created on each eyedropper activation and closed on deactivation.
        /// Between sessions the field keeps a reference to the closed window.
        /// </summary>
        private WindowBase _colorChip;

        /// <summary>
        /// Stays null until RelativeDpi is first read.
        /// </summary>
        private Double2? _relativeDpi;

        #endregion

        #region Commands

        /// <summary>
        /// Writing OriginalColor back into Color runs the full sync, so every channel and every
        /// slider gradient follows.
        /// </summary>
        public ICommand RevertToOriginalColorCommand
            //copy the originalColor back to the present color
            =>
                _revertToOriginalColorCommand ?? (_revertToOriginalColorCommand =
                    new RelayCommand(
                        param => {
                            Color = OriginalColor;
                        }
                        ));

        /// <summary>
        /// Captures the current color as the new baseline for revert and for the UpdateRecentColors
        /// comparison.
        /// </summary>
        public ICommand SetOriginalColorToCurrentColorCommand
            => _setOriginalColorToCurrentColorCommand ?? (_setOriginalColorToCurrentColorCommand =
                                                          new RelayCommand(
                                                              param => { OriginalColor = Color; }));

        /// <summary>
        /// The parameter is unboxed with (int), so it must be a boxed int. UseRecentColors ignores
        /// indexes outside the list.
        /// </summary>
        public ICommand UseRecentColorsCommand
            => _useRecentColorsCommand ?? (_useRecentColorsCommand = new RelayCommand(p => UseRecentColors((int)p)));

        /// <summary>
        /// Any parameter that is not a Color is ignored without error.
        /// </summary>
        public ICommand AddToRecentColorsCommand
            => _addToRecentColorsCommand ?? (_addToRecentColorsCommand = new RelayCommand(param => {
                                                                              if (param is Color)
                                                                              {
                                                                                  var color = (Color)param;
                                                                                  AddColorToRecentColors(color);
                                                                              }
                                                                          }));

        /// <summary>
        /// Clears the shared recent-colors list. Nothing happens when either the manager or its
        /// list is null.
        /// </summary>
        public ICommand ResetRecentColorsCommand
            => _resetRecentColorsCommand ?? (_resetRecentColorsCommand = new RelayCommand(
                                                 param => { ColorPickerVM?.RecentColors?.Clear(); }));

        public ICommand ExportSwatchPaletteCommand
            => _exportSwatchPaletteCommand ?? (_exportSwatchPaletteCommand = new RelayCommand(
                                                   param => { ColorPickerVM?.ExecuteExportSwatchPalette(); }));

        public ICommand ImportSwatchPaletteCommand
            => _importSwatchPaletteCommand ?? (_importSwatchPaletteCommand = new RelayCommand(
                                                   param => { ColorPickerVM?.ExecuteImportSwatchPalette(); }));

        /// <summary>
        /// Flips the manager's StartSearch flag. A second invocation turns it back off.
        /// </summary>
        public ICommand SearchSwatchPaletteCommand
            => _searchSwatchPaletteCommand ?? (_searchSwatchPaletteCommand = new RelayCommand(
                                                   param => {
                                                       if (ColorPickerVM != null)
                                                       {
                                                           ColorPickerVM.StartSearch = !ColorPickerVM.StartSearch;
                                                       }
                                                   }
                                                   ));

  
        #endregion

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Each static change callback forwards to the instance method of the same name on the
        /// picker that owns the property.
        /// </summary>
        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnColorChanged(e);
        }

        public byte Red
        {
            get { return (byte)GetValue(RedProperty); }
            set { SetValue(RedProperty, value); }
        }

        public byte Green
        {
            get { return (byte)GetValue(GreenProperty); }
            set { SetValue(GreenProperty, value); }
        }

        public byte Blue
        {
            get { return (byte)GetValue(BlueProperty); }
            set { SetValue(BlueProperty, value); }
        }

        private static void OnRGBChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnRGBChanged(e);
        }

        public Color MinRedColor
        {
            get { return (Color)GetValue(MinRedColorProperty); }
            set { SetValue(MinRedColorProperty, value); }
        }

        public Color MaxRedColor
        {
            get { return (Color)GetValue(MaxRedColorProperty); }
            set { SetValue(MaxRedColorProperty, value); }
        }

        public Color MinGreenColor
        {
            get { return (Color)GetValue(MinGreenColorProperty); }
            set { SetValue(MinGreenColorProperty, value); }
        }

        public Color MaxGreenColor
        {
            get { return (Color)GetValue(MaxGreenColorProperty); }
            set { SetValue(MaxGreenColorProperty, value); }
        }

        public Color MinBlueColor
        {
            get { return (Color)GetValue(MinBlueColorProperty); }
            set { SetValue(MinBlueColorProperty, value); }
        }

        public Color MaxBlueColor
        {
            get { return (Color)GetValue(MaxBlueColorProperty); }
            set { SetValue(MaxBlueColorProperty, value); }
        }

        /// <summary>
        /// Alpha is set to 255, so every slider endpoint built here is opaque, whatever Color's
        /// alpha is.
        /// </summary>
        private static Color ColorFromRgb(byte r, byte g, byte b)
        {
            return new Color {A = 255, R = r, G = g, B = b};
        }

        /// <summary>
        /// The slider endpoint colors are outputs only, so a change to one needs no reaction.
        /// </summary>
        private static void OnColorStopsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public double HueHsv
        {
            get { return (double)GetValue(HueHsvProperty); }
            set { SetValue(HueHsvProperty, value); }
        }

        public double SaturationHsv
        {
            get { return (double)GetValue(SaturationHsvProperty); }
            set { SetValue(SaturationHsvProperty, value); }
        }

        public double ValueHsv
        {
            get { return (double)GetValue(ValueHsvProperty); }
            set { SetValue(ValueHsvProperty, value); }
        }

        private static void OnHsvChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnHsvChanged(e);
        }

        public Color MaxHueColor
        {
            get { return (Color)GetValue(MaxHueColorProperty); }
            set { SetValue(MaxHueColorProperty, value); }
        }

        public Color MinSaturationColor
        {
            get { return (Color)GetValue(MinSaturationColorProperty); }
            set { SetValue(MinSaturationColorProperty, value); }
        }

        public Color MaxSaturationColor
        {
            get { return (Color)GetValue(MaxSaturationColorProperty); }
            set { SetValue(MaxSaturationColorProperty, value); }
        }

        public Color MaxValueColor
        {
            get { return (Color)GetValue(MaxValueColorProperty); }
            set { SetValue(MaxValueColorProperty, value); }
        }

        public double CyanCmyk
        {
            get { return (double)GetValue(CyanCmykProperty); }
            set { SetValue(CyanCmykProperty, value); }
        }

        public double MagentaCmyk
        {
            get { return (double)GetValue(MagentaCmykProperty); }
            set { SetValue(MagentaCmykProperty, value); }
        }

        public double YellowCmyk
        {
            get { return (double)GetValue(YellowCmykProperty); }
            set { SetValue(YellowCmykProperty, value); }
        }

        public double BlackCmyk
        {
            get { return (double)GetValue(BlackCmykProperty); }
            set { SetValue(BlackCmykProperty, value); }
        }

        private static void OnCmykChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnCmykChanged(e);
        }

        public Color MinCyanColor
        {
            get { return (Color)GetValue(MinCyanColorProperty); }
            set { SetValue(MinCyanColorProperty, value); }
        }

        public Color MaxCyanColor
        {
            get { return (Color)GetValue(MaxCyanColorProperty); }
            set { SetValue(MaxCyanColorProperty, value); }
        }

        public Color MinMagentaColor
        {
            get { return (Color)GetValue(MinMagentaColorProperty); }
            set { SetValue(MinMagentaColorProperty, value); }
        }

        public Color MaxMagentaColor
        {
            get { return (Color)GetValue(MaxMagentaColorProperty); }
            set { SetValue(MaxMagentaColorProperty, value); }
        }

        public Color MinYellowColor
        {
            get { return (Color)GetValue(MinYellowColorProperty); }
            set { SetValue(MinYellowColorProperty, value); }
        }

        public Color MaxYellowColor
        {
            get { return (Color)GetValue(MaxYellowColorProperty); }
            set { SetValue(MaxYellowColorProperty, value); }
        }

        public Color MinBlackColor
        {
            get { return (Color)GetValue(MinBlackColorProperty); }
            set { SetValue(MinBlackColorProperty, value); }
        }

        public Color MaxBlackColor
        {
            get { return (Color)GetValue(MaxBlackColorProperty); }
            set { SetValue(MaxBlackColorProperty, value); }
        }

        public ColorPickerSourceOfColorChange SourceOfColorChange
        {
            get { return (ColorPickerSourceOfColorChange)GetValue(SourceOfColorChangeProperty); }
            set { SetValue(SourceOfColorChangeProperty, value); }
        }

        /// <summary>
        /// Changes to SourceOfColorChange itself need no reaction; the sync methods read it
        /// directly.
        /// </summary>
        private static void OnSourceOfColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }


        public Color OriginalColor
        {
            get { return (Color)GetValue(OriginalColorProperty); }
            set { SetValue(OriginalColorProperty, value); }
        }

        private static void OnEyeDropperActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnEyeDropperActiveChanged(e);
        }

        /// <summary>
        /// Activating adds preview drag handlers that sample the color and set the eyedropper
        /// cursor while a drag is running; deactivating removes them and restores the arrow. The
        /// host Window's Topmost follows the flag, so the picker stays above other windows while
        /// the user samples the screen.
        /// </summary>
        private void OnEyeDropperActiveChanged(DependencyPropertyChangedEventArgs e)
        {
            var eyeActive = (bool)e.NewValue;
            if (eyeActive)
            {
                DragDrop.AddPreviewQueryContinueDragHandler(this, HandleQueryContinueDrag);

                DragDrop.AddPreviewGiveFeedbackHandler(this, HandleDragDropGiveFeedback);

                Cursor = GetDragCursor();
            }
            else
            {
                DragDrop.RemovePreviewQueryContinueDragHandler(this, HandleQueryContinueDrag);

                DragDrop.RemovePreviewGiveFeedbackHandler(this, HandleDragDropGiveFeedback);

                Cursor = Cursors.Arrow;
            }

            var window = this.GetVisualAncestor<Window>();
            if (window != null)
            {
                window.Topmost = eyeActive;
            }
        }
        /// <summary>
        /// Set by ActivateEyeDropper and DeactivateEyeDropper. Every eyedropper mouse and drag
        /// handler checks it first.
        /// </summary>
        public bool EyeDropperActive
        {
            get { return (bool)GetValue(EyeDropperActiveProperty); }
            set { SetValue(EyeDropperActiveProperty, value); }
        }

        public object WindowBaseContext
        {
            get { return GetValue(WindowBaseContextProperty); }
            set { SetValue(WindowBaseContextProperty, value); }
        }

        public object FloatingWindowContext
        {
            get { return GetValue(FloatingWindowContextProperty); }
            set { SetValue(FloatingWindowContextProperty, value); }
        }

        #region PropertyOnChanged Methods

        /// <summary>
        /// If no change is in progress, this call marks itself as NewColor and writes all three
        /// models. If a channel edit started the change, that model is skipped so the user's typed
        /// values are not replaced by converted ones. Each write here fires a channel callback, but
        /// that callback sees a source other than Done, so it neither recomputes Color nor resets
        /// the flag.
        /// </summary>
        private void OnColorChanged(DependencyPropertyChangedEventArgs e)
        {
            if (SourceOfColorChange == ColorPickerSourceOfColorChange.Done)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.NewColor;
            }

            bool doHsv = (SourceOfColorChange != ColorPickerSourceOfColorChange.HsvChange);
            bool doRgb = (SourceOfColorChange != ColorPickerSourceOfColorChange.RgbChange);
            bool doCmyk = (SourceOfColorChange != ColorPickerSourceOfColorChange.CmykChange);

            if (doRgb)
            {
                // Only channels that differ are written, so a channel callback fires only for an
                // actual difference.
                if (Red != Color.R)
                {
                    Red = Color.R;
                }

                if (Green != Color.G)
                {
                    Green = Color.G;
                }

                if (Blue != Color.B)
                {
                    Blue = Color.B;
                }
            }

            if (doHsv)
            {
                // HSV is recomputed from the final Color whenever the change did not start from
                // the HSV properties.
                SimpleColorHsv colorHsv = HsvConverters.ColorToHsv(Color);

                HueHsv = colorHsv.H;
                SaturationHsv = colorHsv.S;
                ValueHsv = colorHsv.V;
            }

            if (doCmyk)
            {
                SimpleColorCmyk cmyk = CmykConverters.ColorToCmyk(Color);

                CyanCmyk = cmyk.C;
                MagentaCmyk = cmyk.M;
                YellowCmyk = cmyk.Y;
                BlackCmyk = cmyk.K;
            }

            // This runs after the channel properties are updated, because the CMYK and hue
            // gradients read CyanCmyk, HueHsv and the others rather than Color.
            UpdateColorsUsedBySliders();

            // Only a cascade that started here resets the flag. When a channel edit started it,
            // the channel method resets the flag after this nested call returns.
            if (SourceOfColorChange == ColorPickerSourceOfColorChange.NewColor)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.Done;
            }
        }

        /// <summary>
        /// Each channel's endpoints are the current color with just that channel forced to its
        /// minimum or maximum. For example, with Color at R 100, G 150, B 200, MinRedColor is (0,
        /// 150, 200) and MaxRedColor is (255, 150, 200). The CMYK endpoints vary one of 0 or 1
        /// while keeping the other three current properties. MaxHueColor is the current hue at full
        /// saturation and value.
        /// </summary>
        private void UpdateColorsUsedBySliders()
        {
            MinRedColor = ColorFromRgb(0, Color.G, Color.B);
            MaxRedColor = ColorFromRgb(255, Color.G, Color.B);
            MinGreenColor = ColorFromRgb(Color.R, 0, Color.B);
            MaxGreenColor = ColorFromRgb(Color.R, 255, Color.B);
            MinBlueColor = ColorFromRgb(Color.R, Color.G, 0);
            MaxBlueColor = ColorFromRgb(Color.R, Color.G, 255);
            MinSaturationColor = HsvConverters.ColorChangeSaturation(Color, 0.0);
            MaxSaturationColor = HsvConverters.ColorChangeSaturation(Color, 1.0, HueHsv);
            MaxValueColor = HsvConverters.ColorChangeValue(Color, 1.0);

            MinCyanColor = CmykConverters.ColorFromCMYK(0, MagentaCmyk, YellowCmyk, BlackCmyk);
            MaxCyanColor = CmykConverters.ColorFromCMYK(1, MagentaCmyk, YellowCmyk, BlackCmyk);

            MinMagentaColor = CmykConverters.ColorFromCMYK(CyanCmyk, 0, YellowCmyk, BlackCmyk);
            MaxMagentaColor = CmykConverters.ColorFromCMYK(CyanCmyk, 1, YellowCmyk, BlackCmyk);

            MinYellowColor = CmykConverters.ColorFromCMYK(CyanCmyk, MagentaCmyk, 0, BlackCmyk);
            MaxYellowColor = CmykConverters.ColorFromCMYK(CyanCmyk, MagentaCmyk, 1, BlackCmyk);

            MinBlackColor = CmykConverters.ColorFromCMYK(CyanCmyk, MagentaCmyk, YellowCmyk, 0);
            MaxBlackColor = CmykConverters.ColorFromCMYK(CyanCmyk, MagentaCmyk, YellowCmyk, 1);

            MaxHueColor = HsvConverters.ColorFromHSV(HueHsv, 1.0, 1.0);
        }

        /// <summary>
        /// A byte edit with no change in progress marks RgbChange and rebuilds Color. The nested
        /// OnColorChanged then skips RGB and updates only HSV, CMYK and the gradients. Byte writes
        /// made during another side's cascade fail the RgbChange check and leave Color alone.
        /// </summary>
        private void OnRGBChanged(DependencyPropertyChangedEventArgs e)
        {
            if (SourceOfColorChange == ColorPickerSourceOfColorChange.Done)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.RgbChange;
            }

            if (SourceOfColorChange == ColorPickerSourceOfColorChange.RgbChange)
            {
                if ((e.Property == RedProperty) || (e.Property == GreenProperty) || (e.Property == BlueProperty))
                {
                    // When the bytes already match Color, as when OnColorChanged wrote them, no
                    // rebuild happens.
                    if ((Color.R != Red) ||
                        (Color.G != Green) ||
                        (Color.B != Blue))
                    {
                        Color = new Color
                        {
                            R = Red,
                            G = Green,
                            B = Blue
                        };

                        //Red,Green,Blue are now DP's so just use setvalue correctly
                        Color = Color.FromRgb(Red, Green, Blue);
                    }
                }
            }

            if (SourceOfColorChange == ColorPickerSourceOfColorChange.RgbChange)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.Done;
            }
        }

        /// <summary>
        /// Starts from the three current HSV properties and applies the changed component from the
        /// event's new value, then converts the result to a color. If the result equals Color,
        /// Color is left unchanged and its callback does not run. The gradients are then refreshed
        /// directly, so a new hue still moves MaxHueColor. Under standard HSV, for example, any hue
        /// at saturation 0 gives the same gray.
        /// </summary>
        private void OnHsvChanged(DependencyPropertyChangedEventArgs e)
        {
            if (SourceOfColorChange == ColorPickerSourceOfColorChange.Done)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.HsvChange;
            }

            if (SourceOfColorChange == ColorPickerSourceOfColorChange.HsvChange)
            {
                SimpleColorHsv colorHsv = new SimpleColorHsv(HueHsv, SaturationHsv, ValueHsv);

                double newValue = (double)e.NewValue;

                if ((e.Property == HueHsvProperty) ||
                    (e.Property == SaturationHsvProperty) ||
                    (e.Property == ValueHsvProperty))
                {
                    if (e.Property == HueHsvProperty)
                    {
                        colorHsv.H = newValue;
                    }
                    else if (e.Property == SaturationHsvProperty)
                    {
                        colorHsv.S = newValue;
                    }
                    else if (e.Property == ValueHsvProperty)
                    {
                        colorHsv.V = newValue;
                    }

                    Color newColor = HsvConverters.ColorFromHSV(colorHsv);

                    if (Color.Equals(newColor))
                    {
                        UpdateColorsUsedBySliders();
                    }
                    else
                    {
                        Color = newColor;
                    }
                }
            }

            // Resets the flag only when this HSV edit started the cascade, leaving any outer
            // cascade in control.
            if (SourceOfColorChange == ColorPickerSourceOfColorChange.HsvChange)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.Done;
            }
        }

        /// <summary>
        /// Any CMYK edit that starts a change rebuilds Color from all four current components. The
        /// nested OnColorChanged skips CMYK, so the entered values stay as typed instead of being
        /// recomputed from the byte-based Color.
        /// </summary>
        private void OnCmykChanged(DependencyPropertyChangedEventArgs e)
        {
            if (SourceOfColorChange == ColorPickerSourceOfColorChange.Done)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.CmykChange;
            }

            if (SourceOfColorChange == ColorPickerSourceOfColorChange.CmykChange)
            {
                if ((e.Property == CyanCmykProperty) ||
                    (e.Property == MagentaCmykProperty) ||
                    (e.Property == YellowCmykProperty) ||
                    (e.Property == BlackCmykProperty))
                {
                    Color = CmykConverters.ColorFromCMYK(CyanCmyk, MagentaCmyk, YellowCmyk, BlackCmyk);
                }
            }

            if (SourceOfColorChange == ColorPickerSourceOfColorChange.CmykChange)
            {
                SourceOfColorChange = ColorPickerSourceOfColorChange.Done;
            }
        }


        #endregion

        #region Commands methods

        /// <summary>
        /// Indexes below 0, or at or past the list's Count, are ignored and leave Color unchanged.
        /// </summary>
        private void UseRecentColors(int index)
        {
            if ((index < 0) || (index >= ColorPickerVM.RecentColors.Count))
            {
                return;
            }

            Color = ColorPickerVM.RecentColors[index];
        }

        #endregion

        #region ExecuteColorSwatchCommands Methods

        /// <summary>
        /// A dummy swatch cannot be picked. Adding, overwriting and removing also need a selected
        /// palette that is not locked.
        /// </summary>
        private void CanExecuteExecuteUseSwatchColors(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = !IsDummySwatch(e);

        private void CanExecuteAddColorToPallet(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = !SelectedSwatchPaletteLocked();

        private void CanExecuteOverwriteSwatchWithColor(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = !SelectedSwatchPaletteLocked() && !IsDummySwatch(e);

        private void CanExecuteRemoveSwatchFromPallet(object sender, CanExecuteRoutedEventArgs e)
            => e.CanExecute = !SelectedSwatchPaletteLocked() && !IsDummySwatch(e);

        /// <summary>
        /// A missing manager or missing selected palette counts as locked, which keeps the editing
        /// commands disabled until a palette exists.
        /// </summary>
        private bool SelectedSwatchPaletteLocked() => ColorPickerVM?.SelectedSwatchPalette?.Locked ?? true;

        /// <summary>
        /// Appends the picker's current Color to the selected palette. Nothing happens without a
        /// manager or a selected palette.
        /// </summary>
        private void ExecuteAddColorToPallet(object sender, ExecutedRoutedEventArgs e)
            => ColorPickerVM?.SelectedSwatchPalette?.AddColorToPallet(Color);

        private void ExecuteUseSwatchColors(object sender, ExecutedRoutedEventArgs e)
        {
            // GetSwatch returns null for an unusable parameter, and then the color stays as it is.
            Swatch swatch = GetSwatch(e.Parameter);
            if (swatch != null)
            {
                Color = swatch.Color;
            }
        }

        private void ExecuteOverwriteSwatchWithColor(object sender, ExecutedRoutedEventArgs e)
        {
            // An index of -1 means the parameter was unparsable or out of range, so the palette is
            // not touched.
            int index = GetSwatchIndex(e.Parameter);
            if (index >= 0)
            {
                ColorPickerVM?.SelectedSwatchPalette?.ReplaceSwatchAtIndexWithAddedColor(index, Color);
            }
        }

        private void ExecuteRemoveSwatchFromPallet(object sender, ExecutedRoutedEventArgs e)
        {
            int index = GetSwatchIndex(e.Parameter);
            if (index >= 0)
            {
                ColorPickerVM?.SelectedSwatchPalette?.RemoveSwatchAtIndexFromPallet(index);
            }
        }

        /// <summary>
        /// The swatch passed on may be null when the parameter gives no valid index.
        /// </summary>
        private bool IsDummySwatch(CanExecuteRoutedEventArgs e) => SwatchPalette.IsDummySwatch(GetSwatch(e.Parameter));

        #endregion

        /// <summary>
        /// Parses parameter.ToString(), so both a boxed int and a numeric string work: "3" gives 3,
        /// and "abc" gives -1. The index must also fall within the selected palette's Swatches.
        /// With no manager or no palette the bound is 0, so every index returns -1.
        /// </summary>
        private int GetSwatchIndex(object parameter)
        {
            int index;
            if (parameter == null || !int.TryParse(parameter.ToString(), out index))
            {
                return -1;
            }

            if (index < 0 || index >= (ColorPickerVM?.SelectedSwatchPalette?.Swatches.Count ?? 0))
            {
                return -1;
            }

            return index;
        }

        private Swatch GetSwatch(object parameter)
        {
            int index = GetSwatchIndex(parameter);

            if (index < 0)
            {
                return null;
            }

            // A non-negative index means GetSwatchIndex already found the manager non-null. The
            // swatch is read from the manager's ItemsSource at that position and cast to Swatch.
            return (Swatch)ColorPickerVM.ItemsSource.GetItemAt(index);
        }

        #region Methods for eyedroptool

        /// <summary>
        /// The press is marked handled so it goes no further up the tree before the eyedropper
        /// takes over the mouse.
        /// </summary>
        private void HandleColorEyeDropperMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ActivateEyeDropper();
        }

        /// <summary>
        /// A repeat activation is ignored. The chip window is created before the flag is set, and
        /// setting the flag triggers the drag-handler, cursor and Topmost changes. Capturing the
        /// mouse makes moves and the release reach this control even when the pointer is outside it
        /// or outside the application.
        /// </summary>
        private void ActivateEyeDropper()
        {
            if (EyeDropperActive)
            {
                return;
            }

            ColorChipWindow();
            EyeDropperActive = true;

            Mouse.Capture(this);

            MouseUp += OnEyeDropperMouseUp;
            MouseMove += OnEyeDropperMouseMove;
            LostMouseCapture += OnEyeDropperLostMouseCapture;

            Cursor = GetDragCursor();
        }

        /// <summary>
        /// The flag is cleared before the capture is released. The LostMouseCapture raised by
        /// ReleaseMouseCapture then finds the eyedropper inactive and does not run this method a
        /// second time.
        /// </summary>
        private void DeactivateEyeDropper()
        {
            if (!EyeDropperActive)
            {
                return;
            }

            EyeDropperActive = false;
            ReleaseMouseCapture();

            MouseUp -= OnEyeDropperMouseUp;
            MouseMove -= OnEyeDropperMouseMove;
            LostMouseCapture -= OnEyeDropperLostMouseCapture;

            Cursor = Cursors.Arrow;
            // Closing the chip window ends this session's preview. A new window is created on the
            // next activation.
            _colorChip.Close();
        }

        /// <summary>
        /// Samples the pixel first, then moves and repaints the chip, so the chip shows the color
        /// just read.
        /// </summary>
        private void OnEyeDropperMouseMove(object sender, MouseEventArgs e)
        {
            if (EyeDropperActive)
            {
                UpdateColorFromEyeDropper();
                UpdateColorChipFromEyeDropper();
            }
        }

        /// <summary>
        /// The color picked is whatever the last mouse move sampled. The release itself samples
        /// nothing.
        /// </summary>
        private void OnEyeDropperMouseUp(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (EyeDropperActive)
            {
                DeactivateEyeDropper();
            }
        }

        /// <summary>
        /// When capture is taken away by something other than the release, the session ends in the
        /// same way.
        /// </summary>
        private void OnEyeDropperLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (EyeDropperActive)
            {
                DeactivateEyeDropper();
            }
        }

        /// <summary>
        /// GetCursorPos returns the pointer in screen coordinates, and GetPixelColor reads the
        /// pixel at that point. Only R, G and B are kept; Color.FromRgb sets alpha to 255.
        /// </summary>
        private void UpdateColorFromEyeDropper()
        {
            Win32MouseSupport.POINT point = new Win32MouseSupport.POINT();
            Win32MouseSupport.NativeMethods.GetCursorPos(ref point);

            Point mousePosition = new Point(point.X, point.Y);

            var finalColor = Win32ColorPickerHelper.GetPixelColor((int)mousePosition.X, (int)mousePosition.Y);
            Color = Color.FromRgb(finalColor.R, finalColor.G, finalColor.B);
        }

        /// <summary>
        /// The position is read relative to this control; SetColorChipWindowPosition converts it to
        /// screen coordinates.
        /// </summary>
        private void UpdateColorChipFromEyeDropper()
        {
            SetColorChipWindowPosition(Mouse.GetPosition(this));
            _colorChip.Background = new SolidColorBrush(Color);
        }

        /// <summary>
        /// Builds a small borderless, transparent-capable, topmost window that is absent from the
        /// taskbar and cannot be resized. It is owned by the application's main window and painted
        /// with the current Color. It is shown before it is positioned, then handed to
        /// PopupManager.
        /// </summary>
        private void ColorChipWindow()
        {
            const int h = 30;
            const int w = 30;
            const int wMin = 30;

            _colorChip = new WindowBase
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = new SolidColorBrush(Color),
                ShowTitleBarBorder = false,
                TitleBackgroundBrush = new SolidColorBrush(Colors.Transparent),
                ShowCloseButton = false,
                ShowInTaskbar = false,
                ShowMinimizeButton = false,
                ShowMaximizeButton = false,
                Topmost = true,
                Width = wMin,
                Height = w,
                MinWidth = wMin,
                MinHeight = h,
                MaxWidth = wMin,
                ResizeMode = ResizeMode.NoResize,
                Owner = Application.Current.MainWindow
            };
            _colorChip.Show();
            SetColorChipWindowPosition(Mouse.GetPosition(this));
            PopupManager.AddWindow(_colorChip);
        }

        /// <summary>
        /// PointToScreen yields device pixels, while Left and Top take device-independent units, so
        /// each axis is divided by RelativeDpi. For example, a screen point of (400, 300) at a
        /// relative DPI of 1.5 gives Left ≈ 266.7 + 25 = 291.7 and Top = 200 − 50 = 150. The chip
        /// therefore sits to the right of and above the pointer.
        /// </summary>
        private void SetColorChipWindowPosition(Point currentPosition)
        {
            Point screenPosition = PointToScreen(currentPosition);
            const int heightOffset = 25;
            const int widthOffset = 50;

            _colorChip.Left = screenPosition.X / RelativeDpi.X + heightOffset;
            _colorChip.Top = screenPosition.Y / RelativeDpi.Y - widthOffset;
        }

        /// <summary>
        /// Computed once and reused. A component that comes back as zero is replaced by 1, so the
        /// divisions in SetColorChipWindowPosition never divide by zero.
        /// </summary>
        public Double2 RelativeDpi
        {
            get
            {
                if (!_relativeDpi.HasValue)
                {
                    // Relative DPI is retrieved only once as it's a resource-intensive operation
                    var relativeDpi = DpiHelper.GetRelativeDpi();
                    // Any magnitude below double.Epsilon is treated as zero and replaced with 1,
                    // which means no scaling.
                    if (Math.Abs(relativeDpi.X) < double.Epsilon)
                    {
                        relativeDpi.X = 1;
                    }

                    if (Math.Abs(relativeDpi.Y) < double.Epsilon)
                    {
                        relativeDpi.Y = 1;
                    }

                    _relativeDpi = relativeDpi;
                }

                return _relativeDpi.Value;
            }
        }

        /// <summary>
        /// During drag-and-drop, WPF raises this event repeatedly while the drag continues. The
        /// pixel under the cursor is sampled here just as on a mouse move, so the color keeps
        /// following the pointer.
        /// </summary>
        private void HandleQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (!EyeDropperActive)
            {
                return;
            }

            Win32MouseSupport.POINT point = new Win32MouseSupport.POINT();
            Win32MouseSupport.NativeMethods.GetCursorPos(ref point);

            Point mousePosition = new Point(point.X, point.Y);

            var finalColor = Win32ColorPickerHelper.GetPixelColor((int)mousePosition.X, (int)mousePosition.Y);
            Color = Color.FromRgb(finalColor.R, finalColor.G, finalColor.B);
        }

        /// <summary>
        /// Turns off the default drag cursors and shows the eyedropper cursor for the whole drag.
        /// </summary>
        private void HandleDragDropGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = false;
            Cursor = GetDragCursor();
            e.Handled = true;
        }

        private System.Windows.Input.Cursor GetDragCursor()
        {
            // Only create cursor once, not every time these drag handlers are called
            if (_eyedropperCursor == null)
            {
                // FindResource searches the application resources and throws if the key is not
                // found.
                _eyedropperCursor = CursorHelper.CreateCursor(Application.Current.FindResource("EyeDropperLightIcon") as DrawingImage,
                    hsPot: 0,
                    vsPot: 16);
            }

            return _eyedropperCursor;
        }

        #endregion

        #region Recent Colors Methods

        /// <summary>
        /// Keeps a most-recent-first list. Fully transparent colors (alpha 0) are never added. A
        /// color already in the list is moved to the front rather than added twice, and when the
        /// list is full the oldest entry at the end is dropped before the insert. For example, [A,
        /// B, C] plus B gives [B, A, C]; a full list plus a new color keeps the same length.
        /// </summary>
        public void AddColorToRecentColors(Color color)
        {
            if (ColorPickerVM?.RecentColors == null || color.A == 0)
            {
                return;
            }

            // IndexOf compares Colors by value across all four channels, so the same RGB with a
            // different alpha counts as a different entry.
            var previousIndex = ColorPickerVM.RecentColors.IndexOf(color);
            if (previousIndex >= 0)
            {
                ColorPickerVM.RecentColors.RemoveAt(previousIndex);
            }
            else if (ColorPickerVM.RecentColors.Count >= ColorPickerControlSharedStateManager.MaxRecentColors)
            {
                ColorPickerVM.RecentColors.RemoveAt(ColorPickerVM.RecentColors.Count - 1);
            }

            ColorPickerVM.RecentColors.Insert(0, color);
        }

        /// <summary>
        /// Records the current color only when it differs from OriginalColor, so an unchanged color
        /// adds no entry.
        /// </summary>
        public void UpdateRecentColors()
        {
            if (!Equals(Color, OriginalColor))
            {
                AddColorToRecentColors(Color);
            }
        }

        #endregion

        #region ContextMenu Methods

        /// <summary>
        /// Occurs when the ContextMenu for an arbitrary Control is opened.
        /// Clicking on a Control that has no explicit data context, and has no associated data context at execution time
        /// causes WPF to automatically mark that Control as the most recently invoked Control and all non-Control
        /// ancestors of that Control receive a logical focus. This method fills the gap by explicitly focusing any Control
        /// that is about to receive a ContextMenu, but which is not already focused. This guarantees that commands that
        /// execute on a root Window level can have an unambiguous, non-null data context.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void ControlContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            // The two color buttons send themselves as sender. For the recent and swatch lists the
            // sender is the ItemsControl, so the Button that encloses the right-clicked element is
            // found through its visual ancestors.
            Button senderButton = sender as Button;
            if (senderButton == null)
            {
                FrameworkElement source = e.OriginalSource as FrameworkElement;
                if (source == null)
                {
                    return;
                }

                senderButton = source.GetVisualAncestor<Button>();
            }

            // Focusing only a button that is not already focused avoids raising focus changes
            // again when a button that already has focus is right-clicked.
            if (senderButton != null && !senderButton.IsFocused)
            {
                senderButton.Focus();
            }
        }

        #endregion
    }
}
