namespace Daldarix.LocalizationResources.OptionsResources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class OptionsResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal OptionsResource() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Daldarix.LocalizationResources.OptionsResources.OptionsResource", typeof(OptionsResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string CTSV_Please_choose_the_type_Text {
            get {
                return ResourceManager.GetString("CTSV_Please_choose_the_type_Text", resourceCulture);
            }
        }
        
        public static string O_Changes_will_take_effect {
            get {
                return ResourceManager.GetString("O_Changes_will_take_effect", resourceCulture);
            }
        }
        
        public static string O_Default_Project {
            get {
                return ResourceManager.GetString("O_Default_Project", resourceCulture);
            }
        }
        
        public static string O_Turntable_Presentation_Options {
            get {
                return ResourceManager.GetString("O_Turntable_Presentation_Options", resourceCulture);
            }
        }
        
        public static string OW_3D_Viewport_Header {
            get {
                return ResourceManager.GetString("OW_3D_Viewport_Header", resourceCulture);
            }
        }
        
        public static string OW_Accelerate_Interactivity_Label {
            get {
                return ResourceManager.GetString("OW_Accelerate_Interactivity_Label", resourceCulture);
            }
        }
        
        public static string OW_Add {
            get {
                return ResourceManager.GetString("OW_Add", resourceCulture);
            }
        }
        
        public static string OW_All_Available_Cameras_Label {
            get {
                return ResourceManager.GetString("OW_All_Available_Cameras_Label", resourceCulture);
            }
        }
        
        public static string OW_Anti_Aliasing_Level_Label {
            get {
                return ResourceManager.GetString("OW_Anti_Aliasing_Level_Label", resourceCulture);
            }
        }
        
        public static string OW_Appearance_Assignment_Preview_Label {
            get {
                return ResourceManager.GetString("OW_Appearance_Assignment_Preview_Label", resourceCulture);
            }
        }
        
        public static string OW_Auto_Camera_Motion_Blur_Checkbox {
            get {
                return ResourceManager.GetString("OW_Auto_Camera_Motion_Blur_Checkbox", resourceCulture);
            }
        }
        
        public static string OW_Auto_Paint_Data_Storage_Label {
            get {
                return ResourceManager.GetString("OW_Auto_Paint_Data_Storage_Label", resourceCulture);
            }
        }
        
        public static string OW_Auto_Paint_Options_Header {
            get {
                return ResourceManager.GetString("OW_Auto_Paint_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Auto_Pause_Label {
            get {
                return ResourceManager.GetString("OW_Auto_Pause_Label", resourceCulture);
            }
        }
        
        public static string OW_Auto_Size_Options_Label {
            get {
                return ResourceManager.GetString("OW_Auto_Size_Options_Label", resourceCulture);
            }
        }
        
        public static string OW_Auto_Size_Turntable_Label {
            get {
                return ResourceManager.GetString("OW_Auto_Size_Turntable_Label", resourceCulture);
            }
        }
        
        public static string OW_Auto_Supersample_Delay_Label {
            get {
                return ResourceManager.GetString("OW_Auto_Supersample_Delay_Label", resourceCulture);
            }
        }
        
        public static string OW_Automatically_open_Queue_Label {
            get {
                return ResourceManager.GetString("OW_Automatically_open_Queue_Label", resourceCulture);
            }
        }
        
        public static string OW_Automatically_Play_Movies_Label {
            get {
                return ResourceManager.GetString("OW_Automatically_Play_Movies_Label", resourceCulture);
            }
        }
        
        public static string OW_AutoReceover_Label {
            get {
                return ResourceManager.GetString("OW_AutoReceover_Label", resourceCulture);
            }
        }
        
        public static string OW_AutoReceover_Textblock_msg {
            get {
                return ResourceManager.GetString("OW_AutoReceover_Textblock_msg", resourceCulture);
            }
        }
        
        public static string OW_Boost_Cluster_has_been_set_Notification {
            get {
                return ResourceManager.GetString("OW_Boost_Cluster_has_been_set_Notification", resourceCulture);
            }
        }
        
        public static string OW_Boost_is_currently_Text {
            get {
                return ResourceManager.GetString("OW_Boost_is_currently_Text", resourceCulture);
            }
        }
        
        public static string OW_Boost_Not_Supported {
            get {
                return ResourceManager.GetString("OW_Boost_Not_Supported", resourceCulture);
            }
        }
        
        public static string OW_Boost_Not_Supported_ProRender {
            get {
                return ResourceManager.GetString("OW_Boost_Not_Supported_ProRender", resourceCulture);
            }
        }
        
        public static string OW_Boost_Options_Header {
            get {
                return ResourceManager.GetString("OW_Boost_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Boost_Settings_Header {
            get {
                return ResourceManager.GetString("OW_Boost_Settings_Header", resourceCulture);
            }
        }
        
        public static string OW_Configuration_Page_Text {
            get {
                return ResourceManager.GetString("OW_Configuration_Page_Text", resourceCulture);
            }
        }
        
        public static string OW_Could_not_find_CUDA_Message {
            get {
                return ResourceManager.GetString("OW_Could_not_find_CUDA_Message", resourceCulture);
            }
        }
        
        public static string OW_Cpu_Enabled_Tooltip {
            get {
                return ResourceManager.GetString("OW_Cpu_Enabled_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Cpu_Load_Label {
            get {
                return ResourceManager.GetString("OW_Cpu_Load_Label", resourceCulture);
            }
        }
        
        public static string OW_Cpu_Load_Tooltip {
            get {
                return ResourceManager.GetString("OW_Cpu_Load_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Dark_Label {
            get {
                return ResourceManager.GetString("OW_Dark_Label", resourceCulture);
            }
        }
        
        public static string OW_Default_Keyframe_Motion_Ease_In {
            get {
                return ResourceManager.GetString("OW_Default_Keyframe_Motion_Ease_In", resourceCulture);
            }
        }
        
        public static string OW_Default_Keyframe_Motion_Ease_out {
            get {
                return ResourceManager.GetString("OW_Default_Keyframe_Motion_Ease_out", resourceCulture);
            }
        }
        
        public static string OW_Default_Keyframe_Tangent_Label {
            get {
                return ResourceManager.GetString("OW_Default_Keyframe_Tangent_Label", resourceCulture);
            }
        }
        
        public static string OW_Default_Keyframe_Tangent_Rule_Out_Label {
            get {
                return ResourceManager.GetString("OW_Default_Keyframe_Tangent_Rule_Out_Label", resourceCulture);
            }
        }
        
        public static string OW_Default_Keyframe_Tension_In {
            get {
                return ResourceManager.GetString("OW_Default_Keyframe_Tension_In", resourceCulture);
            }
        }
        
        public static string OW_Default_Keyframe_Tension_Out {
            get {
                return ResourceManager.GetString("OW_Default_Keyframe_Tension_Out", resourceCulture);
            }
        }
        
        public static string OW_Default_Turntable_Size_m_Label {
            get {
                return ResourceManager.GetString("OW_Default_Turntable_Size_m_Label", resourceCulture);
            }
        }
        
        public static string OW_Denoiser_EnablePassCount_Label {
            get {
                return ResourceManager.GetString("OW_Denoiser_EnablePassCount_Label", resourceCulture);
            }
        }
        
        public static string OW_Denoiser_EnablePassCount_Tooltip {
            get {
                return ResourceManager.GetString("OW_Denoiser_EnablePassCount_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Denoiser_Header {
            get {
                return ResourceManager.GetString("OW_Denoiser_Header", resourceCulture);
            }
        }
        
        public static string OW_Denoiser_NotSupported {
            get {
                return ResourceManager.GetString("OW_Denoiser_NotSupported", resourceCulture);
            }
        }
        
        public static string OW_Display_Options_Header {
            get {
                return ResourceManager.GetString("OW_Display_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Enable_Automatic_Supersampling_Label {
            get {
                return ResourceManager.GetString("OW_Enable_Automatic_Supersampling_Label", resourceCulture);
            }
        }
        
        public static string OW_Enable_image_filtering_Text {
            get {
                return ResourceManager.GetString("OW_Enable_image_filtering_Text", resourceCulture);
            }
        }
        
        public static string OW_Enable_Maximus_Mode_Label {
            get {
                return ResourceManager.GetString("OW_Enable_Maximus_Mode_Label", resourceCulture);
            }
        }
        
        public static string OW_Enable_Performance_Mode_Label {
            get {
                return ResourceManager.GetString("OW_Enable_Performance_Mode_Label", resourceCulture);
            }
        }
        
        public static string OW_Enable_Tooltips_Label {
            get {
                return ResourceManager.GetString("OW_Enable_Tooltips_Label", resourceCulture);
            }
        }
        
        public static string OW_Environment_Resolution_Label {
            get {
                return ResourceManager.GetString("OW_Environment_Resolution_Label", resourceCulture);
            }
        }
        
        public static string OW_Fast_Mode_Shadow_Label {
            get {
                return ResourceManager.GetString("OW_Fast_Mode_Shadow_Label", resourceCulture);
            }
        }
        
        public static string OW_Fast_Rendering_Mode_Header {
            get {
                return ResourceManager.GetString("OW_Fast_Rendering_Mode_Header", resourceCulture);
            }
        }
        
        public static string OW_FastModeUpscaling_Expander {
            get {
                return ResourceManager.GetString("OW_FastModeUpscaling_Expander", resourceCulture);
            }
        }
        
        public static string OW_Fill_Window_Content {
            get {
                return ResourceManager.GetString("OW_Fill_Window_Content", resourceCulture);
            }
        }
        
        public static string OW_Found_Server {
            get {
                return ResourceManager.GetString("OW_Found_Server", resourceCulture);
            }
        }
        
        public static string OW_Gloss_Resolution_Label {
            get {
                return ResourceManager.GetString("OW_Gloss_Resolution_Label", resourceCulture);
            }
        }
        
        public static string OW_Heterogeneous_CUDA_Gpus_Not_Supported {
            get {
                return ResourceManager.GetString("OW_Heterogeneous_CUDA_Gpus_Not_Supported", resourceCulture);
            }
        }
        
        public static string OW_Highlight_Current_Multi_Viewport_Label {
            get {
                return ResourceManager.GetString("OW_Highlight_Current_Multi_Viewport_Label", resourceCulture);
            }
        }
        
        public static string OW_Image_Filtering_Label {
            get {
                return ResourceManager.GetString("OW_Image_Filtering_Label", resourceCulture);
            }
        }
        
        public static string OW_Include_Header {
            get {
                return ResourceManager.GetString("OW_Include_Header", resourceCulture);
            }
        }
        
        public static string OW_Initialize_Rendering_To_Select_Device {
            get {
                return ResourceManager.GetString("OW_Initialize_Rendering_To_Select_Device", resourceCulture);
            }
        }
        
        public static string OW_Interactivity_Acceleration_Mode_Header {
            get {
                return ResourceManager.GetString("OW_Interactivity_Acceleration_Mode_Header", resourceCulture);
            }
        }
        
        public static string OW_Interface_Options_Label {
            get {
                return ResourceManager.GetString("OW_Interface_Options_Label", resourceCulture);
            }
        }
        
        public static string OW_Iray_Render_Passes_Tooltip {
            get {
                return ResourceManager.GetString("OW_Iray_Render_Passes_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Irt_OptimizeFor {
            get {
                return ResourceManager.GetString("OW_Irt_OptimizeFor", resourceCulture);
            }
        }
        
        public static string OW_Irt_OptimizeFor_Tooltip {
            get {
                return ResourceManager.GetString("OW_Irt_OptimizeFor_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Irt_Render_Passes_Tooltip {
            get {
                return ResourceManager.GetString("OW_Irt_Render_Passes_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Language_Label {
            get {
                return ResourceManager.GetString("OW_Language_Label", resourceCulture);
            }
        }
        
        public static string OW_Library_Paths_Header {
            get {
                return ResourceManager.GetString("OW_Library_Paths_Header", resourceCulture);
            }
        }
        
        public static string OW_Light_Label {
            get {
                return ResourceManager.GetString("OW_Light_Label", resourceCulture);
            }
        }
        
        public static string OW_Light_Theme_Label {
            get {
                return ResourceManager.GetString("OW_Light_Theme_Label", resourceCulture);
            }
        }
        
        public static string OW_Limit_Rough_Reflection_Maps_Label {
            get {
                return ResourceManager.GetString("OW_Limit_Rough_Reflection_Maps_Label", resourceCulture);
            }
        }
        
        public static string OW_Live_Thumbnail_Update_Label {
            get {
                return ResourceManager.GetString("OW_Live_Thumbnail_Update_Label", resourceCulture);
            }
        }
        
        public static string OW_Local_Queue_Header {
            get {
                return ResourceManager.GetString("OW_Local_Queue_Header", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_1280x720 {
            get {
                return ResourceManager.GetString("OW_Max_Res_1280x720", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_1920x1080 {
            get {
                return ResourceManager.GetString("OW_Max_Res_1920x1080", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_2880x1620 {
            get {
                return ResourceManager.GetString("OW_Max_Res_2880x1620", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_3840x2160 {
            get {
                return ResourceManager.GetString("OW_Max_Res_3840x2160", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_480x270 {
            get {
                return ResourceManager.GetString("OW_Max_Res_480x270", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_640x360 {
            get {
                return ResourceManager.GetString("OW_Max_Res_640x360", resourceCulture);
            }
        }
        
        public static string OW_Max_Res_960x540 {
            get {
                return ResourceManager.GetString("OW_Max_Res_960x540", resourceCulture);
            }
        }
        
        public static string OW_Maximum_Resolution_Label {
            get {
                return ResourceManager.GetString("OW_Maximum_Resolution_Label", resourceCulture);
            }
        }
        
        public static string OW_Maximum_Size_Limit_Label {
            get {
                return ResourceManager.GetString("OW_Maximum_Size_Limit_Label", resourceCulture);
            }
        }
        
        public static string OW_Maximum_Storage_Label {
            get {
                return ResourceManager.GetString("OW_Maximum_Storage_Label", resourceCulture);
            }
        }
        
        public static string OW_Maximum_Texture_Resolution_Label {
            get {
                return ResourceManager.GetString("OW_Maximum_Texture_Resolution_Label", resourceCulture);
            }
        }
        
        public static string OW_Minimum_hard_drive_Text {
            get {
                return ResourceManager.GetString("OW_Minimum_hard_drive_Text", resourceCulture);
            }
        }
        
        public static string OW_Minimum_Size_Limit_Label {
            get {
                return ResourceManager.GetString("OW_Minimum_Size_Limit_Label", resourceCulture);
            }
        }
        
        public static string OW_Minutes {
            get {
                return ResourceManager.GetString("OW_Minutes", resourceCulture);
            }
        }
        
        public static string OW_Model_Bounding_Boxes_Label {
            get {
                return ResourceManager.GetString("OW_Model_Bounding_Boxes_Label", resourceCulture);
            }
        }
        
        public static string OW_Navigation_Mode_Label {
            get {
                return ResourceManager.GetString("OW_Navigation_Mode_Label", resourceCulture);
            }
        }
        
        public static string OW_Network_Drive {
            get {
                return ResourceManager.GetString("OW_Network_Drive", resourceCulture);
            }
        }
        
        public static string OW_No_Boost_Cluster_Connected {
            get {
                return ResourceManager.GetString("OW_No_Boost_Cluster_Connected", resourceCulture);
            }
        }
        
        public static string OW_No_Boost_Servers {
            get {
                return ResourceManager.GetString("OW_No_Boost_Servers", resourceCulture);
            }
        }
        
        public static string OW_Not_Currently_Connected {
            get {
                return ResourceManager.GetString("OW_Not_Currently_Connected", resourceCulture);
            }
        }
        
        public static string OW_Not_VCA_Cluster {
            get {
                return ResourceManager.GetString("OW_Not_VCA_Cluster", resourceCulture);
            }
        }
        
        public static string OW_Number_of_days_Text {
            get {
                return ResourceManager.GetString("OW_Number_of_days_Text", resourceCulture);
            }
        }
        
        public static string OW_Number_of_Nodes_Label {
            get {
                return ResourceManager.GetString("OW_Number_of_Nodes_Label", resourceCulture);
            }
        }
        
        public static string OW_Offline {
            get {
                return ResourceManager.GetString("OW_Offline", resourceCulture);
            }
        }
        
        public static string OW_Open_project_to_config_Boost {
            get {
                return ResourceManager.GetString("OW_Open_project_to_config_Boost", resourceCulture);
            }
        }
        
        public static string OW_Open_Queue_Window_Label {
            get {
                return ResourceManager.GetString("OW_Open_Queue_Window_Label", resourceCulture);
            }
        }
        
        public static string OW_Parts_Bounding_Boxes_Label {
            get {
                return ResourceManager.GetString("OW_Parts_Bounding_Boxes_Label", resourceCulture);
            }
        }
        
        public static string OW_Pause_rendering_during_interface_Text {
            get {
                return ResourceManager.GetString("OW_Pause_rendering_during_interface_Text", resourceCulture);
            }
        }
        
        public static string OW_Performance_Label {
            get {
                return ResourceManager.GetString("OW_Performance_Label", resourceCulture);
            }
        }
        
        public static string OW_Performance_Options_Header {
            get {
                return ResourceManager.GetString("OW_Performance_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Plates_Label {
            get {
                return ResourceManager.GetString("OW_Plates_Label", resourceCulture);
            }
        }
        
        public static string OW_Powerboost_Options_Header {
            get {
                return ResourceManager.GetString("OW_Powerboost_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Powerboost_Port_Label {
            get {
                return ResourceManager.GetString("OW_Powerboost_Port_Label", resourceCulture);
            }
        }
        
        public static string OW_Powerboost_Server_Label {
            get {
                return ResourceManager.GetString("OW_Powerboost_Server_Label", resourceCulture);
            }
        }
        
        public static string OW_Powerboost_User_Name_Label {
            get {
                return ResourceManager.GetString("OW_Powerboost_User_Name_Label", resourceCulture);
            }
        }
        
        public static string OW_Poweroost_Settings_Header {
            get {
                return ResourceManager.GetString("OW_Poweroost_Settings_Header", resourceCulture);
            }
        }
        
        public static string OW_Profiles {
            get {
                return ResourceManager.GetString("OW_Profiles", resourceCulture);
            }
        }
        
        public static string OW_Projects_Label {
            get {
                return ResourceManager.GetString("OW_Projects_Label", resourceCulture);
            }
        }
        
        public static string OW_ProRender_Gpus_Label {
            get {
                return ResourceManager.GetString("OW_ProRender_Gpus_Label", resourceCulture);
            }
        }
        
        public static string OW_Quality_Options_Header {
            get {
                return ResourceManager.GetString("OW_Quality_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Queue_Client_Options_Header {
            get {
                return ResourceManager.GetString("OW_Queue_Client_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Queue_is_currently_Text {
            get {
                return ResourceManager.GetString("OW_Queue_is_currently_Text", resourceCulture);
            }
        }
        
        public static string OW_Queue_MUST_be_stopped_Text {
            get {
                return ResourceManager.GetString("OW_Queue_MUST_be_stopped_Text", resourceCulture);
            }
        }
        
        public static string OW_Queue_Options_Header {
            get {
                return ResourceManager.GetString("OW_Queue_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Queue_Port_Text {
            get {
                return ResourceManager.GetString("OW_Queue_Port_Text", resourceCulture);
            }
        }
        
        public static string OW_Queue_server_is_Text {
            get {
                return ResourceManager.GetString("OW_Queue_server_is_Text", resourceCulture);
            }
        }
        
        public static string OW_Queue_Server_Options_Header {
            get {
                return ResourceManager.GetString("OW_Queue_Server_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Queue_Server_Service_MUST_be_stopped_Text {
            get {
                return ResourceManager.GetString("OW_Queue_Server_Service_MUST_be_stopped_Text", resourceCulture);
            }
        }
        
        public static string OW_Realtime_Options_Header {
            get {
                return ResourceManager.GetString("OW_Realtime_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Reflections_and_Floor_Label {
            get {
                return ResourceManager.GetString("OW_Reflections_and_Floor_Label", resourceCulture);
            }
        }
        
        public static string OW_Render_Background {
            get {
                return ResourceManager.GetString("OW_Render_Background", resourceCulture);
            }
        }
        
        public static string OW_Render_Background_Radio_Button_Tooltip {
            get {
                return ResourceManager.GetString("OW_Render_Background_Radio_Button_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Render_Engine_Header {
            get {
                return ResourceManager.GetString("OW_Render_Engine_Header", resourceCulture);
            }
        }
        
        public static string OW_Render_Engine_ProRender {
            get {
                return ResourceManager.GetString("OW_Render_Engine_ProRender", resourceCulture);
            }
        }
        
        public static string OW_Render_Engine_Shortened_ProRender {
            get {
                return ResourceManager.GetString("OW_Render_Engine_Shortened_ProRender", resourceCulture);
            }
        }
        
        public static string OW_Render_Engine_Shortened_Stellar {
            get {
                return ResourceManager.GetString("OW_Render_Engine_Shortened_Stellar", resourceCulture);
            }
        }
        
        public static string OW_Render_Engine_Stellar {
            get {
                return ResourceManager.GetString("OW_Render_Engine_Stellar", resourceCulture);
            }
        }
        
        public static string OW_Render_Live {
            get {
                return ResourceManager.GetString("OW_Render_Live", resourceCulture);
            }
        }
        
        public static string OW_Render_Live_Radio_Button_Tooltip {
            get {
                return ResourceManager.GetString("OW_Render_Live_Radio_Button_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_RenderDevice_Automatic_Label {
            get {
                return ResourceManager.GetString("OW_RenderDevice_Automatic_Label", resourceCulture);
            }
        }
        
        public static string OW_RenderDevice_Header {
            get {
                return ResourceManager.GetString("OW_RenderDevice_Header", resourceCulture);
            }
        }
        
        public static string OW_Reserved_Nodes_Label {
            get {
                return ResourceManager.GetString("OW_Reserved_Nodes_Label", resourceCulture);
            }
        }
        
        public static string OW_Reset_all_settings_Content_New {
            get {
                return ResourceManager.GetString("OW_Reset_all_settings_Content_New", resourceCulture);
            }
        }
        
        public static string OW_Run_at_lower_resolutions_Text {
            get {
                return ResourceManager.GetString("OW_Run_at_lower_resolutions_Text", resourceCulture);
            }
        }
        
        public static string OW_Save_AutoRecoverEvery {
            get {
                return ResourceManager.GetString("OW_Save_AutoRecoverEvery", resourceCulture);
            }
        }
        
        public static string OW_Scale_Using_Powers_Label {
            get {
                return ResourceManager.GetString("OW_Scale_Using_Powers_Label", resourceCulture);
            }
        }
        
        public static string OW_Scan {
            get {
                return ResourceManager.GetString("OW_Scan", resourceCulture);
            }
        }
        
        public static string OW_Scanning {
            get {
                return ResourceManager.GetString("OW_Scanning", resourceCulture);
            }
        }
        
        public static string OW_Screen_space_shadows_Label {
            get {
                return ResourceManager.GetString("OW_Screen_space_shadows_Label", resourceCulture);
            }
        }
        
        public static string OW_Shadow_Quality_Label {
            get {
                return ResourceManager.GetString("OW_Shadow_Quality_Label", resourceCulture);
            }
        }
        
        public static string OW_Shadow_Resolution_Label {
            get {
                return ResourceManager.GetString("OW_Shadow_Resolution_Label", resourceCulture);
            }
        }
        
        public static string OW_Show_Camera_Icons_Label {
            get {
                return ResourceManager.GetString("OW_Show_Camera_Icons_Label", resourceCulture);
            }
        }
        
        public static string OW_Show_Log_files {
            get {
                return ResourceManager.GetString("OW_Show_Log_files", resourceCulture);
            }
        }
        
        public static string OW_Show_Selection_Outline_Label {
            get {
                return ResourceManager.GetString("OW_Show_Selection_Outline_Label", resourceCulture);
            }
        }
        
        public static string OW_Show_Watermark_Label {
            get {
                return ResourceManager.GetString("OW_Show_Watermark_Label", resourceCulture);
            }
        }
        
        public static string OW_Solidworks_CAD {
            get {
                return ResourceManager.GetString("OW_Solidworks_CAD", resourceCulture);
            }
        }
        
        public static string OW_Solidworks_Visualize {
            get {
                return ResourceManager.GetString("OW_Solidworks_Visualize", resourceCulture);
            }
        }
        
        public static string OW_Spacemouse_Options_Header {
            get {
                return ResourceManager.GetString("OW_Spacemouse_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Start_in_Easy_Mode_Label {
            get {
                return ResourceManager.GetString("OW_Start_in_Easy_Mode_Label", resourceCulture);
            }
        }
        
        public static string OW_Stellar_Gpus_Label {
            get {
                return ResourceManager.GetString("OW_Stellar_Gpus_Label", resourceCulture);
            }
        }
        
        public static string OW_Stop_Boost_Button {
            get {
                return ResourceManager.GetString("OW_Stop_Boost_Button", resourceCulture);
            }
        }
        
        public static string OW_Supersampling_Accumulation_Options_Header {
            get {
                return ResourceManager.GetString("OW_Supersampling_Accumulation_Options_Header", resourceCulture);
            }
        }
        
        public static string OW_Theme_Label {
            get {
                return ResourceManager.GetString("OW_Theme_Label", resourceCulture);
            }
        }
        
        public static string OW_Tiling_Strategy_Description {
            get {
                return ResourceManager.GetString("OW_Tiling_Strategy_Description", resourceCulture);
            }
        }
        
        public static string OW_Tiling_Strategy_Label {
            get {
                return ResourceManager.GetString("OW_Tiling_Strategy_Label", resourceCulture);
            }
        }
        
        public static string OW_Timeline_Options_Label {
            get {
                return ResourceManager.GetString("OW_Timeline_Options_Label", resourceCulture);
            }
        }
        
        public static string OW_Undo_Camera_Movements_Label {
            get {
                return ResourceManager.GetString("OW_Undo_Camera_Movements_Label", resourceCulture);
            }
        }
        
        public static string OW_Use_Current_Project_as_Default_Content {
            get {
                return ResourceManager.GetString("OW_Use_Current_Project_as_Default_Content", resourceCulture);
            }
        }
        
        public static string OW_Use_For_Offline_Render_Wizard_Tooltip {
            get {
                return ResourceManager.GetString("OW_Use_For_Offline_Render_Wizard_Tooltip", resourceCulture);
            }
        }
        
        public static string OW_Used_Storage_Label {
            get {
                return ResourceManager.GetString("OW_Used_Storage_Label", resourceCulture);
            }
        }
        
        public static string OW_User_Interface_Header {
            get {
                return ResourceManager.GetString("OW_User_Interface_Header", resourceCulture);
            }
        }
        
        public static string OW_Viewport_Navigation_Label {
            get {
                return ResourceManager.GetString("OW_Viewport_Navigation_Label", resourceCulture);
            }
        }
        
        public static string OW_ViewportNavigation_Header {
            get {
                return ResourceManager.GetString("OW_ViewportNavigation_Header", resourceCulture);
            }
        }
        
        public static string OW_Walking_Camera {
            get {
                return ResourceManager.GetString("OW_Walking_Camera", resourceCulture);
            }
        }
        
        public static string OW_World_Axes_Label {
            get {
                return ResourceManager.GetString("OW_World_Axes_Label", resourceCulture);
            }
        }
        
        public static string VS_Render_Layer {
            get {
                return ResourceManager.GetString("VS_Render_Layer", resourceCulture);
            }
        }
    }
}
