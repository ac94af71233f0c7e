using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.UI.Commands;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    /// <summary>
    /// The model commands of a viewport: import, expanding and collapsing a node's tree, and part
    /// splitting, where faces painted in the part splitting mode are split off into a new part.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ModelCommandHandlers : CommandHandlersBase
    {
        private readonly DocumentViewModel documentViewModel;
        private readonly ImportCommandExecutor importCommandExecutor;
        private readonly IManipulateMode manipulateMode;
        private readonly IPartSplittingViewportData partSplittingViewportData;
        private readonly IUserSettings userSettings;
        private readonly INotifications notifications;

        public ModelCommandHandlers(DocumentViewModel documentViewModel, ImportCommandExecutor importCommandExecutor, IManipulateMode manipulateMode,
            IPartSplittingViewportData partSplittingViewportData, IUserSettings userSettings, INotifications notifications)
        {
            this.documentViewModel = documentViewModel;
            this.importCommandExecutor = importCommandExecutor;
            this.manipulateMode = manipulateMode;
            this.partSplittingViewportData = partSplittingViewportData;
            this.userSettings = userSettings;
            this.notifications = notifications;

            commandBindings.Add(new CommandBinding(ModelCommands.Import, importCommandExecutor.ExecuteImport, importCommandExecutor.CanExecuteImport));
            commandBindings.Add(new CommandBinding(ModelCommands.ExpandAll, (sender, e) => SetExpanded(e.Parameter as IPartParentViewModel, true), CanExpandOrCollapse));
            commandBindings.Add(new CommandBinding(ModelCommands.CollapseAll, (sender, e) => SetExpanded(e.Parameter as IPartParentViewModel, false), CanExpandOrCollapse));
            commandBindings.Add(new CommandBinding(ModelCommands.SelectPartToSplit, ExecuteSelectPartToSplit, CanSelectPartToSplit));
            commandBindings.Add(new CommandBinding(ModelCommands.CancelPartSplitSelection, ExecuteCancelPartSplitSelection, CanChangePartSplit));
            commandBindings.Add(new CommandBinding(ModelCommands.ExecutePartSplit, ExecuteExecutePartSplit, CanChangePartSplit));
        }

        private static void CanExpandOrCollapse(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is IPartParentViewModel;
        }

        private static void SetExpanded(IPartParentViewModel node, bool expanded)
        {
            if (node == null)
            {
                return;
            }
            node.IsExpanded = expanded;
            foreach (var child in node.Children)
            {
                SetExpanded(child as IPartParentViewModel, expanded);
            }
        }

        private void CanSelectPartToSplit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        /// <summary>
        /// Parts are split in the base configuration only; elsewhere the user is told so and the
        /// mode stays as it is.
        /// </summary>
        private void ExecuteSelectPartToSplit(object sender, ExecutedRoutedEventArgs e)
        {
            if (documentViewModel.HasCurrentConfiguration)
            {
                notifications.Show(ApplicationLayerResource.MCH_Part_Splitting_Allowed_Base_Configuration, NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }
            manipulateMode.CurrentMode = ManipulateModes.PartSplitting;
        }

        private void CanChangePartSplit(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = manipulateMode.CurrentMode == ManipulateModes.PartSplitting && partSplittingViewportData.CurrentPart != null;
        }

        private void ExecuteCancelPartSplitSelection(object sender, ExecutedRoutedEventArgs e)
        {
            partSplittingViewportData.Reset();
        }

        private void ExecuteExecutePartSplit(object sender, ExecutedRoutedEventArgs e)
        {
            partSplittingViewportData.DoSplit();
            if (userSettings.ClosePartSplitterAfterSplit)
            {
                manipulateMode.CurrentMode = ManipulateModes.None;
            }
        }
    }
}
