/*
 * Describes one selectable render-pass option: a display name, a render-layer value and the
 * rendering methods it applies to. Only the selection flag notifies bindings, and ToString returns
 * the name so lists show it.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
	public class RenderPassesOptionsViewModel : BindableObject, ISelectable
    {
		private bool isSelected;

		public string Name
		{
			get;
			set;
		}

		public RenderLayers Value
		{
			get;
			set;
		}

      public IEnumerable<RenderingMethodEnum> Methods
      {
         get;
         set;
      }

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				// Skips the notification when the value is unchanged, so setting the same
				// selection again raises nothing.
				if (isSelected != value)
				{
					isSelected = value;
					RaiseThisPropertyChanged("IsSelected");
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}
    }
}
