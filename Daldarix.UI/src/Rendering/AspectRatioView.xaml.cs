/*
 * A picker that lets the user choose a preset page or frame size from grouped categories and
 * publishes its width, height, unit and DPI through bindable dependency properties. Changing the
 * category, the preset or the vertical flag goes through UpdateAspectRatioWidthAndHeight, which
 * applies the preset at once only in live edit mode; otherwise OK applies it. When the control
 * becomes visible in live edit mode it snapshots unit, DPI and size so that Cancel can put them
 * back. Presets are compared by dimensions, unit and DPI within a tolerance, not by name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Renderer;
using Daldarix.LocalizationResources.RenderingResources;

namespace Daldarix.UI.Rendering
{
	[Obfuscation(Exclude = true)]
	public partial class AspectRatioView : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Width and height both default to 1.0, so the ratio reads 1:1 until a preset or size is
		/// applied.
		/// </summary>
		public static readonly DependencyProperty AspectRatioWidthProperty = DependencyProperty.Register("AspectRatioWidth", typeof(double), typeof(AspectRatioView), new PropertyMetadata(1.0));
		public static readonly DependencyProperty AspectRatioHeightProperty = DependencyProperty.Register("AspectRatioHeight", typeof(double), typeof(AspectRatioView), new PropertyMetadata(1.0));
		/// <summary>
		/// The callback copies the new size into AspectRatioWidth and AspectRatioHeight; e.g.
		/// setting (16, 9) yields width 16 and height 9. The reverse does not happen: setting the
		/// width or height alone leaves AspectRatioSize unchanged. WPF calls the callback only when
		/// the value actually changes.
		/// </summary>
		public static readonly DependencyProperty AspectRatioSizeProperty = DependencyProperty.Register("AspectRatioSize", typeof(Size), typeof(AspectRatioView), new PropertyMetadata(new Size(0, 0),
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs args)
			{
				var ctrl = ((AspectRatioView)sender);
				ctrl.AspectRatioWidth = ctrl.AspectRatioSize.Width;
				ctrl.AspectRatioHeight = ctrl.AspectRatioSize.Height;
			}));
		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(AspectRatioView), new PropertyMetadata(false));
		public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(SizeUnits), typeof(AspectRatioView), new PropertyMetadata(SizeUnits.Pixels));
		public static readonly DependencyProperty DpiProperty = DependencyProperty.Register("Dpi", typeof(double), typeof(AspectRatioView), new PropertyMetadata(96.0));
		/// <summary>
		/// The default list is built once at registration and shared as the default by every
		/// instance. WPF does not raise the changed callback for a default value, so the
		/// constructor selects the first category itself.
		/// </summary>
		public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(IEnumerable<AspectRatioCategory>), typeof(AspectRatioView), new PropertyMetadata(
			GetAspectRatioCategories(), CategoriesChangedCallback));
		/// <summary>
		/// The constructor overwrites this default with the first category's name when it selects
		/// that category.
		/// </summary>
		public static readonly DependencyProperty SelectedCategoryNameProperty = DependencyProperty.Register("SelectedCategoryName", typeof(string), typeof(AspectRatioView), new PropertyMetadata(RenderingOptionsResource.ARV_Film_TV_ComboBox));
		public static readonly DependencyProperty LiveEditModeProperty = DependencyProperty.Register("LiveEditMode", typeof(bool), typeof(AspectRatioView), new PropertyMetadata(true));

		/// <summary>
		/// Backing field for SelectedCategory. It is a plain property that raises PropertyChanged,
		/// not a dependency property.
		/// </summary>
		AspectRatioCategory selectedCategory;

		public AspectRatioCategory SelectedCategory
		{
			get { return selectedCategory; }
			set
			{
				// A null category is ignored, so the selection can never be cleared. Since
				// AspectRatioCategory does not override Equals, the same-value check compares
				// references.
				if (value == null || selectedCategory == value)
					return;

				selectedCategory = value;

				SelectedCategoryName = value.Name;

				// The current preset is not reset when the category changes, so in live edit mode
				// the previously chosen preset is applied again.
				UpdateAspectRatioWidthAndHeight();

				PropertyChanged.RaiseThisPropertyChanged(this, nameof(SelectedCategory));
			}
		}


		/// <summary>
		/// Replacing Categories selects its first entry. A null or empty list leaves the previous
		/// selection in place.
		/// </summary>
		private static void CategoriesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var list = ((AspectRatioView)d);

			if(list?.Categories != null && list.Categories.Any())
			{
				list.SelectedCategory = list.Categories.First();
			}
		}

		AspectRatioInfo selectedAspectRatio;

		public AspectRatioInfo SelectedAspectRatio
		{
			get { return selectedAspectRatio; }
			set
			{
				// AspectRatioInfo overrides Equals but not ==, so this is a reference check. A
				// different instance with equal dimensions still counts as a change and is applied
				// again. Null is accepted here and makes later applies do nothing.
				if (selectedAspectRatio == value)
					return;

				selectedAspectRatio = value;

				UpdateAspectRatioWidthAndHeight();

				PropertyChanged.RaiseThisPropertyChanged(this, nameof(SelectedAspectRatio));
			}
		}

		bool useVerticalAspect;

		/// <summary>
		/// When true, the preset's width and height are swapped on apply.
		/// </summary>
		public bool UseVerticalAspect
		{
			get { return useVerticalAspect; }
			set
			{
				if (useVerticalAspect == value)
					return;

				useVerticalAspect = value;

				UpdateAspectRatioWidthAndHeight();

				PropertyChanged.RaiseThisPropertyChanged(this, nameof(UseVerticalAspect));
			}
		}

		public string SelectedCategoryName
		{
			get { return (string)GetValue(SelectedCategoryNameProperty); }
			set { SetValue(SelectedCategoryNameProperty, value); }
		}

		public double AspectRatioWidth
		{
			get { return (double)GetValue(AspectRatioWidthProperty); }
			set { SetValue(AspectRatioWidthProperty, value); }
		}

		public double AspectRatioHeight
		{
			get { return (double)GetValue(AspectRatioHeightProperty); }
			set { SetValue(AspectRatioHeightProperty, value); }
		}

		public Size AspectRatioSize
		{
			get { return (Size)GetValue(AspectRatioSizeProperty); }
			set { SetValue(AspectRatioSizeProperty, value); }
		}

		public bool IsOpen
		{
			get { return (bool)GetValue(IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}

		public SizeUnits Unit
		{
			get { return (SizeUnits)GetValue(UnitProperty); }
			set { SetValue(UnitProperty, value); }
		}

		public double Dpi
		{
			get { return (double)GetValue(DpiProperty); }
			set { SetValue(DpiProperty, value); }
		}

		public IEnumerable<AspectRatioCategory> Categories
		{
			get { return (IEnumerable<AspectRatioCategory>)GetValue(CategoriesProperty); }
			set { SetValue(CategoriesProperty, value); }
		}

		public bool LiveEditMode
		{
			get { return (bool)GetValue(LiveEditModeProperty); }
			set { SetValue(LiveEditModeProperty, value); }
		}

		public AspectRatioView()
		{
			InitializeComponent();

			// The default category list is not empty, so First succeeds unless Categories has been
			// replaced with an empty list. At this point no preset is selected, so neither this
			// line nor the next changes the size.
			SelectedCategory = Categories.First();

			UpdateAspectRatioWidthAndHeight();

			// The visibility handler takes the Cancel snapshot each time the control is shown.
			IsVisibleChanged += AspectRatioViewIsVisibleChanged;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// In live edit mode the preset was already applied on selection. Here it is applied
			// only once, on confirm.
			if (!LiveEditMode)
			{
				SetSelectedAspectRatioWidthAndHeight();
			}

			IsOpen = false;
		}

		/// <summary>
		/// Values captured when the control became visible in live edit mode. Only Cancel reads
		/// them.
		/// </summary>
		private Size originalAspectRatio;
		private SizeUnits originalUnit;
		private double originalDpi;

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Only live edit mode has already written the preset into the bound properties. In the
			// other mode nothing was applied, so closing is enough.
			if (LiveEditMode)
			{
				Unit = originalUnit;
				Dpi = originalDpi;
				// Setting the size last restores width and height through its changed callback.
				AspectRatioSize = originalAspectRatio;
			}

			IsOpen = false;
		}

		public void AspectRatioViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// This branch also handles the case where the control is shown with live edit mode
			// off: the list selection is cleared instead of taking a snapshot.
			if (IsVisible && LiveEditMode)
			{
				originalUnit = Unit;
				originalDpi = Dpi;
				// The snapshot is built from the separate width and height properties, because
				// they can be set without changing AspectRatioSize.
				originalAspectRatio = new Size(AspectRatioWidth, AspectRatioHeight);
			}
			else
			{
				// Clearing the list box selection means the control opens again with no preset
				// highlighted.
				AspectRatioListBox.SelectedItem = null;
			}
		}

		/// <summary>
		/// This is the single gate that decides whether a selection change writes to the bound
		/// properties right away.
		/// </summary>
		private void UpdateAspectRatioWidthAndHeight()
		{
			if (LiveEditMode)
			{
				SetSelectedAspectRatioWidthAndHeight();
			}
		}

		private void SetSelectedAspectRatioWidthAndHeight()
		{
			// With no preset selected, the current unit, DPI and size are left as they are.
			if (SelectedAspectRatio == null)
				return;

			// Unit and DPI are set before the size, so anything reacting to the size change sees
			// the matching unit.
			Unit = SelectedAspectRatio.Unit;
			Dpi = SelectedAspectRatio.Dpi;

			// Example: Full HD (1920, 1080) with UseVerticalAspect gives a size of (1080, 1920);
			// Letter (11, 8.5) gives (8.5, 11).
			AspectRatioSize = UseVerticalAspect ? new Size(SelectedAspectRatio.Height, SelectedAspectRatio.Width) : new Size(SelectedAspectRatio.Width, SelectedAspectRatio.Height);
		}

		/// <summary>
		/// Each call builds fresh category and preset objects. There are six categories, and in
		/// every preset the width is at least the height, so the vertical flag is what turns a
		/// preset into a portrait size. Pixel presets use 96 DPI, or 72 in the web group; inch and
		/// millimetre presets use 150 DPI.
		/// </summary>
		public static IEnumerable<AspectRatioCategory> GetAspectRatioCategories()
		{
			var retVal = new[]
			{
				new AspectRatioCategory
				{
					Name = RenderingOptionsResource.ARV_Category_Common_ComboBox,
					Items = new AspectRatioInfo[]
					{
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Square_LB, Width = 1, Height = 1, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_35mm_LB, Width = 3, Height = 2, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_TV_LB, Width = 4, Height = 3, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_HDTV_LB, Width = 16, Height = 9, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Film_LB, Width = 1.85, Height = 1, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Anamorphic_LB, Width = 2.35, Height = 1, Unit = SizeUnits.Pixels, Dpi = 96 },
					}
				},
				new AspectRatioCategory
				{
					Name = RenderingOptionsResource.ARV_U_S_Paper_ComboBox,
					Items = new AspectRatioInfo[]
					{
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Letter_LB, Width = 11, Height = 8.5, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Legal_LB, Width = 14, Height = 8.5, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Tabloid_LB, Width = 17, Height = 11, Unit = SizeUnits.Inch, Dpi = 150 },
					}
				},
				new AspectRatioCategory
				{
					Name = RenderingOptionsResource.ARV_International_Paper_ComboBox,
					Items = new AspectRatioInfo[]
					{
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_A6_LB, Width = 148, Height = 105, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_A5_LB, Width = 210, Height = 148, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_A4_LB, Width = 297, Height = 210, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_A3_LB, Width = 420, Height = 297, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_B5_LB, Width = 250, Height = 176, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_B4_LB, Width = 353, Height = 250, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_B3_LB, Width = 500, Height = 353, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_C6_LB, Width = 162, Height = 114, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_C5_LB, Width = 229, Height = 162, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_C4_LB, Width = 324, Height = 229, Unit = SizeUnits.Mm, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_DL_LB, Width = 220, Height = 110, Unit = SizeUnits.Mm, Dpi = 150 },
					}
				},
				new AspectRatioCategory
				{
					Name = RenderingOptionsResource.ARV_Photo_ComboBox,
					Items = new AspectRatioInfo[]
					{
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Photo_2R_LB, Width = 3.5, Height = 2.5, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Photo_3R_LB, Width = 5, Height = 3.5, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Photo_4R_LB, Width = 6, Height = 4, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Photo_5R_LB, Width = 7, Height = 5, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Photo_6R_LB, Width = 8, Height = 6, Unit = SizeUnits.Inch, Dpi = 150 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Photo_8R_LB, Width = 10, Height = 8, Unit = SizeUnits.Inch, Dpi = 150 },
					}
				},
				new AspectRatioCategory
				{
					Name = RenderingOptionsResource.ARV_Web_ComboBox,
					Items = new AspectRatioInfo[]
					{
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_VGA_LB, Width = 640, Height = 480, Unit = SizeUnits.Pixels, Dpi = 72 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_SVGA_LB, Width = 800, Height = 600, Unit = SizeUnits.Pixels, Dpi = 72 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_XGA_LB, Width = 1024, Height = 768, Unit = SizeUnits.Pixels, Dpi = 72 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_XGA_Plus_LB, Width = 1152, Height = 864, Unit = SizeUnits.Pixels, Dpi = 72 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_SXGA_LB, Width = 1280, Height = 1024, Unit = SizeUnits.Pixels, Dpi = 72 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_UXGA_LB, Width = 1600, Height = 1200, Unit = SizeUnits.Pixels, Dpi = 72 },
					}
				},
				new AspectRatioCategory
				{
					Name = RenderingOptionsResource.ARV_Film_TV_ComboBox,
					Items = new AspectRatioInfo[]
					{
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_DVD_NTSC_LB, Width = 720, Height = 480, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_DVD_PAL_LB, Width = 720, Height = 576, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_HDTV_HD_LB, Width = 1280, Height = 720, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_HDTV_FullHD_LB, Width = 1920, Height = 1080, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_UHDTV_4K_LB, Width = 3840, Height = 2160, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_UHDTV_8K_LB, Width = 7680, Height = 4320, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Digital_Cinema_2X_LB, Width = 2048, Height = 858, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Digital_Cinema_4X_LB, Width = 4096, Height = 1714, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Academy_2X_LB, Width = 1828, Height = 1332, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Academy_4X_LB, Width = 3656, Height = 2664, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Full_Aperture_2X_LB, Width = 2048, Height = 1556, Unit = SizeUnits.Pixels, Dpi = 96 },
						new AspectRatioInfo { Name = RenderingOptionsResource.ARV_Full_Aperture_4X_LB, Width = 4096, Height = 3112, Unit = SizeUnits.Pixels, Dpi = 96 },
					}
				}
			};

			return retVal;
		}

		/// <summary>
		/// Because Handled is set in the preview phase, the matching Executed event is never raised
		/// for these commands.
		/// </summary>
		void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			//Forcefully prevent the executing of the commands for the WPF components in the AR view.
			e.Handled = true;
		}
	}

	/// <summary>
	/// A named group of presets. ToString returns the name, so list and combo items show it without
	/// a template.
	/// </summary>
	public class AspectRatioCategory
	{
		public string Name { get; set; }
		public IList<AspectRatioInfo> Items { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// One preset. Equality ignores Name, so two presets with the same dimensions, unit and DPI
	/// under different names are treated as equal.
	/// </summary>
	public class AspectRatioInfo
	{
		/// <summary>
		/// Tolerance passed to IsWithinEpsilon for the width, height and DPI comparisons.
		/// </summary>
		const double Epsilon = 0.01;

		public string Name { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public SizeUnits Unit { get; set; }
		public double Dpi { get; set; }


		public override string ToString()
		{
			return Name;
		}

		public override bool Equals(object obj)
		{
			var other = obj as AspectRatioInfo;

			if(other == null)
				return false;

			// Unit must match exactly. The three doubles only need to be within Epsilon of each
			// other, so a width of 1.85 matches 1.855.
			return Width.IsWithinEpsilon(other.Width, Epsilon) &&
					Height.IsWithinEpsilon(other.Height, Epsilon) &&
					this.Unit == other.Unit &&
					this.Dpi.IsWithinEpsilon(other.Dpi, Epsilon);
		}

		public override int GetHashCode()
		{
			// The four field hashes are combined, leaving out Name as Equals does.
			return (Width.GetHashCode() * 17) +
					(Height.GetHashCode() * 17) +
					(Unit.GetHashCode() * 17) +
					Dpi.GetHashCode();
		}
	}
}
