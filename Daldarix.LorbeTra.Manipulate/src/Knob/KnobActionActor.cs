/*
 * Builds a fixed tree of command actions, grouped into menu nodes under one root, and runs a leaf
 * of that tree when asked by its id. The constructor fills SupportedActions once and never changes
 * it afterwards. ExecuteActionCommand searches that tree for an ActionLeaf with the given id,
 * checks CanExecute with the leaf's stored parameter, and then executes the command. The private
 * CreateCommandAction overloads build every leaf. The id comes from the command's Name, and the
 * label comes from either the command's own Text or a supplied localized string. The
 * multi-viewport variant adds the view type to the id, so several leaves can share one command and
 * still be found apart.
 */
using System;
using System.Windows.Input;

using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using static Daldarix.Common.Interaction.Connexion.ConnexionActionEventArgs;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ContextMenuResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.LocalizationResources.TooltipResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Commands;

namespace Daldarix.LorbeTra.Manipulate.Knob
{
    /// <summary>
    /// This class acts upon a knob event (from the SpaceNavigator).
    /// </summary>
    public class KnobActionActor : IKnobActionActor, IKnobActor
    {
        /// <summary>
        /// The product settings.
        /// </summary>
        private readonly IComposerProductSettings _productSettings;

        /// <summary>
        /// Builds the whole action tree up front. The order of the AddChild calls sets the order of
        /// the children under each node. Every menu is an ActionNode with a fixed id, and every
        /// command is an ActionLeaf made by one of the helper overloads below.
        /// </summary>
        public KnobActionActor( IComposerProductSettings productSettings )
        {
            _productSettings = productSettings;
            // The root uses the id "Default" and takes its label from the product SKU's full name.
            // SkuSettings must therefore be non-null here, or construction fails with a
            // NullReferenceException.
            SupportedActions = new TreeNode<ActionBase>( new ActionRoot( "Default", productSettings.SkuSettings.ProductSkuFullName ) );

            // Menu-item resources mark the access key with a leading underscore. TrimStart removes
            // leading underscores only, so a label "_X" becomes "X" and any later underscores
            // stay.
            var fileMenu = SupportedActions.AddChild( new ActionNode( "VizFileMenu", MainResource.M_File_MenuItem.TrimStart( '_' ) ) );
            // ApplicationCommands get an explicit localized label from the resources rather than
            // the command's own Text. The leaf id is still the command's Name.
            fileMenu.AddChild( CreateCommandAction( ApplicationCommands.New, MainResource.MW_File_New ) );
            fileMenu.AddChild( CreateCommandAction( ApplicationCommands.Open, MainResource.MW_File_Open ) );
            fileMenu.AddChild( CreateCommandAction( ApplicationCommands.Save, MainResource.MW_File_Save ) );
            fileMenu.AddChild( CreateCommandAction( ApplicationCommands.SaveAs, MainResource.MW_File_SaveAs ) );
            // With no label argument, the leaf's label is the command's Text and its id is the
            // command's Name. This goes through the RoutedUICommand overload, which casts the
            // command if needed.
            fileMenu.AddChild( CreateCommandAction( MainCommands.Import ) );
            fileMenu.AddChild( CreateCommandAction( MainCommands.ReimportExisting ) );
            fileMenu.AddChild( CreateCommandAction( MainCommands.Export ) );
            fileMenu.AddChild( CreateCommandAction( MainCommands.ExportSelected ) );
            fileMenu.AddChild( CreateCommandAction( ApplicationCommands.Close, CommonResource.C_Close ) );
            fileMenu.AddChild( CreateCommandAction( MainCommands.Exit ) );

            var editMenu = SupportedActions.AddChild( new ActionNode( "VizEditMenu", MainResource.M_Edit_MenuItem.TrimStart( '_' ) ) );
            editMenu.AddChild( CreateCommandAction( ApplicationCommands.Undo, CommonResource.C_Undo ) );
            editMenu.AddChild( CreateCommandAction( ApplicationCommands.Redo, CommonResource.C_Redo ) );
            editMenu.AddChild( CreateCommandAction( ApplicationCommands.Copy, CommonResource.C_Copy ) );
            editMenu.AddChild( CreateCommandAction( ApplicationCommands.Paste, CommonResource.C_Paste ) );
            editMenu.AddChild( CreateCommandAction( ApplicationCommands.Delete, CommonResource.C_Delete ) );
            editMenu.AddChild( CreateCommandAction( ApplicationCommands.SelectAll, CommonResource.C_Select_All ) );
            editMenu.AddChild( CreateCommandAction( BasicCommands.DeselectAll ) );

            var viewMenu = SupportedActions.AddChild( new ActionNode( "VizViewMenu", MainResource.M_View_MenuItem.TrimStart( '_' ) ) );
            viewMenu.AddChild( CreateCommandAction( ViewCommands.ToggleEasyMode ) );
            viewMenu.AddChild( CreateCommandAction( ViewportCommands.ToggleRaytracer ) );
            viewMenu.AddChild( CreateCommandAction( ViewportCommands.ToggleRenderingPaused ) );
            // This submenu is itself a child ActionNode of the view menu, so its leaves sit one
            // level deeper than the other commands.
            var multiViewMenu = viewMenu.AddChild( new ActionNode( "VizViewMultiViewportsSubmenu", MainResource.MW_Multi_Viewports_Header ) );
            // The four multi-viewport leaves share one command and pass the ViewportViewType as
            // their parameter. Their ids differ only by suffix: the Single leaf gets the command's
            // Name followed by "Single".
            multiViewMenu.AddChild( CreateMultiViewportCommandAction( ViewportCommands.SelectMultiViewportViewType, ViewportViewType.Single, MainResource.MW_Single_Header ) );
            multiViewMenu.AddChild( CreateMultiViewportCommandAction( ViewportCommands.SelectMultiViewportViewType, ViewportViewType.DualHorizontal, MainResource.MW_Dual_Horizontal_Viewports_Header ) );
            multiViewMenu.AddChild( CreateMultiViewportCommandAction( ViewportCommands.SelectMultiViewportViewType, ViewportViewType.QuadOrtho, MainResource.MW_Four_Ortho_Viewports_Header ) );
            multiViewMenu.AddChild( CreateMultiViewportCommandAction( ViewportCommands.SelectMultiViewportViewType, ViewportViewType.Quad, MainResource.MW_Four_Viewports_Header ) );
            viewMenu.AddChild( CreateCommandAction( ViewportCommands.ToggleShowHUD ) );
            viewMenu.AddChild( CreateCommandAction( MainCommands.ShowDocument ) );
            viewMenu.AddChild( CreateCommandAction( MainCommands.ShowTimeline ) );
            viewMenu.AddChild( CreateCommandAction( MainCommands.ShowQueue ) );
            viewMenu.AddChild( CreateCommandAction( MainCommands.ToggleShowCameraPanel ) );
            viewMenu.AddChild( CreateCommandAction( MainCommands.ToggleFullScreen ) );
            viewMenu.AddChild( CreateCommandAction( MainCommands.TogglePresentationMode ) );

            var projectMenu = SupportedActions.AddChild( new ActionNode( "VizProjectMenu", MainResource.M_Project_MenuItem.TrimStart( '_' ) ) );
            projectMenu.AddChild( CreateCommandAction( ViewCommands.ModelMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewCommands.MaterialMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewCommands.SceneMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewCommands.CameraMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewCommands.LibraryMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewportCommands.PreviousSelectionMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewportCommands.NextSelectionMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewportCommands.PreviousTransformMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewportCommands.NextTransformMode ) );
            projectMenu.AddChild( CreateCommandAction( ViewportCommands.NextCameraMode ) );
            projectMenu.AddChild( CreateCommandAction( MainCommands.RemoveUnreferencedItems ) );

            var toolsMenu = SupportedActions.AddChild( new ActionNode( "VizToolsMenu", MainResource.M_Tools_MenuItem.TrimStart( '_' ) ) );
            toolsMenu.AddChild( CreateCommandAction( MainCommands.Screenshot ) );
            toolsMenu.AddChild( CreateCommandAction( MainCommands.Render ) );
            toolsMenu.AddChild( CreateCommandAction( MainCommands.ShowOptions ) );

            // This label and the other non-menu-item labels below come from common resources,
            // which have no underscore to trim. They are used as they are.
            var modelsMenu = SupportedActions.AddChild( new ActionNode( "VizModelsMenu", CommonResource.C_Models ) );
            modelsMenu.AddChild( CreateCommandAction( ModelCommands.Import, MainResource.M_Import_Model_2 ) );
            modelsMenu.AddChild( CreateCommandAction( CutPlaneCommands.NewCutPlane ) );
            modelsMenu.AddChild( CreateCommandAction( ModelCommands.ShowAllModelsAndParts ) );
            modelsMenu.AddChild( CreateCommandAction( ModelCommands.SelectPartToSplit ) );

            var materialsMenu = SupportedActions.AddChild( new ActionNode( "VizMaterialsMenu", CommonResource.C_Appearances ) );
            materialsMenu.AddChild( CreateCommandAction( MaterialCommands.NewAppearance ) );
            materialsMenu.AddChild( CreateCommandAction( DecalCommands.NewDecal ) );
            materialsMenu.AddChild( CreateCommandAction( MaterialCommands.UnifyIdenticalMaterials ) );
            materialsMenu.AddChild( CreateCommandAction( MaterialCommands.UnifyIdenticalTextures ) );
            materialsMenu.AddChild( CreateCommandAction( MaterialCommands.RefreshAllTexturesFromDisk ) );

            var scenesMenu = SupportedActions.AddChild( new ActionNode( "VizScenesMenu", CommonResource.C_Scenes ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.New ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.NewHdrLightStudio ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.NewSky ) );
            scenesMenu.AddChild( CreateCommandAction( LightCommands.NewLight ) );
            scenesMenu.AddChild( CreateCommandAction( BackplateCommands.New ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.DecreaseBrightnessCoarse ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.IncreaseBrightnessCoarse ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.ToggleFlattenGround ) );
            // The visibility toggle reuses a node-properties label, not the command's own Text.
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.ToggleVisible, NodePropertiesResource.BNV_Show_Environment_Image_Content ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.DecreaseGammaFine ) );
            scenesMenu.AddChild( CreateCommandAction( EnvironmentCommands.IncreaseGammaFine ) );

            var camerasMenu = SupportedActions.AddChild( new ActionNode( "VizCamerasMenu", CommonResource.C_Cameras ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.NewCamera, MainResource.M_New_Camera ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.Load ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.SaveCurrent, CommonResource.C_Save_Camera_File ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.Next ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.Previous ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.Reset, ContextMenuResource.CM_Reset_Camera ) );
            camerasMenu.AddChild( CreateCommandAction( CameraCommands.ToggleLocked ) );
            camerasMenu.AddChild( CreateCommandAction( ViewCommands.LookAtSelection ) );

            var animationsMenu = SupportedActions.AddChild( new ActionNode( "VizAnimationsMenu", CommonResource.C_Animations ) );
            animationsMenu.AddChild( CreateCommandAction( AnimationCommands.PlayAnimation ) );
            animationsMenu.AddChild( CreateCommandAction( AnimationCommands.PauseAnimation ) );
            animationsMenu.AddChild( CreateCommandAction( AnimationCommands.StopAnimation ) );
            animationsMenu.AddChild( CreateCommandAction( AnimationCommands.CreateKeyframeForSelection ) );
            animationsMenu.AddChild( CreateCommandAction( AnimationCommands.CreateKeyframeForCurrentCamera ) );
            animationsMenu.AddChild( CreateCommandAction( AnimationCommands.CreateRotationAnimationForSelection ) );

            var configurationsMenu = SupportedActions.AddChild( new ActionNode( "VizConfigurationsMenu", MainResource.M_Configurations ) );
            configurationsMenu.AddChild( CreateCommandAction( ConfigurationCommands.New ) );
            configurationsMenu.AddChild( CreateCommandAction( ConfigurationCommands.NextConfiguration ) );
            configurationsMenu.AddChild( CreateCommandAction( ConfigurationCommands.PrevConfiguration ) );
            configurationsMenu.AddChild( CreateCommandAction( ConfigurationCommands.NoConfiguration ) );

            var modelSetsMenu = SupportedActions.AddChild( new ActionNode( "VizModelSetsMenu", MainResource.MM_Model_Sets ) );
            modelSetsMenu.AddChild( CreateCommandAction( ConfigurationCommands.NewModelSet ) );
            modelSetsMenu.AddChild( CreateCommandAction( ConfigurationCommands.NextModelSet ) );
            modelSetsMenu.AddChild( CreateCommandAction( ConfigurationCommands.PreviousModelSet ) );

            var helpMenu = SupportedActions.AddChild( new ActionNode( "VizHelpMenu", MainResource.MW_Help_MenuItem.TrimStart( '_' ) ) );
            // Help is the only leaf here that takes its label from a help-specific main resource.
            helpMenu.AddChild( CreateCommandAction( ApplicationCommands.Help, MainResource.MW_Help_VisualizeHelp ) );
            helpMenu.AddChild( CreateCommandAction( MainCommands.OpenTutorialOverview ) );
            helpMenu.AddChild( CreateCommandAction( MainCommands.ShowWhatsNew ) );
            helpMenu.AddChild( CreateCommandAction( MainCommands.ShowHotKeys ) );
        }

        /// <inheritdoc />
        public ITreeNode<ActionBase> SupportedActions { get; }

        /// <inheritdoc />
        public bool ExecuteActionCommand( string id )
        {
            // The predicate requires an ActionLeaf, so a menu ActionNode can never match, even if
            // it has the same id. An unknown id yields null and the method returns false.
            var command = SupportedActions.FindNode( x => x is ActionLeaf && x.Id == id );
            if( command is null )
                return false;

            // The try block covers the cast, CanExecute and Execute. Any exception thrown by a
            // command handler is logged and turned into a false result instead of leaving this
            // method.
            try
            {
                // Determine if the action can be executed
                // The reason we use this method is to pass the parameter (if there's one) early, so the controller that receive the command can create data accordingly
                // The best example of this is the multi viewport change, where the command has to be executed with the view type as a parameter
                var action = command.Data as ActionLeaf;
                // Passing null as the target of a RoutedCommand makes WPF route it from the
                // element that has keyboard focus. Which handler runs therefore depends on the
                // focus at call time.
                var command2 = action.Command;
                // The method returns true whenever a leaf was found and nothing threw, even if
                // CanExecute returned false and the command was not executed.
                if( command2.CanExecute( action.Parameter, null ) )
                    command2.Execute( action.Parameter, null );

                return true;
            }
            catch( Exception ex )
            {
                // Failures are logged at Info level, with the exception attached.
                Log.Info( "Failed to execute command action: ", ex );
                return false;
            }
        }

        /// <summary>
        /// The cast lets RoutedCommand-typed commands reach the overload that reads Text. A null
        /// command passes the cast as null. A RoutedCommand that is not a RoutedUICommand throws
        /// InvalidCastException while the constructor is running.
        /// </summary>
        private static ActionLeaf CreateCommandAction( RoutedCommand command ) => CreateCommandAction( (RoutedUICommand)command );

        private static ActionLeaf CreateCommandAction( RoutedUICommand command )
        {
            // A null command produces a null leaf instead of an exception at this point.
            if( command == null )
                return null;

            // The leaf id is the command's Name and the label is its Text. For example, a command
            // whose Name is "Render" is found by ExecuteActionCommand("Render").
            return CreateCommandAction( command, command.Name, command.Text );
        }

        /// <summary>
        /// Used when the label comes from the resources. The id is still taken from the command's
        /// Name, so looking a command up by id does not depend on the current language.
        /// </summary>
        private static ActionLeaf CreateCommandAction( RoutedCommand command, string localizedLabel )
        {
            if( command == null )
                return null;

            return CreateCommandAction( command, command.Name, localizedLabel );
        }

        private static ActionLeaf CreateMultiViewportCommandAction( RoutedCommand command, ViewportViewType type, string localizedLabel )
        {
            // Format "g" gives the enum member's name. DualHorizontal therefore yields the id Name
            // + "DualHorizontal", which keeps the four leaves built from one command distinct.
            return CreateCommandAction( command, command.Name + type.ToString( "g" ), localizedLabel, type );
        }

        private static ActionLeaf CreateCommandAction( RoutedCommand command, string id, string localizedLabel, object parameter = null )
        {
            // The localized label fills both text arguments of ActionLeaf. The parameter defaults
            // to null, so ordinary leaves call CanExecute and Execute with null, and only the
            // multi-viewport leaves carry a view type.
            return new ActionLeaf( id, localizedLabel, localizedLabel, command, parameter );
        }
    }
}
