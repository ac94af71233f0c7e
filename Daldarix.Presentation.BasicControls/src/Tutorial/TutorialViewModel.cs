/*
 * Walks a list of tutorial steps for data binding, exposing the current step and two commands.
 * NextCommand advances the index and, like ShowMeCommand, asks the TutorialController to highlight
 * and flash the element named by the current step. Changing the index also raises a change for
 * CurrentStep, so bound views refresh both.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Base.General;

namespace Daldarix.Presentation.BasicControls.Tutorial
{
	[Obfuscation(Exclude = true)]
	public class TutorialViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private readonly TutorialController tutorialController;

		private int currentStepIndex;
		private IList<ITutorialStep> steps;
		private RelayCommand nextCommand;
		private RelayCommand showMeCommand;
		
		public TutorialViewModel(TutorialController tutorialController)
		{
			this.tutorialController = tutorialController;
		}
		
		public int CurrentStepIndex
		{
			get
			{
				return currentStepIndex;
			}
			set
			{
				// If we are already at that step, no need to update.
				if (currentStepIndex != value)
				{
					currentStepIndex = value;
					PropertyChanged.RaiseThisPropertyChanged(this, nameof(CurrentStepIndex));
					PropertyChanged.RaisePropertyChanged(this, nameof(CurrentStep));
				}
			}
		}

		public ITutorialStep CurrentStep
		{
			// Expects Steps to be set and the index to be in range; the index starts at 0.
			get { return steps[currentStepIndex]; }
		}
		
		public IList<ITutorialStep> Steps
		{
			get
			{
				return steps;
			}
			set
			{
				steps = value;
				PropertyChanged.RaiseThisPropertyChanged(this, nameof(Steps));
			}
		}

		private void Next()
		{
			// Stops at the last step: with 3 steps at index 2, 2 + 1 is not below 3, so nothing
			// changes and nothing is highlighted.
			if (currentStepIndex + 1 < steps.Count)
			{
				CurrentStepIndex++;
				ShowMe();
			}
		}

		private void ShowMe()
		{
			// A step with no element key shows only its text, without a highlight.
			if (!string.IsNullOrEmpty(CurrentStep.TutorialElementID))
			{
				tutorialController.HighlightElement(CurrentStep.TutorialElementID);
				tutorialController.FlashElementHighlight();
			}
		}

		public ICommand NextCommand
		{
			get
			{
				return nextCommand ?? (nextCommand = new RelayCommand(param => Next()));
			}
		}

		public ICommand ShowMeCommand
		{
			get
			{
				return showMeCommand ?? (showMeCommand = new RelayCommand(param => ShowMe()));
			}
		}
	}
}
