/*
 * Holds on-or-off choices for six groups (general, transform, advanced, stereo, filters and
 * sunlight). Each group has a flag saying whether it is available. The select-all and select-none
 * commands change only the available groups. Every Do setter raises a change notification, even
 * when the value is unchanged.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Presentation.BasicControls;
using System.Windows.Input;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	public class EasyCopyPasteViewModel : BindableObject
	{
		/// <summary>
		/// The availability flags are plain auto-properties that raise no notification, so later
		/// changes are not seen by bindings.
		/// </summary>
		public bool IsGeneralAvailable { get; set; }
		public bool IsTransformAvailable { get; set; }
		public bool IsAdvancedAvailable { get; set; }
		public bool IsStereoAvailable { get; set; }
		public bool IsFiltersAvailable { get; set; }
		public bool IsSunlightAvailable { get; set; }
		ICommand _selectAllCommand;
		public ICommand SelectAllCommand
		{
			get
			{
				// The command is built on first access and cached by the ?? assignment.
				return _selectAllCommand ?? (_selectAllCommand = new RelayCommand(param =>
					{
						// Unavailable groups keep their current choice. For example, if only
						// general and sunlight are available, DoGeneral and DoSunlight become true
						// and the other four are left as they were.
						if (IsGeneralAvailable)
							DoGeneral = true;
						if (IsAdvancedAvailable)
							DoAdvanced = true;
						if (IsStereoAvailable)
							DoStereo = true;
						if (IsFiltersAvailable)
							DoFilters = true;
						if (IsSunlightAvailable)
							DoSunlight = true;
						if (IsTransformAvailable)
							DoTransform = true;
					}));
			}
		}
		ICommand _selectNoneCommand;
		public ICommand SelectNoneCommand
		{ 
			get
			{
				// Mirrors select-all: it clears only the available groups and leaves the others
				// unchanged.
				return _selectNoneCommand ?? (_selectNoneCommand = new RelayCommand(param =>
					{
						if (IsGeneralAvailable)
							DoGeneral = false;
						if (IsAdvancedAvailable)
							DoAdvanced = false;
						if (IsStereoAvailable)
							DoStereo = false;
						if (IsFiltersAvailable)
							DoFilters = false;
						if (IsSunlightAvailable)
							DoSunlight = false;
						if (IsTransformAvailable)
							DoTransform = false;
					}));
			}
		}
		
		bool _doGeneral;
		public bool DoGeneral
		{
			get { return _doGeneral; }
			set
			{
				// There is no equality check, so every assignment notifies, including the repeated
				// ones made by the two commands.
				_doGeneral = value;
				RaiseThisPropertyChanged("DoGeneral");
			}
		}
		
		bool _doTransform;
		public bool DoTransform
		{
			get { return _doTransform; }
			set
			{
				_doTransform = value;
				RaiseThisPropertyChanged("DoTransform");
			}
		}
		
		bool _doAdvanced;
		public bool DoAdvanced
		{
			get { return _doAdvanced; }
			set
			{
				_doAdvanced = value;
				RaiseThisPropertyChanged("DoAdvanced");
			}
		}
		
		bool _doStereo;
		public bool DoStereo
		{
			get { return _doStereo; }
			set
			{
				_doStereo = value;
				RaiseThisPropertyChanged("DoStereo");
			}
		}
		
		bool _doFilters;
		public bool DoFilters
		{
			get { return _doFilters; }
			set
			{
				_doFilters = value;
				RaiseThisPropertyChanged("DoFilters");
			}
		}
		
		bool _doSunlight;
		public bool DoSunlight
		{
			get { return _doSunlight; }
			set
			{
				_doSunlight = value;
				RaiseThisPropertyChanged("DoSunlight");
			}
		}

	}
}
