/*
 * Declares commands that create, step through, duplicate and delete configurations, manage model
 * sets and scenes, and record visibility, appearance, camera, scene, background and plate settings
 * in either the current configuration or a new one. All are shared RoutedUICommand instances whose
 * work happens in CommandBindings elsewhere, matched by instance through WPF command routing. Most
 * take localized text, and none has a default key gesture. The eleven commands from NextModelSet
 * through SetSelectionMaterialInNewConfiguration give ModelCommands as their owner type; the rest
 * give ConfigurationCommands.
 */
namespace Daldarix.UI.Commands {

    [System.Reflection.Obfuscation(Exclude=true)]
    public static class ConfigurationCommands {
        /// <summary>
        /// The name string is Newconfiguration with a lower-case c. Name reports it exactly as
        /// written, so any comparison against Name must use this spelling.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand New = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_New_Configuration_Command, "Newconfiguration", typeof(ConfigurationCommands));
        /// <summary>
        /// These commands hold no index or wrap-around logic. The stepping order, and what happens
        /// at either end, are decided by whichever binding handles them.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand NextConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Next_Configuration_Command, "NextConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand PrevConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Previous_Configuration_Command, "PrevConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand NoConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_No_Configuration_Command, "NoConfiguration", typeof(ConfigurationCommands));
        /// <summary>
        /// Neither command names its target. Which configuration is deleted or duplicated comes
        /// from the handler or from the command parameter.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand DeleteConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Delete_Configuration_Command, "DeleteConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand DuplicateConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Duplicate_Configuration_Command, "DuplicateConfiguration", typeof(ConfigurationCommands));
        /// <summary>
        /// Uses the literal Edit as display text rather than a resource string. Its text is
        /// therefore fixed in every language and differs from its name, EditComplete.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand EditComplete = new System.Windows.Input.RoutedUICommand("Edit", "EditComplete", typeof(ConfigurationCommands));
        /// <summary>
        /// NewModelSet and NewScene keep ConfigurationCommands as owner, unlike the model-set
        /// commands that follow.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand NewModelSet = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_New_Model_Set_Command, "NewModelSet", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand NewScene = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_New_Scene_Command, "NewScene", typeof(ConfigurationCommands));
        /// <summary>
        /// From here through SetSelectionMaterialInNewConfiguration the owner type is
        /// ModelCommands, even though the fields live in this class. OwnerType reports
        /// ModelCommands, while code still reaches each instance through these fields.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand NextModelSet = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Next_Model_Set_Command, "NextCurrentModelSet", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand PreviousModelSet = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Previous_Model_Set_Command, "PreviousCurrentModelSet", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand DeleteModelSet = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Delete_Model_Set_Command, "DeleteModelSet", typeof(ModelCommands));
        /// <summary>
        /// RenameModelSet and SmartComboBoxRenameModelSet are separate instances with separate
        /// names and text. A binding for one neither executes nor enables the other.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand RenameModelSet = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Rename_Model_Set_Command, "RenameModelSet", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand SmartComboBoxRenameModelSet = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_SmartComboBox_Rename_Model_Set_Command, "SmartComboBoxRenameModelSet", typeof(ModelCommands));
        /// <summary>
        /// The selection visibility commands form current/new pairs. Hidden and visible, in current
        /// and in new, make four separately bound commands.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand SetSelectionHiddenInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Hidden_in_Current_Configuration_Command, "SetSelectionHiddenInCurrentConfiguration", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand SetSelectionVisibleInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Visible_in_Current_Configuration_Command, "SetSelectionVisibleInCurrentConfiguration", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand SetSelectionHiddenInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Hidden_in_New_Configuration_Command, "SetSelectionHiddenInNewConfiguration", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand SetSelectionVisibleInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Visible_in_New_Configuration_Command, "SetSelectionVisibleInNewConfiguration", typeof(ModelCommands));
        /// <summary>
        /// Appearance text resources back the two SetSelectionMaterial commands, so the menu
        /// wording differs from the field names. Handlers key on the instance, not on either
        /// string.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand SetSelectionMaterialInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Appearance_in_Current_Configuration_Command, "SetSelectionMaterialInCurrentConfiguration", typeof(ModelCommands));
        public static readonly System.Windows.Input.RoutedCommand SetSelectionMaterialInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Appearance_in_New_Configuration_Command, "SetSelectionMaterialInNewConfiguration", typeof(ModelCommands));
        /// <summary>
        /// From here on, the camera, scene, background and plate setters pair an
        /// InCurrentConfiguration command with an InNewConfiguration one. Each is a separate
        /// instance to bind.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand SetCameraInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Camera_In_Current_Configuration_Command, "SetCameraInCurrentConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetSceneInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Scene_In_Current_Configuration_Command, "SetSceneInCurrentConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetBackgroundInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Background_In_Current_Configuration_Command, "SetBackgroundInCurrentConfiguration", typeof(ConfigurationCommands));
        /// <summary>
        /// SetNoBackgroundPlateInCurrentConfiguration has no InNewConfiguration partner among these
        /// fields. Only the current configuration has a command for setting no background plate.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand SetNoBackgroundPlateInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_No_Background_Plate_In_Current_Configuration_Command, "SetNoBackgroundPlateInCurrentConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetBackgroundPlateInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Background_Plate_In_Current_Configuration_Command, "SetBackgroundPlateInCurrentConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetForegroundPlateInCurrentConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_ForegroundPlate_In_Current_Configuration_Command, "SetForegroundPlateInCurrentConfiguration", typeof(ConfigurationCommands));
        /// <summary>
        /// The InNewConfiguration setters mirror the current-configuration ones above except the
        /// no-background-plate command, and each has its own text resource.
        /// </summary>
        public static readonly System.Windows.Input.RoutedCommand SetCameraInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Camera_In_New_Configuration_Command, "SetCameraInNewConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetSceneInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Scene_In_New_Configuration_Command, "SetSceneInNewConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetBackgroundInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Background_In_New_Configuration_Command, "SetBackgroundInNewConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetBackgroundPlateInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_Background_Plate_In_New_Configuration_Command, "SetBackgroundPlateInNewConfiguration", typeof(ConfigurationCommands));
        public static readonly System.Windows.Input.RoutedCommand SetForegroundPlateInNewConfiguration = new System.Windows.Input.RoutedUICommand(Daldarix.LocalizationResources.UICommandResources.UICommandResource.ConfigurationCommands_Set_ForegroundPlate_In_New_Configuration_Command, "SetForegroundPlateInNewConfiguration", typeof(ConfigurationCommands));
    }

}
