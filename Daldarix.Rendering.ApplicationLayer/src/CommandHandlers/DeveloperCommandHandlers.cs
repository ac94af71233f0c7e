/*
 * Routes a set of developer and diagnostic commands to their handlers by registering WPF command
 * bindings into the commandBindings collection inherited from CommandHandlersBase. The constructor
 * stores the injected services and then binds each command. The handlers use those services to
 * change the current camera's post-processing mode, set a raster output override on a drawing
 * extension, insert test overlays, dump undo/redo data, switch the UI theme and reset a hint flag.
 * Two handlers read a numeric command parameter from a string and map it to an enum value.
 */
using System;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using static Daldarix.Common.Graphics.Material.MaterialDescription;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using Daldarix.UI.Commands;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    partial class DeveloperCommandHandlers : CommandHandlersBase
    {
        private readonly IMainWindowProvider mainWindowProvider;

        private readonly IUserSettings userSettings;

        /// <summary>
        /// Gives access to the current viewport and to the diagnostics-menu flag that gates the
        /// theme switch.
        /// </summary>
        private readonly MainWindowViewModel mainWindowViewModel;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IRendererApiManager rendererApiManager;
        /// <summary>
        /// Application-level context; handlers pull services such as IChanger and IDeviceManager
        /// from it, while viewport-specific data comes from the viewport's own Context.
        /// </summary>
        private readonly IContext context;

        /// <summary>
        /// All dependencies must be assigned before the bindings are added, because the handlers
        /// read these fields when the commands run.
        /// </summary>
        public DeveloperCommandHandlers(IMainWindowProvider mainWindowProvider,
            IUserSettings userSettings,
            IContext context,
            MainWindowViewModel mainWindowViewModel,
            IUndoRedoManager undoRedoManager,
            IRendererApiManager rendererApiManager)
        {
            this.undoRedoManager = undoRedoManager;
            this.mainWindowViewModel = mainWindowViewModel;
            this.context = context;
            this.mainWindowProvider = mainWindowProvider;
            this.userSettings = userSettings;
            this.rendererApiManager = rendererApiManager;

            commandBindings.Add(new CommandBinding(DeveloperCommands.ResetAllHints, ExecuteResetAllHints));
            commandBindings.Add(new CommandBinding(DeveloperCommands.ThrowException, ExecuteThrowException));
            commandBindings.Add(new CommandBinding(DeveloperCommands.TestOverlays, ExecuteTestOverlays));
            commandBindings.Add(new CommandBinding(DeveloperCommands.OverrideRasterOutput, ExecuteOverrideRasterOutput));
            commandBindings.Add(new CommandBinding(DeveloperCommands.OverridePostProcessing, ExecuteOverridePostProcessing));
            commandBindings.Add(new CommandBinding(DeveloperCommands.DumpUndoRedoDebugData, DoDumpUndoRedoDebugData));
            commandBindings.Add(new CommandBinding(DeveloperCommands.ResetRaytracer, DoResetRaytracer));
            commandBindings.Add(new CommandBinding(DeveloperCommands.TestNotification, DoTestNotification));
            // Only this binding supplies a can-execute handler.
            commandBindings.Add(new CommandBinding(DeveloperCommands.SwitchThemeCommand,  ExecuteSwitchThemeCommand, CanExecuteSwitchThemeCommand));
        }

        private void DoResetRaytracer(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void DoDumpUndoRedoDebugData(object sender, ExecutedRoutedEventArgs e)
        {
            // Delegates entirely to the undo/redo manager; nothing is passed in or returned.
            undoRedoManager.DumpDebugData();
        }

        private void ExecuteOverridePostProcessing(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a string; a non-string parameter fails the cast. Parsing as
            // double and casting to int truncates, so "3" gives 3 and "2.7" gives 2.
            var combinerType = (int)double.Parse((string)e.Parameter);
            var selectedViewport = mainWindowViewModel.CurrentViewport;
            // Currents are read from the selected viewport's context, but the changer comes from
            // the handler's own context.
            var currents = selectedViewport.Context.Get<IProjectCurrents>();
            var changer = context.Get<IChanger>();

            // Without a current camera there is nothing to change, so the command does nothing.
            if (currents.CurrentCamera == null)
            {
                return;
            }

            // Values outside 0 to 9 match no case and leave the camera's post-processing type as
            // it was. For example, "4" selects WhiteBalanceBackgroundMasked.
            switch (combinerType)
            {
                case 0:
                    // The property is named by string, so it must match the camera's property name
                    // exactly.
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.HDR);
                    break;
                case 1:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.None);
                    break;
                case 2:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.Bloom);
                    break;
                case 3:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.WhiteBalance);
                    break;
                case 4:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.WhiteBalanceBackgroundMasked);
                    break;
                case 5:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.EdgeDetect);
                    break;
                case 6:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.LineDrawing);
                    break;
                case 7:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.Clown);
                    break;
                case 8:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.HalfTone);
                    break;
                case 9:
                    changer.ChangeProperty(currents.CurrentCamera, "PostProcessingType", PostProcessingType.AlphaOut);
                    break;
            }
        }

        private void ExecuteOverrideRasterOutput(object sender, ExecutedRoutedEventArgs e)
        {
            // The extension is fetched as a service from the handler's context on each call, and
            // the override is set on that instance.
            var outputOverrideDebugDrawingExtension = context.GetService<OutputOverrideDebugDrawingExtension>();
            // Parsed the same way as in ExecuteOverridePostProcessing, so "5" selects PickId.
            // Values outside 0 to 7 leave the current override in place.
            var combinerType = (int)double.Parse((string)e.Parameter);
            switch (combinerType)
            {
                case 0:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.None;
                    break;
                case 1:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.DepthRange;
                    break;
                case 2:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.NormalCoherence;
                    break;
                case 3:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.DepthOnly;
                    break;
                case 4:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.DiffuseSurface;
                    break;
                case 5:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.PickId;
                    break;
                case 6:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.Selection;
                    break;
                case 7:
                    outputOverrideDebugDrawingExtension.OutputOverride = SpecialOutputEnum.White;
                    break;
            }
        }

        private void ExecuteTestOverlays(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes null as the target when asking the device manager for a device context.
            var deviceContext = context.Get<IDeviceManager>().GetDeviceContextForTarget(null);

            // Two ShadowMap overlays are inserted, differing only in the second argument (0, then
            // 1).
            deviceContext.OverlayPassGenerator.InsertOverlay(Daldarix.LorbeTra.Drawing.Base.OverlayTypes.ShadowMap, 0, 0);
            deviceContext.OverlayPassGenerator.InsertOverlay(Daldarix.LorbeTra.Drawing.Base.OverlayTypes.ShadowMap, 1, 0);
        }

        private void ExecuteThrowException(object sender, ExecutedRoutedEventArgs e)
        {
            // The exception leaves the command handler uncaught here, so it reaches whatever
            // handles exceptions from command execution.
            throw new NotImplementedException();
        }

        private void ExecuteSwitchThemeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var settings = context.Get<ISharedApplicationSettings>();
            // Any value other than "Dark", including "Bright", toggles to "Dark".
            var newTheme = settings.CurrentUITheme.Equals("Dark") ? "Bright" : "Dark";
            // Example: newTheme "Bright" gives a source ending in Themes/BrightTheme.xaml in the
            // Daldarix.Presentation.BasicControls assembly.
            string themeUri = string.Format(@"pack://application:,,,/Daldarix.Presentation.BasicControls;component/Themes/{0}Theme.xaml", newTheme);
            if (settings.CurrentUITheme.Equals(newTheme))
            {
                return;
            }
            
            
            Uri uri = new Uri(themeUri, UriKind.Absolute);

            
            // The old dictionary is removed before the new one is added. The new dictionary is
            // appended, and in WPF later merged dictionaries take precedence during resource
            // lookup.
            System.Windows.Application.Current.Resources.MergedDictionaries.RemoveAt(5);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
            // The setting is updated only after the dictionary swap, so it records the theme that
            // was actually loaded.
            settings.CurrentUITheme = newTheme;
        }

        private void CanExecuteSwitchThemeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // The theme switch is available only while the diagnostics menu is visible.
            e.CanExecute = mainWindowViewModel.IsDiagnosticsMenuVisible;
        }

        private void ExecuteResetAllHints(object sender, ExecutedRoutedEventArgs e)
        {
            // This is the only hint setting this handler touches. Setting it to false undoes a
            // user's choice never to see the model import hint.
            userSettings.NeverShowModelImportHint = false;
        }
    }
}
