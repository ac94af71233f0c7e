/*
 * Exposes a dictionary of key combinations to action descriptions, seeded with two entries.
 * Replacing Entries raises a change notification, but adding to the existing dictionary does not.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	using System.Collections.Generic;

	public class HotKeysViewModel : BaseViewModel
	{
		private Dictionary<string, string> entries;

		public Dictionary<string, string> Entries
		{
			get
			{
				return this.entries;
			}

			set
			{
				this.entries = value;
				this.RaiseThisPropertyChanged("Entries");
			}
		}

		public HotKeysViewModel()
		{
			this.entries = new Dictionary<string, string>();
			this.entries.Add("Ctrl-A", "Select All");
			this.entries.Add("Ctrl-5", "Easy Mode");
		}
	}

}
