/*
 * Holds a named list of color swatches for binding, with helpers to add swatches, add them by
 * color, and replace or remove them by index. Clone copies the name, the lock flag and a clone of
 * every swatch. A transparent swatch with an empty name serves as a dummy, which the public
 * constructor can add and IsDummySwatch recognizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using System.Windows.Controls;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.LocalizationResources.BasicControlsResources;
using Daldarix.Presentation.BasicControls.Helpers;
namespace Daldarix.Presentation.BasicControls.ColorControls
{
  public class SwatchPalette : BindableObject, ISmartComboBoxItem, ICloneable
  {
    private string _name = String.Empty;
    /// <summary>
    /// Raises a change notification only when the value actually differs.
    /// </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        if (_name == value)
          return;
        _name = value;
        RaiseThisPropertyChanged("Name");
      }
    }

		/// <summary>
		/// Plain property without change notification.
		/// </summary>
		public bool Locked { get; set; }

		private ObservableCollection<Swatch> _swatches = new ObservableCollection<Swatch>();
    public ObservableCollection<Swatch> Swatches
    {
      get
      {
        return _swatches;
      }
      private set
      {
        _swatches = value;
        RaiseThisPropertyChanged("Swatches");
      }
    }

    // constructor
    private SwatchPalette()
    {
    }


    // init costructor
    public SwatchPalette(bool createDummySwatch )
    {
      // A new palette can start with one dummy swatch; the private constructor used by Clone
      // starts empty.
      if(createDummySwatch)
      {
        Swatches.Add(CreateDummySwatch());
      }
    }

    // clone the current swatch palette
    public object Clone()
    {
      SwatchPalette clonedSwatchPalette = new SwatchPalette
      {
        Name = Name,
				Locked = Locked
      };

      ObservableCollection<Swatch> clonedSwatches = new ObservableCollection<Swatch>();

      foreach (Swatch swatch in Swatches)
      {
        clonedSwatches.Add(swatch.Clone() as Swatch);
      }

      // Assigned through the private setter, which raises a Swatches change on the clone.
      clonedSwatchPalette.Swatches = clonedSwatches;

      return clonedSwatchPalette;
    }

    public void AddUniqueSwatches(IEnumerable<Swatch> swatches)
    {
      if(swatches == null)
      {
        return;
      }

      foreach(Swatch s in swatches)
      {
        // Checks against the live collection, so a color repeated inside the input is added only
        // once; for example, red, red, blue into an empty palette yields red, blue.
        if(Swatches.All(swatch => swatch.Color != s.Color))
        {
          Swatches.Add(s);
        }
      }
    }

    public void AddColorToPallet(Color color)
    {
      Swatches.Add(Swatch.FromColor(color));
    }

    public void ReplaceSwatchAtIndexWithAddedColor(int swatchIndex, Color color)
    {
      // Out-of-range indexes are ignored rather than thrown.
      if (swatchIndex < 0 || swatchIndex >= Swatches.Count)
      {
        return;
      }

      // Removing then inserting keeps the position, raising a remove and an add notification
      // rather than a replace.
      Swatches.RemoveAt(swatchIndex);
      Swatches.Insert(swatchIndex, Swatch.FromColor(color));
    }

    public void RemoveSwatchAtIndexFromPallet(int swatchIndex)
    {
      if (swatchIndex < 0 || swatchIndex >= Swatches.Count)
      {
        return;
      }

      Swatches.RemoveAt(swatchIndex);
    }

    public void AddSwatchToPallet(Swatch swatch)
    {
      Swatches.Add(swatch);
    }

    public static Swatch CreateDummySwatch()
    {
      return Swatch.FromColorAndName(Colors.Transparent, String.Empty);
    }

    public static bool IsDummySwatch( Swatch swatch )
    {
      // All three conditions must hold: a null swatch, a named transparent swatch or an unnamed
      // colored one is not a dummy.
      return swatch != null && swatch.Color == Colors.Transparent && String.IsNullOrEmpty(swatch.Name);
    }
  }
}
