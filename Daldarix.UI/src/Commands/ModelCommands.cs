using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.UICommandResources;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// App Model related commands
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public static class ModelCommands
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the vehicle builder orientation
        /// </summary>
        public static VehicleBuilderOrientation BuilderOrientation { get; set; }

        #endregion


        #region Public Fields

        /// <summary>
        /// Imports the specified model
        /// </summary>
        public static readonly RoutedCommand Import =
            new RoutedUICommand(CommonResource.C_Import, "ImportModel", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Arc
        /// </summary>
        public static readonly RoutedCommand CreateArc =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Arc_Command, "CreateArc", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Arrow
        /// </summary>
        public static readonly RoutedCommand CreateArrow =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Arrow_Command, "CreateArrow", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Box
        /// </summary>
        public static readonly RoutedCommand CreateBox =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Box_Command, "CreateBox", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Circle
        /// </summary>
        public static readonly RoutedCommand CreateCircle =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Circle_Command, "CreateCircle", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Cone
        /// </summary>
        public static readonly RoutedCommand CreateCone =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Cone_Command, "CreateCone", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Cube
        /// </summary>
        public static readonly RoutedCommand CreateCube =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Cube_Command, "CreateCube", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Cylinder
        /// </summary>
        public static readonly RoutedCommand CreateCylinder =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Cylinder_Command, "CreateCylinder", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Line
        /// </summary>
        public static readonly RoutedCommand CreateLine =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Line_Command, "CreateLine", typeof (ModelCommands));

        /// <summary>
        /// Creates a new LineSquare
        /// </summary>
        public static readonly RoutedCommand CreateLineSquare =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_LineSquare_Command, "CreateLineSquare", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Grid
        /// </summary>
        public static readonly RoutedCommand CreateGrid =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Grid_Command, "CreateGrid", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Gumdrop
        /// </summary>
        public static readonly RoutedCommand CreateGumdrop =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Gumdrop_Command, "CreateGumdrop", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Rounded Gumdrop
        /// </summary>
        public static readonly RoutedCommand CreateRoundGumdrop =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Rounded_Gumdrop_Command, "CreateRoundGumdrop", typeof (ModelCommands));

        /// <summary>
        /// Creates a new OpenCylinder
        /// </summary>
        public static readonly RoutedCommand CreateOpenCylinder =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_OpenCylinder_Command, "CreateOpenCylinder", typeof (ModelCommands));

        /// <summary>
        /// Creates a new OpenBox
        /// </summary>
        public static readonly RoutedCommand CreateOpenBox =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_OpenBox_Command, "CreateOpenBox", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Sphere
        /// </summary>
        public static readonly RoutedCommand CreateSphere =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Sphere_Command, "CreateSphere", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Torus
        /// </summary>
        public static readonly RoutedCommand CreateTorus =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Torus_Command, "CreateTorus", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Tube
        /// </summary>
        public static readonly RoutedCommand CreateTube =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Tube_Command, "CreateTube", typeof (ModelCommands));

        /// <summary>
        /// Creates a new plane
        /// </summary>
        public static readonly RoutedCommand CreatePlane =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Plane_Command, "CreatePlane", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Complex Plane
        /// </summary>
        public static readonly RoutedCommand CreatePlaneHighTes =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Complex_Plane_Command, "CreatePlaneHighTes", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Wall
        /// </summary>
        public static readonly RoutedCommand CreateWall =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Wall_Command, "CreateWall", typeof (ModelCommands));

        /// <summary>
        /// Creates a new Complex Wall
        /// </summary>
        public static readonly RoutedCommand CreateWallHighTes =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Complex_Wall_Command, "CreateWallHighTes", typeof (ModelCommands));

        /// <summary>
        /// Shows all the Models and Parts
        /// </summary>
        public static readonly RoutedCommand ShowAll =
            new RoutedUICommand(UICommandResource.ModelCommands_Show_All_Command, "ShowAll", typeof (ModelCommands));

        /// <summary>
        /// Shows all the Models and Parts
        /// </summary>
        public static readonly RoutedCommand ShowAllModelsAndParts =
            new RoutedUICommand(UICommandResource.ModelCommands_Show_All_Command, "ShowAllModelsAndParts", typeof (ModelCommands));

        /// <summary>
        /// Hides all of the Document's Models and Parts
        /// </summary>
        public static readonly RoutedCommand HideAllModelsAndParts =
            new RoutedUICommand(UICommandResource.ModelCommands_Hide_All_Command, "HideAllModelsAndParts", typeof (ModelCommands));

        /// <summary>
        /// Shows only the selected Model or Part
        /// </summary>
        public static readonly RoutedCommand ShowOnly =
            new RoutedUICommand(UICommandResource.ModelCommands_Show_Only_Command, "ShowOnly", typeof (ModelCommands));

        /// <summary>
        /// Show Previous
        /// </summary>
        public static readonly RoutedCommand ShowPreviousCommand = new RoutedUICommand(UICommandResource.ModelCommands_Show_Previous_Command, "ShowPrevious",
            typeof (ModelCommands), new InputGestureCollection {new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift)});

        /// <summary>
        /// Enables only the selected Models or Parts
        /// </summary>
        public static readonly RoutedCommand EnableOnly =
            new RoutedUICommand(UICommandResource.ModelCommands_Enable_Only_Command, "EnableOnly", typeof (ModelCommands));

        /// <summary>
        /// Enables all the Models and Parts
        /// </summary>
        public static readonly RoutedCommand EnableAllModelsAndParts =
            new RoutedUICommand(UICommandResource.ModelCommands_Enable_Everything_Command, "EnableAllModelsAndParts", typeof (ModelCommands));

        /// <summary>
        /// Mates the parts of the model to the model
        /// </summary>
        public static readonly RoutedCommand MateToModel =
            new RoutedUICommand(UICommandResource.ModelCommands_Mate_to_Model_Command, "MateToModel", typeof (ModelCommands));

        /// <summary>
        /// Connects the parts of the model to the model
        /// </summary>
        public static readonly RoutedCommand ConnectToModel =
            new RoutedUICommand(UICommandResource.ModelCommands_Connect_to_Model_Command, "ConnectToModel", typeof (ModelCommands));

        /// <summary>
        /// Disconnects the parts of the model from the model
        /// </summary>
        public static readonly RoutedCommand DisconnectFromModel =
            new RoutedUICommand(UICommandResource.ModelCommands_Disconnect_from_Model_Command, "DisconnectFromModel", typeof (ModelCommands));

        /// <summary>
        /// Merges the models
        /// </summary>
        public static readonly RoutedCommand MergeModels =
           new RoutedUICommand(UICommandResource.ModelCommands_Merge_Models_Command, "MergeModels", typeof(ModelCommands));

        /// <summary>
        /// Expands all of the items in the model tree
        /// </summary>
        public static readonly RoutedCommand ExpandAll =
            new RoutedUICommand(UICommandResource.ModelCommands_Expand_All_Command, "ExpandAll", typeof (ModelCommands));

        /// <summary>
        /// Collapses all of the items in the model tree
        /// </summary>
        public static readonly RoutedCommand CollapseAll =
            new RoutedUICommand(UICommandResource.ModelCommands_Collapse_All_Command, "CollapseAll", typeof (ModelCommands));

        /// <summary>
        /// Moves the selected Part to a new Part Group
        /// </summary>
        public static readonly RoutedCommand MovePartToNewGroup =
            new RoutedUICommand(UICommandResource.ModelCommands_Move_Part_to_New_Group_Command, "MovePartToNewGroup", typeof (ModelCommands));

        /// <summary>
        /// Selects a part to be split
        /// </summary>
        public static readonly RoutedCommand SelectPartToSplit =
            new RoutedUICommand(UICommandResource.ModelCommands_Select_Part_to_Split_Command, "SelectPartToSplit", typeof (ModelCommands));

        /// <summary>
        /// Cancels the current part split
        /// </summary>
        public static readonly RoutedCommand CancelPartSplitSelection =
            new RoutedUICommand(UICommandResource.ModelCommands_Cancel_Part_Split_Command, "CancelPartSplitSelection", typeof (ModelCommands));

        /// <summary>
        /// Executes the selected part split
        /// </summary>
        public static readonly RoutedCommand ExecutePartSplit =
            new RoutedUICommand(UICommandResource.ModelCommands_Execute_Part_Split_Command, "ExecutePartSplit", typeof (ModelCommands));

        /// <summary>
        /// Bakes the lighting of the selected part (PRT, vertex resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingVertexResPRT =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Fast_PRT_Command, "BakePartLightingVertexResPRT", typeof (ModelCommands));
        
        /// <summary>
        /// Bakes the lighting of the selected part (PRT, low resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingLowResPRT =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Fast_PRT_Command, "BakePartLightingLowResPRT", typeof (ModelCommands));
        
        /// <summary>
        /// Bakes the lighting of the selected part (PRT, medium resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingMidResPRT =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Normal_PRT_Command, "BakePartLightingMidResPRT", typeof (ModelCommands));
        
        /// <summary>
        /// Bakes the lighting of the selected part (PRT, high resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingHighResPRT =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Quality_PRT_Command, "BakePartLightingHighResPRT", typeof (ModelCommands));

        /// <summary>
        /// Bakes the lighting of the selected part (AO, vertex resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingVertexResAO =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Fast_Command, "BakePartLightingVertexRes", typeof (ModelCommands));
        
        /// <summary>
        /// Bakes the lighting of the selected part (AO, low resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingLowResAO =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Fast_Command, "BakePartLightingLowResAO", typeof (ModelCommands));
        
        /// <summary>
        /// Bakes the lighting of the selected part (AO, medium resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingMidResAO =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Normal_Command, "BakePartLightingMidResAO", typeof (ModelCommands));
        
        /// <summary>
        /// Bakes the lighting of the selected part (AO, high resolution)
        /// </summary>
        public static readonly RoutedCommand BakePartLightingHighResAO =
            new RoutedUICommand(UICommandResource.ModelCommands_Bake_Lighting_Quality_Command, "BakePartLightingHighResAO", typeof (ModelCommands));

        /// <summary>
        /// Clears the baked lighting data of the selected part
        /// </summary>
        public static readonly RoutedCommand BakePartClear =
            new RoutedUICommand(UICommandResource.ModelCommands_Clear_Baked_Lighting_Data_Command, "BakePartClear", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to wheels
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToWheels =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Command, "ConvertPartsToWheels", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected parts to calipers
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToCalipers =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Calipers_from_Parts_Command, "ConvertCalipersToWheels", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to wheels
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToWheelsPX =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Positive_X_Command, "ConvertPartsToWheelsPX", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to calipers
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToCalipersPX =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Calipers_from_Parts_Positive_X_Command, "ConvertCalipersToWheelsPX", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to wheels
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToWheelsPZ =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Positive_Z_Command, "ConvertPartsToWheelsPZ", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to calipers
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToCalipersPZ =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Calipers_from_Parts_Positive_Z_Command, "ConvertCalipersToWheelsPZ", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to wheels
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToWheelsNX =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Negative_X_Command, "ConvertPartsToWheelsNX", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to calipers
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToCalipersNX =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Calipers_from_Parts_Negative_X_Command, "ConvertCalipersToWheelsNX", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to wheels
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToWheelsNZ =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Negative_Z_Command, "ConvertPartsToWheelsNZ", typeof (ModelCommands));

        /// <summary>
        /// Converts the selected part to calipers
        /// </summary>
        public static readonly RoutedCommand ConvertPartsToCalipersNZ =
            new RoutedUICommand(UICommandResource.ModelCommands_Create_Calipers_from_Parts_Negative_Z_Command, "ConvertCalipersToWheelsNZ", typeof (ModelCommands));
        
        /// <summary>
        /// Typed as RoutedUICommand rather than RoutedCommand, so callers can read Text without a
        /// cast. The owner type passed is MainCommands, not ModelCommands, so OwnerType reports
        /// MainCommands even though the field lives in this class. The display text is read from
        /// the localized resource once, when this class is first initialized. A later culture
        /// change does not update it.
        /// </summary>
        public static readonly RoutedUICommand ExportBMD = new RoutedUICommand(UICommandResource.MainCommands_Export_BMD_Command, "ExportBMD", typeof (MainCommands));

        /// <summary>
        /// Paired with ExportBMD above, with the same RoutedUICommand field type and the same
        /// MainCommands owner type. A CommandBinding matches on this field's instance, not on its
        /// Name or owner, so a handler must reference ModelCommands.ImportBMD.
        /// </summary>
        public static readonly RoutedUICommand ImportBMD = new RoutedUICommand(UICommandResource.MainCommands_Import_BMD_Command, "ImportBMD", typeof (MainCommands));
        /// <summary>
        /// Shows the Properties Popup for a Project
        /// </summary>
        public static readonly RoutedCommand PropertiesPopup =
            new RoutedUICommand(UICommandResource.MainCommands_Show_Properties_Command, "PropertiesPopup", typeof (ModelCommands));

        /// <summary>
        /// Always shows the Properties Popup for a Project
        /// </summary>
        public static readonly RoutedCommand PropertiesPopupAlways =
            new RoutedUICommand(UICommandResource.MainCommands_Show_Properties_Command, "PropertiesPopupAlways", typeof (ModelCommands));

        /// <summary>
        /// Does not show the Properties Popup for a Project
        /// </summary>
        public static readonly RoutedCommand NoPropertiesPopup =
            new RoutedUICommand(UICommandResource.ModelCommands_Don_t_Show_Properties_Command, "NoPropertiesPopup", typeof (ModelCommands));

        /// <summary>
        /// Changes the Project ImportFile.
        /// </summary>
        public static readonly RoutedCommand RelocateFile =
            new RoutedUICommand(UICommandResource.ModelCommands_Relocate_Import_File_Path_Command, "RelocateImportFile", typeof (ModelCommands));

        /// <summary>
        /// Command for creating a Pattern.
        /// </summary>
        public static readonly RoutedCommand NewPattern = new RoutedUICommand(CommonResource.C_New_Pattern, "NewPattern", typeof (ModelCommands));

        #endregion
    }
}
