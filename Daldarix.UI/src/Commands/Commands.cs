namespace Daldarix.UI.Commands
{
    using System.Reflection;
    using System.Windows.Input;

    using Daldarix.LocalizationResources.CommonResources;
    using Daldarix.LocalizationResources.HotkeyDescriptionResources;
    using Daldarix.LocalizationResources.UICommandResources;

    /// <summary>
    /// ManipulationCommands holds the manipulation commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class ManipulationCommands
    {
        /// <summary>
        /// The move command.
        /// </summary>
        public static readonly RoutedCommand Move = new RoutedUICommand(
            HotkeyDescriptionResource.ManipulationMoveSelection,
            "ManipulationMoveSelection",
            typeof(ManipulationCommands));

        /// <summary>
        /// The rotate command.
        /// </summary>
        public static readonly RoutedCommand Rotate = new RoutedUICommand(
            HotkeyDescriptionResource.ManipulationRotateSelection,
            "ManipulationRotateSelection",
            typeof(ManipulationCommands));

        /// <summary>
        /// The scale command.
        /// </summary>
        public static readonly RoutedCommand Scale = new RoutedUICommand(
            HotkeyDescriptionResource.ManipulationScaleSelection,
            "ManipulationScaleSelection",
            typeof(ManipulationCommands));
    }

    /// <summary>
    /// OutputCommands holds the output commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class OutputCommands
    {
        /// <summary>
        /// The remove job command.
        /// </summary>
        public static readonly RoutedCommand RemoveJob = new RoutedUICommand(
            UICommandResource.OutputCommands_Remove_Job_Command,
            nameof(RemoveJob),
            typeof(OutputCommands));

        /// <summary>
        /// The retrigger job command.
        /// </summary>
        public static readonly RoutedCommand RetriggerJob = new RoutedUICommand(
            UICommandResource.OutputCommands_Retrigger_Job_Command,
            nameof(RetriggerJob),
            typeof(OutputCommands));

        /// <summary>
        /// The reveal the job in the windows explorer command.
        /// </summary>
        public static readonly RoutedCommand RevealJobInExpl = new RoutedUICommand(
            UICommandResource.OutputCommands_Reveal_Job_Command,
            nameof(RevealJobInExpl),
            typeof(OutputCommands));

        /// <summary>
        /// The pause resume rendering command.
        /// </summary>
        public static readonly RoutedCommand PauseResumeRendering = new RoutedUICommand(
            UICommandResource.OutputCommands_Reveal_Job_Command,
            nameof(RevealJobInExpl),
            typeof(OutputCommands));

        /// <summary>
        /// The open output item command.
        /// </summary>
        public static readonly RoutedCommand OpenOutputItem = new RoutedUICommand(
            UICommandResource.OutputCommands_Open_Output_Item_Command,
            nameof(OpenOutputItem),
            typeof(OutputCommands));

        /// <summary>
        /// The open selected output item command
        /// </summary>
        public static readonly RoutedCommand OpenSelectedOutputItem = new RoutedUICommand(
            UICommandResource.OutputCommands_Open_Output_Item_Command,
            nameof(OpenSelectedOutputItem),
            typeof(OutputCommands));

        /// <summary>
        /// The send output to space command.
        /// </summary>
        public static readonly RoutedCommand SendOutputToSpace = new RoutedUICommand(
            UICommandResource.OutputCommands_Send_to_Space_Command,
            nameof(SendOutputToSpace),
            typeof(OutputCommands));

        /// <summary>
        /// The send output image to Swym command.
        /// </summary>
        public static readonly RoutedCommand SendOutputImageToSwym = new RoutedUICommand(
            UICommandResource.OutputCommands_Send_to_Swym_Command,
            nameof(SendOutputImageToSwym),
            typeof(OutputCommands));

        /// <summary>
        /// The relink a lost output item to a render job command.
        /// </summary>
        public static readonly RoutedCommand RelinkOutputItem = new RoutedUICommand(
            UICommandResource.OutputCommands_Relink_Output_Command,
            nameof(RelinkOutputItem),
            typeof(OutputCommands));

        /// <summary>
        /// The next output item command.
        /// </summary>
        public static readonly RoutedCommand NextOutputItem = new RoutedUICommand(
            UICommandResource.OutputCommands_Next_Item_Command,
            nameof(NextOutputItem),
            typeof(OutputCommands));

        /// <summary>
        /// The previous output item command.
        /// </summary>
        public static readonly RoutedCommand PrevOutputItem = new RoutedUICommand(
            UICommandResource.OutputCommands_Prev_Item_Command,
            nameof(PrevOutputItem),
            typeof(OutputCommands));

        /// <summary>
        /// The save current state command.
        /// </summary>
        public static readonly RoutedCommand SaveCurrentState = new RoutedUICommand(
            UICommandResource.OfflineCommands_Save_Current_Image_Command,
            nameof(SaveCurrentState),
            typeof(OutputCommands));

        /// <summary>
        /// The clear jobs command.
        /// </summary>
        public static readonly RoutedCommand ClearJobs = new RoutedUICommand(
            UICommandResource.OutputCommands_Clear_Jobs_Command,
            nameof(ClearJobs),
            typeof(OutputCommands));

        /// <summary>
        /// The clear unreferenced jobs output container command.
        /// </summary>
        public static readonly RoutedCommand ClearUnreferencedJobs = new RoutedUICommand(
            UICommandResource.OutputCommands_Clear_Unreferenced_Jobs_Command,
            nameof(ClearUnreferencedJobs),
            typeof(OutputCommands));
    }

    /// <summary>
    /// The PDM vault commands.
    /// </summary>
    public static class PDMVaultCommands
    {
        /// <summary>
        /// The check out command.
        /// </summary>
        public static readonly RoutedCommand CheckOut = new RoutedUICommand(
            "Checkout",
            "Checkout",
            typeof(PDMVaultCommands));

        /// <summary>
        /// The check in command.
        /// </summary>
        public static readonly RoutedCommand CheckIn = new RoutedUICommand(
            "CheckIn",
            "v",
            typeof(PDMVaultCommands));

        /// <summary>
        /// The undo check out command.
        /// </summary>
        public static readonly RoutedCommand UndoCheckOut = new RoutedUICommand(
            "UndoCheckOut",
            nameof(UndoCheckOut),
            typeof(PDMVaultCommands));

        /// <summary>
        /// Get a version of the file.
        /// </summary>
        public static readonly RoutedCommand GetVersion = new RoutedUICommand(
            "GetVersion",
            nameof(GetVersion),
            typeof(PDMVaultCommands));

        /// <summary>
        /// Get the latest version of the file.
        /// </summary>
        public static readonly RoutedCommand GetLatestVersion = new RoutedUICommand(
            "GetLatestVersion",
            nameof(GetLatestVersion),
            typeof(PDMVaultCommands));

        /// <summary>
        /// Change the state of the part
        /// </summary>
        public static readonly RoutedCommand ChangeState = new RoutedUICommand(
            "ChangeState",
            nameof(ChangeState),
            typeof(PDMVaultCommands));

        /// <summary>
        /// Provide different search paramaters to search the PDM Vault
        /// </summary>
        public static readonly RoutedCommand PdmSearch = new RoutedUICommand(
            "PdmSearch",
            nameof(PdmSearch),
            typeof(PDMVaultCommands));

        /// <summary>
        /// Launch a system Explorer window to the folder holding the file
        /// </summary>
        public static readonly RoutedCommand PdmFileExplorer = new RoutedUICommand(
            "PDMFileExplorer",
            "PDMFileExplorer",
            typeof(PDMVaultCommands));

        /// <summary>
        /// Show the PDM Datacard control
        /// </summary>
        public static readonly RoutedCommand PdmShowDataCard =
            new RoutedUICommand("PdmShowDataCard", nameof(PdmShowDataCard), typeof(PDMVaultCommands));
    }

    /// <summary>
    /// PhysicsCommands holds the physics commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class PhysicsCommands
    {
        /// <summary>
        /// The toggle physics command.
        /// </summary>
        public static readonly RoutedCommand TogglePhysics = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Toggle_Physics_Command,
            nameof(TogglePhysics),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop physics command.
        /// </summary>
        public static readonly RoutedCommand StopPhysics = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Stop_Physics_Command,
            nameof(StopPhysics),
            typeof(PhysicsCommands));

        /// <summary>
        /// The reset physics command.
        /// </summary>
        public static readonly RoutedCommand ResetPhysics = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Reset_Physics_Command,
            nameof(ResetPhysics),
            typeof(PhysicsCommands));

        /// <summary>
        /// The record physics command.
        /// </summary>
        public static readonly RoutedCommand RecordPhysics = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Record_Physics_Command,
            nameof(RecordPhysics),
            typeof(PhysicsCommands));

        /// <summary>
        /// The earthquake command.
        /// </summary>
        public static readonly RoutedCommand ToggleEarthquake = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Toggle_Earthquake_Command,
            nameof(ToggleEarthquake),
            typeof(PhysicsCommands));

        /// <summary>
        /// The throttle front command.
        /// </summary>
        public static readonly RoutedCommand ThrottleFront = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Throttle_Front,
            nameof(ThrottleFront),
            typeof(PhysicsCommands));

        /// <summary>
        /// The throttle reverse command.
        /// </summary>
        public static readonly RoutedCommand ThrottleReverse = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Throttle_Reverse,
            nameof(ThrottleReverse),
            typeof(PhysicsCommands));

        /// <summary>
        /// The steer left command.
        /// </summary>
        public static readonly RoutedCommand SteerLeft = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Steer_Left,
            nameof(SteerLeft),
            typeof(PhysicsCommands));

        /// <summary>
        /// The steer right command.
        /// </summary>
        public static readonly RoutedCommand SteerRight = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Steer_Right,
            nameof(SteerRight),
            typeof(PhysicsCommands));

        /// <summary>
        /// The brake command.
        /// </summary>
        public static readonly RoutedCommand Brake = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Brake,
            nameof(Brake),
            typeof(PhysicsCommands));

        /// <summary>
        /// The hand brake command.
        /// </summary>
        public static readonly RoutedCommand HandBrake = new RoutedUICommand(
            UICommandResource.PhysicsCommands_HandBrake,
            nameof(HandBrake),
            typeof(PhysicsCommands));

        /// <summary>
        /// The apply simulation state command.
        /// </summary>
        public static readonly RoutedCommand ApplySimulationState = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Apply_Simulation_State_Command,
            nameof(ApplySimulationState),
            typeof(PhysicsCommands));

        /// <summary>
        /// The delete simulation state command.
        /// </summary>
        public static readonly RoutedCommand DeleteSimulationState = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Delete_Simulation_State_Command,
            nameof(DeleteSimulationState),
            typeof(PhysicsCommands));

        /// <summary>
        /// The add simulation state command.
        /// </summary>
        public static readonly RoutedCommand AddSimulationState = new RoutedUICommand(
            UICommandResource.PhysicsCommands_Add_Simulation_State_Command,
            nameof(AddSimulationState),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop throttle front command.
        /// </summary>
        public static readonly RoutedCommand StopThrottleFront = new RoutedUICommand(
            nameof(StopThrottleFront),
            nameof(StopThrottleFront),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop throttle reverse command.
        /// </summary>
        public static readonly RoutedCommand StopThrottleReverse = new RoutedUICommand(
            nameof(StopThrottleReverse),
            nameof(StopThrottleReverse),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop steer left command.
        /// </summary>
        public static readonly RoutedCommand StopSteerLeft = new RoutedUICommand(
            nameof(StopSteerLeft),
            nameof(StopSteerLeft),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop steer right command.
        /// </summary>
        public static readonly RoutedCommand StopSteerRight = new RoutedUICommand(
            nameof(StopSteerRight),
            nameof(StopSteerRight),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop brake command.
        /// </summary>
        public static readonly RoutedCommand StopBrake = new RoutedUICommand(
            nameof(StopBrake),
            nameof(StopBrake),
            typeof(PhysicsCommands));

        /// <summary>
        /// The stop hand brake command.
        /// </summary>
        public static readonly RoutedCommand StopHandBrake = new RoutedUICommand(
            nameof(StopHandBrake),
            nameof(StopHandBrake),
            typeof(PhysicsCommands));
    }

    /// <summary>
    /// DecalCommands holds the decal commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class DecalCommands
    {
        /// <summary>
        /// The new decal command.
        /// </summary>
        public static readonly RoutedCommand NewDecal = new RoutedUICommand(
            CommonResource.C_New_Decal,
            nameof(NewDecal),
            typeof(DecalCommands));

        /// <summary>
        /// The decal move up command.
        /// </summary>
        public static readonly RoutedCommand DecalMoveUp = new RoutedUICommand(
            UICommandResource.DecalCommands_Move_Decal_Up_Command,
            nameof(DecalMoveUp),
            typeof(DecalCommands));

        /// <summary>
        /// The decal move down command.
        /// </summary>
        public static readonly RoutedCommand DecalMoveDown = new RoutedUICommand(
            UICommandResource.DecalCommands_Move_Decal_Down_Command,
            nameof(DecalMoveDown),
            typeof(DecalCommands));

        /// <summary>
        /// The decal reload command.
        /// </summary>
        public static readonly RoutedCommand DecalReload = new RoutedUICommand(
            UICommandResource.DecalCommands_Reload_Decal_Command,
            nameof(DecalReload),
            typeof(DecalCommands));

        /// <summary>
        /// The jump to material command.
        /// </summary>
        public static readonly RoutedCommand DecalJumpToMaterial = new RoutedUICommand(
            UICommandResource.DecalCommands_Jump_to_Appearance_Command,
            nameof(DecalJumpToMaterial),
            typeof(DecalCommands));

        /// <summary>
        /// The delete material command.
        /// </summary>
        public static readonly RoutedCommand DecalDeleteMaterial = new RoutedUICommand(
            UICommandResource.DecalCommands_Delete_Appearance_Command,
            nameof(DecalDeleteMaterial),
            typeof(DecalCommands));

        /// <summary>
        /// The load decal texture command.
        /// </summary>
        public static readonly RoutedCommand LoadDecalTexture = new RoutedUICommand(
            UICommandResource.DecalCommands_LoadDecalTexture,
            "DecalLoadTexture",
            typeof(DecalCommands));

        /// <summary>
        /// The load decal mask texture command.
        /// </summary>
        public static readonly RoutedCommand LoadDecalMaskTexture = new RoutedUICommand(
            UICommandResource.DecalCommands_LoadDecalMaskTexture,
            "DecalLoadMaskTexture",
            typeof(DecalCommands));

        /// <summary>
        /// The export decal as an image command.
        /// </summary>
        public static readonly RoutedCommand ExportDecal = new RoutedUICommand(
            UICommandResource.MaterialCommands_Export_Decal,
            nameof(ExportDecal),
            typeof(DecalCommands));

        /// <summary>
        /// The refresh the decal texture when the user changes the file on disk
        /// </summary>
        public static readonly RoutedCommand RefreshDecalTextureFromDisk = new RoutedUICommand(
            UICommandResource.MaterialCommands_Refresh_Decal_Texture_Command,
            nameof(RefreshDecalTextureFromDisk),
            typeof(DecalCommands));

        /// <summary>
        /// The remove decal from part command.
        /// </summary>
        public static readonly RoutedCommand RemoveDecalFromPartCommand = new RoutedUICommand(
            UICommandResource.DecalCommands_Rmove_Decal_Command,
            "RemoveDecal",
            typeof(DecalCommands));
    }

    /// <summary>
    /// The developer commands.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class DeveloperCommands
    {
        /// <summary>
        /// The enable tool tip editing command.
        /// </summary>
        public static readonly RoutedCommand EnableToolTipEditing = new RoutedUICommand(
            "Enable ToolTip Editing",
            nameof(EnableToolTipEditing),
            typeof(DeveloperCommands));

        /// <summary>
        /// The save tool tips file command.
        /// </summary>
        public static readonly RoutedCommand SaveToolTipsFile = new RoutedUICommand(
            "Save ToolTips",
            nameof(SaveToolTipsFile),
            typeof(DeveloperCommands));

        /// <summary>
        /// The show context diagnostics command.
        /// </summary>
        public static readonly RoutedCommand ShowContextDiagnostics = new RoutedUICommand(
            "Show Context Diagnostics",
            nameof(ShowContextDiagnostics),
            typeof(DeveloperCommands));

        /// <summary>
        /// The reset all hints command.
        /// </summary>
        public static readonly RoutedCommand ResetAllHints = new RoutedUICommand(
            "Reset All Hints",
            nameof(ResetAllHints),
            typeof(DeveloperCommands));

        /// <summary>
        /// The thrown unhandled exception command.
        /// </summary>
        public static readonly RoutedCommand ThrowException = new RoutedUICommand(
            "Throw Exception",
            nameof(ThrowException),
            typeof(DeveloperCommands));

        /// <summary>
        /// The overlays test command.
        /// </summary>
        public static readonly RoutedCommand TestOverlays = new RoutedUICommand(
            "Test Drawing Overlays",
            nameof(TestOverlays),
            typeof(DeveloperCommands));

        /// <summary>
        /// The Switch Application theme commands. Allows for testing the current theme against other designs.
        /// </summary>
        public static readonly RoutedCommand SwitchThemeCommand = new RoutedUICommand(
            "Test Theme switch",
            nameof(SwitchThemeCommand).Replace("Command", string.Empty),
            typeof(DeveloperCommands));

        /// <summary>
        /// Explicitly sets the high-quality option to the next raster rendering frame
        /// </summary>
        public static readonly RoutedCommand NextFrameRasterHighQuality = new RoutedUICommand(
            "Next Frame Raster High Quality",
            nameof(NextFrameRasterHighQuality),
            typeof(DeveloperCommands));

        /// <summary>
        /// Allows you to override the raster output quality
        /// </summary>
        public static readonly RoutedCommand OverrideRasterOutput = new RoutedUICommand(
            "Override Raster Output",
            nameof(OverrideRasterOutput),
            typeof(DeveloperCommands));

        /// <summary>
        /// Allows you to override the raster post processing
        /// </summary>
        public static readonly RoutedCommand OverridePostProcessing = new RoutedUICommand(
            "Override Raster Post Processing",
            nameof(OverridePostProcessing),
            typeof(DeveloperCommands));

        /// <summary>
        /// Dumps the UndoRedo Debug info to a file
        /// </summary>
        public static readonly RoutedCommand DumpUndoRedoDebugData = new RoutedUICommand(
            "Dump UndoRedo Debug Data",
            nameof(DumpUndoRedoDebugData),
            typeof(DeveloperCommands));

        /// <summary>
        /// AKA: Clear cache and restart renderer
        /// </summary>
        public static readonly RoutedCommand ResetRaytracer = new RoutedUICommand(
            "Reset raytracer",
            nameof(ResetRaytracer),
            typeof(DeveloperCommands));

        /// <summary>
        /// Triggers a Notification
        /// </summary>
        public static readonly RoutedCommand TestNotification = new RoutedUICommand(
            "Test Notification",
            nameof(TestNotification),
            typeof(DeveloperCommands));

        /// <summary>Shows all part grouping choices for SW</summary>
        public static readonly RoutedCommand ShowAllPartGroupingChoicesForSW = new RoutedUICommand(
            "Show All Part Grouping Choices for SW",
            nameof(ShowAllPartGroupingChoicesForSW),
            typeof(DeveloperCommands));

        /// <summary>
        /// Option that controls how parts are named when imported, using the old (appearance based) naming.
        /// </summary>
        public static readonly RoutedCommand UseOldPartNamingOnImport = new RoutedUICommand(
            "Use old (appearance based) naming for parts",
            nameof(UseOldPartNamingOnImport),
            typeof(DeveloperCommands));

        /// <summary>
        /// An option to allow users to create new (legacy) type appearances instead of tags based appearances.
        /// </summary>
        public static readonly RoutedCommand UseOldAppearanceSystem = new RoutedUICommand(
            "Use old (legacy) appearances when creating new ones",
            nameof(UseOldAppearanceSystem),
            typeof(DeveloperCommands));

        /// <summary>
        /// Allows using the GPU to process images
        /// </summary>
        public static readonly RoutedCommand UseComputeShadersForImageConversion = new RoutedUICommand(
            "Use GPUs to process images",
            nameof(UseComputeShadersForImageConversion),
            typeof(DeveloperCommands));

        /// <summary>
        /// Enables the texture mapping (UV) editor.
        /// </summary>
        public static readonly RoutedCommand EnableUvEditing = new RoutedUICommand(
            "Enable UV editing",
            nameof(EnableUvEditing),
            typeof(DeveloperCommands));

        /// <summary>
        /// Converts a given Bump map into a corresponding Normal map
        /// </summary>
        public static readonly RoutedCommand ConvertBumpToNormal = new RoutedUICommand(
            "Convert a bump map to a normal map",
            nameof(ConvertBumpToNormal),
            typeof(DeveloperCommands));

        /// <summary>
        /// Sets the saving compression level - that's the level of compression used when saving a file.
        /// </summary>
        public static readonly RoutedCommand SetSaveCompressionLevel = new RoutedUICommand(
            "Set saving .zip compression level",
            nameof(SetSaveCompressionLevel),
            typeof(DeveloperCommands));
    }

    /// <summary>
    /// EnvironmentCommands holds the environment commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class EnvironmentCommands
    {
        /// <summary>
        /// The load environment command.
        /// </summary>
        public static readonly RoutedCommand Load = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Load_Environment_Image_Command,
            nameof(Load) + nameof(EnvironmentCommands).Replace("Commands", string.Empty),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The new environment command.
        /// </summary>
        public static readonly RoutedCommand New = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_New_Environment_Image_Command,
            nameof(New) + nameof(EnvironmentCommands).Replace("Commands", string.Empty),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The save selected environment command.
        /// </summary>
        public static readonly RoutedCommand SaveSelected = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Save_Selected_Command,
            nameof(SaveSelected) + nameof(EnvironmentCommands).Replace("Commands", string.Empty),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The - HDR with Light Studio command.
        /// </summary>
        public static readonly RoutedCommand NewHdrLightStudio = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_New_HDR_Light_Studio_Command,
            nameof(NewHdrLightStudio),
            typeof(EnvironmentCommands));

        /// <summary>
        /// the - sky command.
        /// </summary>
        public static readonly RoutedCommand NewSky = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Sunlight_Command,
            nameof(NewSky),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The next environment command.
        /// </summary>
        public static readonly RoutedCommand Next = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Next_Environment_Command,
            nameof(Next) + nameof(EnvironmentCommands).Replace("Commands", string.Empty),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The previous environment command.
        /// </summary>
        public static readonly RoutedCommand Previous = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Previous_Environment_Command,
            nameof(Previous) + nameof(EnvironmentCommands).Replace("Commands", string.Empty),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The decrease brightness fine command.
        /// </summary>
        public static readonly RoutedCommand DecreaseBrightnessFine = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Decrease_Brightness_Fine_Command,
            nameof(DecreaseBrightnessFine),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The increase brightness fine command.
        /// </summary>
        public static readonly RoutedCommand IncreaseBrightnessFine = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Increase_Brightness_Fine_Command,
            nameof(IncreaseBrightnessFine),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The decrease brightness coarse command.
        /// </summary>
        public static readonly RoutedCommand DecreaseBrightnessCoarse = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Decrease_Brightness_Coarse_Command,
            nameof(DecreaseBrightnessCoarse),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The increase brightness coarse command.
        /// </summary>
        public static readonly RoutedCommand IncreaseBrightnessCoarse = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Increase_Brightness_Coarse_Command,
            nameof(IncreaseBrightnessCoarse),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The decrease gamma fine command.
        /// </summary>
        public static readonly RoutedCommand DecreaseGammaFine = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Decrease_Gamma_Fine_Command,
            nameof(DecreaseGammaFine),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The increase gamma fine command.
        /// </summary>
        public static readonly RoutedCommand IncreaseGammaFine = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Increase_Gamma_Fine_Command,
            nameof(IncreaseGammaFine),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The decrease gamma coarse command.
        /// </summary>
        public static readonly RoutedCommand DecreaseGammaCoarse = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Decrease_Gamma_Coarse_Command,
            nameof(DecreaseGammaCoarse),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The increase gamma coarse command.
        /// </summary>
        public static readonly RoutedCommand IncreaseGammaCoarse = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Increase_Gamma_Coarse_Command,
            nameof(IncreaseGammaCoarse),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The toggle visible command.
        /// </summary>
        public static readonly RoutedCommand ToggleVisible = new RoutedUICommand(
            CommonResource.C_Toggle_Environment_Visible,
            "ToggleEnviornmentVisible",
            typeof(EnvironmentCommands));

        /// <summary>
        /// The toggle ground reflections command.
        /// </summary>
        public static readonly RoutedCommand ToggleGroundReflections = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Toggle_Ground_Reflections_Command,
            nameof(ToggleGroundReflections),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The toggle flatten ground command.
        /// </summary>
        public static readonly RoutedCommand ToggleFlattenGround = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Toggle_Flatten_Floor_Command,
            nameof(ToggleFlattenGround),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The toggle ground grid command.
        /// </summary>
        public static readonly RoutedCommand ToggleGroundGrid = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Toggle_Ground_Grid_Command,
            nameof(ToggleGroundGrid),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The reload environment command.
        /// </summary>
        public static readonly RoutedCommand ReloadEnvironmentFromDisk = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Reload_Environment_From_Disk_Command,
            nameof(ReloadEnvironmentFromDisk),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The copy environment settings command.
        /// </summary>
        public static readonly RoutedCommand CopyEnvironmentSettings = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Copy_Environment_Settings_Command,
            nameof(CopyEnvironmentSettings),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The apply environment settings command.
        /// </summary>
        public static readonly RoutedCommand ApplyEnvironmentSettings = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Apply_Environment_Settings_Command,
            nameof(ApplyEnvironmentSettings),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The copy sky settings command.
        /// </summary>
        public static readonly RoutedCommand CopySkySettings = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Copy_Environment_Settings_Command,
            nameof(CopySkySettings),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The apply sky settings command.
        /// </summary>
        public static readonly RoutedCommand ApplySkySettings = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Apply_Environment_Settings_Command,
            nameof(ApplySkySettings),
            typeof(EnvironmentCommands));

        /// <summary>
        /// The save light info command.
        /// </summary>
        public static readonly RoutedCommand SaveSunLightInfo = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Save_SunLightInfo_Command,
            nameof(SaveSunLightInfo),
            typeof(EnvironmentCommands));


        /// <summary>
        /// The select north direction command.
        /// </summary>
        public static readonly RoutedCommand SelectNorthDirection = new RoutedUICommand(
            UICommandResource.EnvironmentCommands_Select_North_Direction_Command,
            nameof(SelectNorthDirection),
            typeof(EnvironmentCommands));
    }

    /// <summary>
    /// EnvironmentAndBackplateCommands holds the environment and backplate commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class EnvironmentAndBackplateCommands
    {
        /// <summary>
        /// The load as either environment or backplate command.
        /// </summary>
        public static readonly RoutedCommand LoadAsEitherEnvironmentOrBackplate = new RoutedUICommand(
            "Load as either Environment or Backplate",
            nameof(LoadAsEitherEnvironmentOrBackplate),
            typeof(EnvironmentAndBackplateCommands));
    }

    /// <summary>
    /// ImageViewerCommands holds the image viewer commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class ImageViewerCommands
    {
        /// <summary>
        /// The previous image command.
        /// </summary>
        public static readonly RoutedCommand PreviousImage = new RoutedUICommand(
            UICommandResource.ImageViewerCommands_Previous_Image_Command,
            nameof(PreviousImage),
            typeof(ImageViewerCommands));

        /// <summary>
        /// The next image command.
        /// </summary>
        public static readonly RoutedCommand NextImage = new RoutedUICommand(
            UICommandResource.ImageViewerCommands_Next_Image_Command,
            nameof(NextImage),
            typeof(ImageViewerCommands));

        /// <summary>
        /// The zoom in command.
        /// </summary>
        public static readonly RoutedCommand ZoomIn = new RoutedUICommand(
            UICommandResource.ImageViewerCommands_Zoom_In_Command,
            nameof(ZoomIn),
            typeof(ImageViewerCommands));

        /// <summary>
        /// The zoom out command.
        /// </summary>
        public static readonly RoutedCommand ZoomOut = new RoutedUICommand(
            UICommandResource.ImageViewerCommands_Zoom_Out_Command,
            nameof(ZoomOut),
            typeof(ImageViewerCommands));

        /// <summary>
        /// The delete command.
        /// </summary>
        public static readonly RoutedCommand Delete = new RoutedUICommand(
            CommonResource.C_Delete,
            nameof(Delete),
            typeof(ImageViewerCommands));

        /// <summary>
        /// The close command.
        /// </summary>
        public static readonly RoutedCommand Close = new RoutedUICommand(
            CommonResource.C_Close,
            nameof(Close),
            typeof(ImageViewerCommands));
    }

    /// <summary>
    /// LibraryCommands holds the library commands as default readonly instances.
    /// We encourage any 3rd Party plugin writer to use these instances so we don't have duplicate Commands
    /// floating around that all do the same thing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class LibraryCommands
    {
        /// <summary>
        /// The show material library command.
        /// </summary>
        public static readonly RoutedCommand ShowMaterialLibrary = new RoutedUICommand(
            UICommandResource.LibraryCommands_Appearance_Library_Command,
            nameof(ShowMaterialLibrary),
            typeof(LibraryCommands));

        /// <summary>
        /// The show environment library command.
        /// </summary>
        public static readonly RoutedCommand ShowEnvironmentLibrary = new RoutedUICommand(
            UICommandResource.LibraryCommands_Environment_Library_Command,
            nameof(ShowEnvironmentLibrary),
            typeof(LibraryCommands));

        /// <summary>
        /// The show plates library command.
        /// </summary>
        public static readonly RoutedCommand ShowPlatesLibrary = new RoutedUICommand(
            UICommandResource.LibraryCommands_Plates_Library_Command,
            nameof(ShowPlatesLibrary),
            typeof(LibraryCommands));

        /// <summary>
        /// The show texture library command.
        /// </summary>
        public static readonly RoutedCommand ShowTextureLibrary = new RoutedUICommand(
            UICommandResource.LibraryCommands_Texture_Library_Command,
            nameof(ShowTextureLibrary),
            typeof(LibraryCommands));
    }
}
