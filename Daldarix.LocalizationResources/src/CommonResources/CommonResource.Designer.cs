namespace Daldarix.LocalizationResources.CommonResources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class CommonResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Daldarix.LocalizationResources.CommonResources.CommonResource", typeof(CommonResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string C_Absolute {
            get {
                return ResourceManager.GetString("C_Absolute", resourceCulture);
            }
        }
        
        public static string C_Accurate {
            get {
                return ResourceManager.GetString("C_Accurate", resourceCulture);
            }
        }
        
        public static string C_Activate {
            get {
                return ResourceManager.GetString("C_Activate", resourceCulture);
            }
        }
        
        public static string C_Add_To_New_Group {
            get {
                return ResourceManager.GetString("C_Add_To_New_Group", resourceCulture);
            }
        }
        
        public static string C_Advanced {
            get {
                return ResourceManager.GetString("C_Advanced", resourceCulture);
            }
        }
        
        public static string C_Advanced_Settings {
            get {
                return ResourceManager.GetString("C_Advanced_Settings", resourceCulture);
            }
        }
        
        public static string C_All {
            get {
                return ResourceManager.GetString("C_All", resourceCulture);
            }
        }
        
        public static string C_All_Settings {
            get {
                return ResourceManager.GetString("C_All_Settings", resourceCulture);
            }
        }
        
        public static string C_AlphaMaskFile {
            get {
                return ResourceManager.GetString("C_AlphaMaskFile", resourceCulture);
            }
        }
        
        public static string C_Angle {
            get {
                return ResourceManager.GetString("C_Angle", resourceCulture);
            }
        }
        
        public static string C_Animation {
            get {
                return ResourceManager.GetString("C_Animation", resourceCulture);
            }
        }
        
        public static string C_Animations {
            get {
                return ResourceManager.GetString("C_Animations", resourceCulture);
            }
        }
        
        public static string C_Antique {
            get {
                return ResourceManager.GetString("C_Antique", resourceCulture);
            }
        }
        
        public static string C_Appearance {
            get {
                return ResourceManager.GetString("C_Appearance", resourceCulture);
            }
        }
        
        public static string C_Appearances {
            get {
                return ResourceManager.GetString("C_Appearances", resourceCulture);
            }
        }
        
        public static string C_Apply {
            get {
                return ResourceManager.GetString("C_Apply", resourceCulture);
            }
        }
        
        public static string C_Approx {
            get {
                return ResourceManager.GetString("C_Approx", resourceCulture);
            }
        }
        
        public static string C_Ascending {
            get {
                return ResourceManager.GetString("C_Ascending", resourceCulture);
            }
        }
        
        public static string C_Assembly {
            get {
                return ResourceManager.GetString("C_Assembly", resourceCulture);
            }
        }
        
        public static string C_Back {
            get {
                return ResourceManager.GetString("C_Back", resourceCulture);
            }
        }
        
        public static string C_Backplate {
            get {
                return ResourceManager.GetString("C_Backplate", resourceCulture);
            }
        }
        
        public static string C_Backplates {
            get {
                return ResourceManager.GetString("C_Backplates", resourceCulture);
            }
        }
        
        public static string C_Blend {
            get {
                return ResourceManager.GetString("C_Blend", resourceCulture);
            }
        }
        
        public static string C_Blended {
            get {
                return ResourceManager.GetString("C_Blended", resourceCulture);
            }
        }
        
        public static string C_Body {
            get {
                return ResourceManager.GetString("C_Body", resourceCulture);
            }
        }
        
        public static string C_Boost {
            get {
                return ResourceManager.GetString("C_Boost", resourceCulture);
            }
        }
        
        public static string C_Brightness {
            get {
                return ResourceManager.GetString("C_Brightness", resourceCulture);
            }
        }
        
        public static string C_Brightness_Contrast {
            get {
                return ResourceManager.GetString("C_Brightness_Contrast", resourceCulture);
            }
        }
        
        public static string C_Browse {
            get {
                return ResourceManager.GetString("C_Browse", resourceCulture);
            }
        }
        
        public static string C_Camber_Angles_At_Max_Compression {
            get {
                return ResourceManager.GetString("C_Camber_Angles_At_Max_Compression", resourceCulture);
            }
        }
        
        public static string C_Camber_Angles_At_Max_Droop {
            get {
                return ResourceManager.GetString("C_Camber_Angles_At_Max_Droop", resourceCulture);
            }
        }
        
        public static string C_Camber_Angles_At_Rest {
            get {
                return ResourceManager.GetString("C_Camber_Angles_At_Rest", resourceCulture);
            }
        }
        
        public static string C_Camera {
            get {
                return ResourceManager.GetString("C_Camera", resourceCulture);
            }
        }
        
        public static string C_Cameras {
            get {
                return ResourceManager.GetString("C_Cameras", resourceCulture);
            }
        }
        
        public static string C_Cancel {
            get {
                return ResourceManager.GetString("C_Cancel", resourceCulture);
            }
        }
        
        public static string C_Category {
            get {
                return ResourceManager.GetString("C_Category", resourceCulture);
            }
        }
        
        public static string C_Center {
            get {
                return ResourceManager.GetString("C_Center", resourceCulture);
            }
        }
        
        public static string C_Close {
            get {
                return ResourceManager.GetString("C_Close", resourceCulture);
            }
        }
        
        public static string C_Cloud {
            get {
                return ResourceManager.GetString("C_Cloud", resourceCulture);
            }
        }
        
        public static string C_Cluster {
            get {
                return ResourceManager.GetString("C_Cluster", resourceCulture);
            }
        }
        
        public static string C_Coarse {
            get {
                return ResourceManager.GetString("C_Coarse", resourceCulture);
            }
        }
        
        public static string C_Color {
            get {
                return ResourceManager.GetString("C_Color", resourceCulture);
            }
        }
        
        public static string C_Compact {
            get {
                return ResourceManager.GetString("C_Compact", resourceCulture);
            }
        }
        
        public static string C_Complete {
            get {
                return ResourceManager.GetString("C_Complete", resourceCulture);
            }
        }
        
        public static string C_Completing {
            get {
                return ResourceManager.GetString("C_Completing", resourceCulture);
            }
        }
        
        public static string C_Configuration {
            get {
                return ResourceManager.GetString("C_Configuration", resourceCulture);
            }
        }
        
        public static string C_Connect {
            get {
                return ResourceManager.GetString("C_Connect", resourceCulture);
            }
        }
        
        public static string C_Contents {
            get {
                return ResourceManager.GetString("C_Contents", resourceCulture);
            }
        }
        
        public static string C_Continue {
            get {
                return ResourceManager.GetString("C_Continue", resourceCulture);
            }
        }
        
        public static string C_Contrast {
            get {
                return ResourceManager.GetString("C_Contrast", resourceCulture);
            }
        }
        
        public static string C_CoOrdinates {
            get {
                return ResourceManager.GetString("C_CoOrdinates", resourceCulture);
            }
        }
        
        public static string C_CoOrdinatesDD {
            get {
                return ResourceManager.GetString("C_CoOrdinatesDD", resourceCulture);
            }
        }
        
        public static string C_CoOrdinatesDDM {
            get {
                return ResourceManager.GetString("C_CoOrdinatesDDM", resourceCulture);
            }
        }
        
        public static string C_CoOrdinatesDMS {
            get {
                return ResourceManager.GetString("C_CoOrdinatesDMS", resourceCulture);
            }
        }
        
        public static string C_Copy {
            get {
                return ResourceManager.GetString("C_Copy", resourceCulture);
            }
        }
        
        public static string C_Copy_To_Clipboard {
            get {
                return ResourceManager.GetString("C_Copy_To_Clipboard", resourceCulture);
            }
        }
        
        public static string C_CopyFullPath {
            get {
                return ResourceManager.GetString("C_CopyFullPath", resourceCulture);
            }
        }
        
        public static string C_Cosmetic_Thread {
            get {
                return ResourceManager.GetString("C_Cosmetic_Thread", resourceCulture);
            }
        }
        
        public static string C_CPU {
            get {
                return ResourceManager.GetString("C_CPU", resourceCulture);
            }
        }
        
        public static string C_Create_as_child {
            get {
                return ResourceManager.GetString("C_Create_as_child", resourceCulture);
            }
        }
        
        public static string C_Create_New_CameraSequence_Group {
            get {
                return ResourceManager.GetString("C_Create_New_CameraSequence_Group", resourceCulture);
            }
        }
        
        public static string C_Create_New_Group {
            get {
                return ResourceManager.GetString("C_Create_New_Group", resourceCulture);
            }
        }
        
        public static string C_Current {
            get {
                return ResourceManager.GetString("C_Current", resourceCulture);
            }
        }
        
        public static string C_CustomAppearance {
            get {
                return ResourceManager.GetString("C_CustomAppearance", resourceCulture);
            }
        }
        
        public static string C_CutDirection {
            get {
                return ResourceManager.GetString("C_CutDirection", resourceCulture);
            }
        }
        
        public static string C_CutPlane {
            get {
                return ResourceManager.GetString("C_CutPlane", resourceCulture);
            }
        }
        
        public static string C_CutPlane_Appearance {
            get {
                return ResourceManager.GetString("C_CutPlane_Appearance", resourceCulture);
            }
        }
        
        public static string C_CutPlane_Visibility {
            get {
                return ResourceManager.GetString("C_CutPlane_Visibility", resourceCulture);
            }
        }
        
        public static string C_Cylindrical {
            get {
                return ResourceManager.GetString("C_Cylindrical", resourceCulture);
            }
        }
        
        public static string C_Date {
            get {
                return ResourceManager.GetString("C_Date", resourceCulture);
            }
        }
        
        public static string C_Date_Ascending {
            get {
                return ResourceManager.GetString("C_Date_Ascending", resourceCulture);
            }
        }
        
        public static string C_Date_Descending {
            get {
                return ResourceManager.GetString("C_Date_Descending", resourceCulture);
            }
        }
        
        public static string C_Decals {
            get {
                return ResourceManager.GetString("C_Decals", resourceCulture);
            }
        }
        
        public static string C_Default {
            get {
                return ResourceManager.GetString("C_Default", resourceCulture);
            }
        }
        
        public static string C_DefaultRootNodeName {
            get {
                return ResourceManager.GetString("C_DefaultRootNodeName", resourceCulture);
            }
        }
        
        public static string C_Delete {
            get {
                return ResourceManager.GetString("C_Delete", resourceCulture);
            }
        }
        
        public static string C_Descending {
            get {
                return ResourceManager.GetString("C_Descending", resourceCulture);
            }
        }
        
        public static string C_Details {
            get {
                return ResourceManager.GetString("C_Details", resourceCulture);
            }
        }
        
        public static string C_Difficult {
            get {
                return ResourceManager.GetString("C_Difficult", resourceCulture);
            }
        }
        
        public static string C_Disabled {
            get {
                return ResourceManager.GetString("C_Disabled", resourceCulture);
            }
        }
        
        public static string C_Disconnect {
            get {
                return ResourceManager.GetString("C_Disconnect", resourceCulture);
            }
        }
        
        public static string C_Done {
            get {
                return ResourceManager.GetString("C_Done", resourceCulture);
            }
        }
        
        public static string C_Downloaded {
            get {
                return ResourceManager.GetString("C_Downloaded", resourceCulture);
            }
        }
        
        public static string C_Downloading {
            get {
                return ResourceManager.GetString("C_Downloading", resourceCulture);
            }
        }
        
        public static string C_Duplicate {
            get {
                return ResourceManager.GetString("C_Duplicate", resourceCulture);
            }
        }
        
        public static string C_Easy {
            get {
                return ResourceManager.GetString("C_Easy", resourceCulture);
            }
        }
        
        public static string C_Edit {
            get {
                return ResourceManager.GetString("C_Edit", resourceCulture);
            }
        }
        
        public static string C_EmbeddedAlphaMask {
            get {
                return ResourceManager.GetString("C_EmbeddedAlphaMask", resourceCulture);
            }
        }
        
        public static string C_Enabled {
            get {
                return ResourceManager.GetString("C_Enabled", resourceCulture);
            }
        }
        
        public static string C_End {
            get {
                return ResourceManager.GetString("C_End", resourceCulture);
            }
        }
        
        public static string C_Environment {
            get {
                return ResourceManager.GetString("C_Environment", resourceCulture);
            }
        }
        
        public static string C_Environments {
            get {
                return ResourceManager.GetString("C_Environments", resourceCulture);
            }
        }
        
        public static string C_Error {
            get {
                return ResourceManager.GetString("C_Error", resourceCulture);
            }
        }
        
        public static string C_Exit {
            get {
                return ResourceManager.GetString("C_Exit", resourceCulture);
            }
        }
        
        public static string C_Export {
            get {
                return ResourceManager.GetString("C_Export", resourceCulture);
            }
        }
        
        public static string C_Extra_Large {
            get {
                return ResourceManager.GetString("C_Extra_Large", resourceCulture);
            }
        }
        
        public static string C_Face {
            get {
                return ResourceManager.GetString("C_Face", resourceCulture);
            }
        }
        
        public static string C_False {
            get {
                return ResourceManager.GetString("C_False", resourceCulture);
            }
        }
        
        public static string C_Fast {
            get {
                return ResourceManager.GetString("C_Fast", resourceCulture);
            }
        }
        
        public static string C_Fastest {
            get {
                return ResourceManager.GetString("C_Fastest", resourceCulture);
            }
        }
        
        public static string C_Files {
            get {
                return ResourceManager.GetString("C_Files", resourceCulture);
            }
        }
        
        public static string C_Filter {
            get {
                return ResourceManager.GetString("C_Filter", resourceCulture);
            }
        }
        
        public static string C_Filters {
            get {
                return ResourceManager.GetString("C_Filters", resourceCulture);
            }
        }
        
        public static string C_Find {
            get {
                return ResourceManager.GetString("C_Find", resourceCulture);
            }
        }
        
        public static string C_Fine {
            get {
                return ResourceManager.GetString("C_Fine", resourceCulture);
            }
        }
        
        public static string C_Finish {
            get {
                return ResourceManager.GetString("C_Finish", resourceCulture);
            }
        }
        
        public static string C_Fit_to_window {
            get {
                return ResourceManager.GetString("C_Fit_to_window", resourceCulture);
            }
        }
        
        public static string C_Fly {
            get {
                return ResourceManager.GetString("C_Fly", resourceCulture);
            }
        }
        
        public static string C_Folder {
            get {
                return ResourceManager.GetString("C_Folder", resourceCulture);
            }
        }
        
        public static string C_Frames_Per_Second {
            get {
                return ResourceManager.GetString("C_Frames_Per_Second", resourceCulture);
            }
        }
        
        public static string C_Full_Quality {
            get {
                return ResourceManager.GetString("C_Full_Quality", resourceCulture);
            }
        }
        
        public static string C_Gamma {
            get {
                return ResourceManager.GetString("C_Gamma", resourceCulture);
            }
        }
        
        public static string C_General {
            get {
                return ResourceManager.GetString("C_General", resourceCulture);
            }
        }
        
        public static string C_Good {
            get {
                return ResourceManager.GetString("C_Good", resourceCulture);
            }
        }
        
        public static string C_GPU {
            get {
                return ResourceManager.GetString("C_GPU", resourceCulture);
            }
        }
        
        public static string C_Group {
            get {
                return ResourceManager.GetString("C_Group", resourceCulture);
            }
        }
        
        public static string C_Height {
            get {
                return ResourceManager.GetString("C_Height", resourceCulture);
            }
        }
        
        public static string C_Help {
            get {
                return ResourceManager.GetString("C_Help", resourceCulture);
            }
        }
        
        public static string C_Hide {
            get {
                return ResourceManager.GetString("C_Hide", resourceCulture);
            }
        }
        
        public static string C_High {
            get {
                return ResourceManager.GetString("C_High", resourceCulture);
            }
        }
        
        public static string C_Host_Name {
            get {
                return ResourceManager.GetString("C_Host_Name", resourceCulture);
            }
        }
        
        public static string C_Hours {
            get {
                return ResourceManager.GetString("C_Hours", resourceCulture);
            }
        }
        
        public static string C_Hue_Saturation {
            get {
                return ResourceManager.GetString("C_Hue_Saturation", resourceCulture);
            }
        }
        
        public static string C_Image_Sequence {
            get {
                return ResourceManager.GetString("C_Image_Sequence", resourceCulture);
            }
        }
        
        public static string C_Image_Sequence_Video_Texture {
            get {
                return ResourceManager.GetString("C_Image_Sequence_Video_Texture", resourceCulture);
            }
        }
        
        public static string C_Images {
            get {
                return ResourceManager.GetString("C_Images", resourceCulture);
            }
        }
        
        public static string C_Import {
            get {
                return ResourceManager.GetString("C_Import", resourceCulture);
            }
        }
        
        public static string C_Import_Appearance {
            get {
                return ResourceManager.GetString("C_Import_Appearance", resourceCulture);
            }
        }
        
        public static string C_Info {
            get {
                return ResourceManager.GetString("C_Info", resourceCulture);
            }
        }
        
        public static string C_Information {
            get {
                return ResourceManager.GetString("C_Information", resourceCulture);
            }
        }
        
        public static string C_Intensity {
            get {
                return ResourceManager.GetString("C_Intensity", resourceCulture);
            }
        }
        
        public static string C_Invert {
            get {
                return ResourceManager.GetString("C_Invert", resourceCulture);
            }
        }
        
        public static string C_JPLandingPage {
            get {
                return ResourceManager.GetString("C_JPLandingPage", resourceCulture);
            }
        }
        
        public static string C_Kill_Queue_Jobs {
            get {
                return ResourceManager.GetString("C_Kill_Queue_Jobs", resourceCulture);
            }
        }
        
        public static string C_Label {
            get {
                return ResourceManager.GetString("C_Label", resourceCulture);
            }
        }
        
        public static string C_LandingPage {
            get {
                return ResourceManager.GetString("C_LandingPage", resourceCulture);
            }
        }
        
        public static string C_Landscape {
            get {
                return ResourceManager.GetString("C_Landscape", resourceCulture);
            }
        }
        
        public static string C_Large {
            get {
                return ResourceManager.GetString("C_Large", resourceCulture);
            }
        }
        
        public static string C_Launch {
            get {
                return ResourceManager.GetString("C_Launch", resourceCulture);
            }
        }
        
        public static string C_Libraries {
            get {
                return ResourceManager.GetString("C_Libraries", resourceCulture);
            }
        }
        
        public static string C_Library {
            get {
                return ResourceManager.GetString("C_Library", resourceCulture);
            }
        }
        
        public static string C_Light {
            get {
                return ResourceManager.GetString("C_Light", resourceCulture);
            }
        }
        
        public static string C_Lightness {
            get {
                return ResourceManager.GetString("C_Lightness", resourceCulture);
            }
        }
        
        public static string C_Lights {
            get {
                return ResourceManager.GetString("C_Lights", resourceCulture);
            }
        }
        
        public static string C_List {
            get {
                return ResourceManager.GetString("C_List", resourceCulture);
            }
        }
        
        public static string C_Load {
            get {
                return ResourceManager.GetString("C_Load", resourceCulture);
            }
        }
        
        public static string C_Load_Camera {
            get {
                return ResourceManager.GetString("C_Load_Camera", resourceCulture);
            }
        }
        
        public static string C_Load_Texture {
            get {
                return ResourceManager.GetString("C_Load_Texture", resourceCulture);
            }
        }
        
        public static string C_Load_Textures {
            get {
                return ResourceManager.GetString("C_Load_Textures", resourceCulture);
            }
        }
        
        public static string C_Loaded {
            get {
                return ResourceManager.GetString("C_Loaded", resourceCulture);
            }
        }
        
        public static string C_Local {
            get {
                return ResourceManager.GetString("C_Local", resourceCulture);
            }
        }
        
        public static string C_Lock {
            get {
                return ResourceManager.GetString("C_Lock", resourceCulture);
            }
        }
        
        public static string C_Locked {
            get {
                return ResourceManager.GetString("C_Locked", resourceCulture);
            }
        }
        
        public static string C_LockUnlock {
            get {
                return ResourceManager.GetString("C_LockUnlock", resourceCulture);
            }
        }
        
        public static string C_Login {
            get {
                return ResourceManager.GetString("C_Login", resourceCulture);
            }
        }
        
        public static string C_Logout {
            get {
                return ResourceManager.GetString("C_Logout", resourceCulture);
            }
        }
        
        public static string C_Look_At {
            get {
                return ResourceManager.GetString("C_Look_At", resourceCulture);
            }
        }
        
        public static string C_Mapping {
            get {
                return ResourceManager.GetString("C_Mapping", resourceCulture);
            }
        }
        
        public static string C_Maximize {
            get {
                return ResourceManager.GetString("C_Maximize", resourceCulture);
            }
        }
        
        public static string C_Maximum_Angle {
            get {
                return ResourceManager.GetString("C_Maximum_Angle", resourceCulture);
            }
        }
        
        public static string C_Maximum_Length_mm {
            get {
                return ResourceManager.GetString("C_Maximum_Length_mm", resourceCulture);
            }
        }
        
        public static string C_Medium {
            get {
                return ResourceManager.GetString("C_Medium", resourceCulture);
            }
        }
        
        public static string C_Merge {
            get {
                return ResourceManager.GetString("C_Merge", resourceCulture);
            }
        }
        
        public static string C_MergedParts {
            get {
                return ResourceManager.GetString("C_MergedParts", resourceCulture);
            }
        }
        
        public static string C_Minimize {
            get {
                return ResourceManager.GetString("C_Minimize", resourceCulture);
            }
        }
        
        public static string C_Minutes {
            get {
                return ResourceManager.GetString("C_Minutes", resourceCulture);
            }
        }
        
        public static string C_Mode {
            get {
                return ResourceManager.GetString("C_Mode", resourceCulture);
            }
        }
        
        public static string C_Model {
            get {
                return ResourceManager.GetString("C_Model", resourceCulture);
            }
        }
        
        public static string C_Model_Appearance {
            get {
                return ResourceManager.GetString("C_Model_Appearance", resourceCulture);
            }
        }
        
        public static string C_Model_Visibility {
            get {
                return ResourceManager.GetString("C_Model_Visibility", resourceCulture);
            }
        }
        
        public static string C_Models {
            get {
                return ResourceManager.GetString("C_Models", resourceCulture);
            }
        }
        
        public static string C_Moderate {
            get {
                return ResourceManager.GetString("C_Moderate", resourceCulture);
            }
        }
        
        public static string C_Move {
            get {
                return ResourceManager.GetString("C_Move", resourceCulture);
            }
        }
        
        public static string C_Name {
            get {
                return ResourceManager.GetString("C_Name", resourceCulture);
            }
        }
        
        public static string C_Name_Ascending {
            get {
                return ResourceManager.GetString("C_Name_Ascending", resourceCulture);
            }
        }
        
        public static string C_Name_Descending {
            get {
                return ResourceManager.GetString("C_Name_Descending", resourceCulture);
            }
        }
        
        public static string C_New_Appearance {
            get {
                return ResourceManager.GetString("C_New_Appearance", resourceCulture);
            }
        }
        
        public static string C_New_CutPlane {
            get {
                return ResourceManager.GetString("C_New_CutPlane", resourceCulture);
            }
        }
        
        public static string C_New_Decal {
            get {
                return ResourceManager.GetString("C_New_Decal", resourceCulture);
            }
        }
        
        public static string C_New_Decal_Dots {
            get {
                return ResourceManager.GetString("C_New_Decal_Dots", resourceCulture);
            }
        }
        
        public static string C_New_Image_Dots {
            get {
                return ResourceManager.GetString("C_New_Image_Dots", resourceCulture);
            }
        }
        
        public static string C_New_ImageSequence_Dots {
            get {
                return ResourceManager.GetString("C_New_ImageSequence_Dots", resourceCulture);
            }
        }
        
        public static string C_New_Light {
            get {
                return ResourceManager.GetString("C_New_Light", resourceCulture);
            }
        }
        
        public static string C_New_Light_From_Pick {
            get {
                return ResourceManager.GetString("C_New_Light_From_Pick", resourceCulture);
            }
        }
        
        public static string C_New_Light_From_Pick_Fullstring {
            get {
                return ResourceManager.GetString("C_New_Light_From_Pick_Fullstring", resourceCulture);
            }
        }
        
        public static string C_New_Light_Match_Camera {
            get {
                return ResourceManager.GetString("C_New_Light_Match_Camera", resourceCulture);
            }
        }
        
        public static string C_New_Light_Match_Camera_Fullstring {
            get {
                return ResourceManager.GetString("C_New_Light_Match_Camera_Fullstring", resourceCulture);
            }
        }
        
        public static string C_New_Light_Position_From_Pick {
            get {
                return ResourceManager.GetString("C_New_Light_Position_From_Pick", resourceCulture);
            }
        }
        
        public static string C_New_Light_Position_From_Pick_Fullstring {
            get {
                return ResourceManager.GetString("C_New_Light_Position_From_Pick_Fullstring", resourceCulture);
            }
        }
        
        public static string C_New_Pattern {
            get {
                return ResourceManager.GetString("C_New_Pattern", resourceCulture);
            }
        }
        
        public static string C_New_Video_Dots {
            get {
                return ResourceManager.GetString("C_New_Video_Dots", resourceCulture);
            }
        }
        
        public static string C_New_Video_Texture {
            get {
                return ResourceManager.GetString("C_New_Video_Texture", resourceCulture);
            }
        }
        
        public static string C_Next {
            get {
                return ResourceManager.GetString("C_Next", resourceCulture);
            }
        }
        
        public static string C_No {
            get {
                return ResourceManager.GetString("C_No", resourceCulture);
            }
        }
        
        public static string C_NoAppearance {
            get {
                return ResourceManager.GetString("C_NoAppearance", resourceCulture);
            }
        }
        
        public static string C_None {
            get {
                return ResourceManager.GetString("C_None", resourceCulture);
            }
        }
        
        public static string C_Normal {
            get {
                return ResourceManager.GetString("C_Normal", resourceCulture);
            }
        }
        
        public static string C_Not_Now {
            get {
                return ResourceManager.GetString("C_Not_Now", resourceCulture);
            }
        }
        
        public static string C_Object {
            get {
                return ResourceManager.GetString("C_Object", resourceCulture);
            }
        }
        
        public static string C_Off {
            get {
                return ResourceManager.GetString("C_Off", resourceCulture);
            }
        }
        
        public static string C_OK {
            get {
                return ResourceManager.GetString("C_OK", resourceCulture);
            }
        }
        
        public static string C_On {
            get {
                return ResourceManager.GetString("C_On", resourceCulture);
            }
        }
        
        public static string C_Open_File {
            get {
                return ResourceManager.GetString("C_Open_File", resourceCulture);
            }
        }
        
        public static string C_Operating_System {
            get {
                return ResourceManager.GetString("C_Operating_System", resourceCulture);
            }
        }
        
        public static string C_Options {
            get {
                return ResourceManager.GetString("C_Options", resourceCulture);
            }
        }
        
        public static string C_Orientation {
            get {
                return ResourceManager.GetString("C_Orientation", resourceCulture);
            }
        }
        
        public static string C_Output_Directory {
            get {
                return ResourceManager.GetString("C_Output_Directory", resourceCulture);
            }
        }
        
        public static string C_Paint {
            get {
                return ResourceManager.GetString("C_Paint", resourceCulture);
            }
        }
        
        public static string C_Pan {
            get {
                return ResourceManager.GetString("C_Pan", resourceCulture);
            }
        }
        
        public static string C_PanoramicOutput_ModalDivText {
            get {
                return ResourceManager.GetString("C_PanoramicOutput_ModalDivText", resourceCulture);
            }
        }
        
        public static string C_Part {
            get {
                return ResourceManager.GetString("C_Part", resourceCulture);
            }
        }
        
        public static string C_Part_Appearance {
            get {
                return ResourceManager.GetString("C_Part_Appearance", resourceCulture);
            }
        }
        
        public static string C_Part_Visibility {
            get {
                return ResourceManager.GetString("C_Part_Visibility", resourceCulture);
            }
        }
        
        public static string C_Parts {
            get {
                return ResourceManager.GetString("C_Parts", resourceCulture);
            }
        }
        
        public static string C_Password {
            get {
                return ResourceManager.GetString("C_Password", resourceCulture);
            }
        }
        
        public static string C_Paste {
            get {
                return ResourceManager.GetString("C_Paste", resourceCulture);
            }
        }
        
        public static string C_Pause {
            get {
                return ResourceManager.GetString("C_Pause", resourceCulture);
            }
        }
        
        public static string C_Paused {
            get {
                return ResourceManager.GetString("C_Paused", resourceCulture);
            }
        }
        
        public static string C_Perspective {
            get {
                return ResourceManager.GetString("C_Perspective", resourceCulture);
            }
        }
        
        public static string C_Physics {
            get {
                return ResourceManager.GetString("C_Physics", resourceCulture);
            }
        }
        
        public static string C_PhysicsMaterial {
            get {
                return ResourceManager.GetString("C_PhysicsMaterial", resourceCulture);
            }
        }
        
        public static string C_Pivot {
            get {
                return ResourceManager.GetString("C_Pivot", resourceCulture);
            }
        }
        
        public static string C_Planar {
            get {
                return ResourceManager.GetString("C_Planar", resourceCulture);
            }
        }
        
        public static string C_Portrait {
            get {
                return ResourceManager.GetString("C_Portrait", resourceCulture);
            }
        }
        
        public static string C_Preview {
            get {
                return ResourceManager.GetString("C_Preview", resourceCulture);
            }
        }
        
        public static string C_Previous {
            get {
                return ResourceManager.GetString("C_Previous", resourceCulture);
            }
        }
        
        public static string C_Processor {
            get {
                return ResourceManager.GetString("C_Processor", resourceCulture);
            }
        }
        
        public static string C_Project {
            get {
                return ResourceManager.GetString("C_Project", resourceCulture);
            }
        }
        
        public static string C_Quality {
            get {
                return ResourceManager.GetString("C_Quality", resourceCulture);
            }
        }
        
        public static string C_Quality_Level {
            get {
                return ResourceManager.GetString("C_Quality_Level", resourceCulture);
            }
        }
        
        public static string C_Quality_Percent {
            get {
                return ResourceManager.GetString("C_Quality_Percent", resourceCulture);
            }
        }
        
        public static string C_Queue {
            get {
                return ResourceManager.GetString("C_Queue", resourceCulture);
            }
        }
        
        public static string C_Quit {
            get {
                return ResourceManager.GetString("C_Quit", resourceCulture);
            }
        }
        
        public static string C_RayBrush {
            get {
                return ResourceManager.GetString("C_RayBrush", resourceCulture);
            }
        }
        
        public static string C_Redo {
            get {
                return ResourceManager.GetString("C_Redo", resourceCulture);
            }
        }
        
        public static string C_Register {
            get {
                return ResourceManager.GetString("C_Register", resourceCulture);
            }
        }
        
        public static string C_Render {
            get {
                return ResourceManager.GetString("C_Render", resourceCulture);
            }
        }
        
        public static string C_Render_Engine {
            get {
                return ResourceManager.GetString("C_Render_Engine", resourceCulture);
            }
        }
        
        public static string C_Render_Mode {
            get {
                return ResourceManager.GetString("C_Render_Mode", resourceCulture);
            }
        }
        
        public static string C_Render_Options {
            get {
                return ResourceManager.GetString("C_Render_Options", resourceCulture);
            }
        }
        
        public static string C_Render_Passes {
            get {
                return ResourceManager.GetString("C_Render_Passes", resourceCulture);
            }
        }
        
        public static string C_Render_Settings {
            get {
                return ResourceManager.GetString("C_Render_Settings", resourceCulture);
            }
        }
        
        public static string C_Render_timeout_in_seconds {
            get {
                return ResourceManager.GetString("C_Render_timeout_in_seconds", resourceCulture);
            }
        }
        
        public static string C_Reset {
            get {
                return ResourceManager.GetString("C_Reset", resourceCulture);
            }
        }
        
        public static string C_Resolution {
            get {
                return ResourceManager.GetString("C_Resolution", resourceCulture);
            }
        }
        
        public static string C_Restore_Down {
            get {
                return ResourceManager.GetString("C_Restore_Down", resourceCulture);
            }
        }
        
        public static string C_Resume {
            get {
                return ResourceManager.GetString("C_Resume", resourceCulture);
            }
        }
        
        public static string C_Rotate {
            get {
                return ResourceManager.GetString("C_Rotate", resourceCulture);
            }
        }
        
        public static string C_Rotation {
            get {
                return ResourceManager.GetString("C_Rotation", resourceCulture);
            }
        }
        
        public static string C_Saturation {
            get {
                return ResourceManager.GetString("C_Saturation", resourceCulture);
            }
        }
        
        public static string C_Save {
            get {
                return ResourceManager.GetString("C_Save", resourceCulture);
            }
        }
        
        public static string C_Save_Camera_File {
            get {
                return ResourceManager.GetString("C_Save_Camera_File", resourceCulture);
            }
        }
        
        public static string C_Save_Now {
            get {
                return ResourceManager.GetString("C_Save_Now", resourceCulture);
            }
        }
        
        public static string C_Save_To_File {
            get {
                return ResourceManager.GetString("C_Save_To_File", resourceCulture);
            }
        }
        
        public static string C_SaveAndClose {
            get {
                return ResourceManager.GetString("C_SaveAndClose", resourceCulture);
            }
        }
        
        public static string C_Scale {
            get {
                return ResourceManager.GetString("C_Scale", resourceCulture);
            }
        }
        
        public static string C_Scene {
            get {
                return ResourceManager.GetString("C_Scene", resourceCulture);
            }
        }
        
        public static string C_Scenes {
            get {
                return ResourceManager.GetString("C_Scenes", resourceCulture);
            }
        }
        
        public static string C_Screenshot {
            get {
                return ResourceManager.GetString("C_Screenshot", resourceCulture);
            }
        }
        
        public static string C_Select_All {
            get {
                return ResourceManager.GetString("C_Select_All", resourceCulture);
            }
        }
        
        public static string C_Send_Email {
            get {
                return ResourceManager.GetString("C_Send_Email", resourceCulture);
            }
        }
        
        public static string C_Sepia {
            get {
                return ResourceManager.GetString("C_Sepia", resourceCulture);
            }
        }
        
        public static string C_Service_Error {
            get {
                return ResourceManager.GetString("C_Service_Error", resourceCulture);
            }
        }
        
        public static string C_Simple {
            get {
                return ResourceManager.GetString("C_Simple", resourceCulture);
            }
        }
        
        public static string C_Size {
            get {
                return ResourceManager.GetString("C_Size", resourceCulture);
            }
        }
        
        public static string C_Small {
            get {
                return ResourceManager.GetString("C_Small", resourceCulture);
            }
        }
        
        public static string C_Snap_to_Floor {
            get {
                return ResourceManager.GetString("C_Snap_to_Floor", resourceCulture);
            }
        }
        
        public static string C_Snap_to_Floor_Collectively {
            get {
                return ResourceManager.GetString("C_Snap_to_Floor_Collectively", resourceCulture);
            }
        }
        
        public static string C_Snap_to_Floor_Individually {
            get {
                return ResourceManager.GetString("C_Snap_to_Floor_Individually", resourceCulture);
            }
        }
        
        public static string C_Snap_to_Ground {
            get {
                return ResourceManager.GetString("C_Snap_to_Ground", resourceCulture);
            }
        }
        
        public static string C_Speed {
            get {
                return ResourceManager.GetString("C_Speed", resourceCulture);
            }
        }
        
        public static string C_Spherical {
            get {
                return ResourceManager.GetString("C_Spherical", resourceCulture);
            }
        }
        
        public static string C_Standard {
            get {
                return ResourceManager.GetString("C_Standard", resourceCulture);
            }
        }
        
        public static string C_Start {
            get {
                return ResourceManager.GetString("C_Start", resourceCulture);
            }
        }
        
        public static string C_Status_Colon {
            get {
                return ResourceManager.GetString("C_Status_Colon", resourceCulture);
            }
        }
        
        public static string C_Stop {
            get {
                return ResourceManager.GetString("C_Stop", resourceCulture);
            }
        }
        
        public static string C_Sun_Study {
            get {
                return ResourceManager.GetString("C_Sun_Study", resourceCulture);
            }
        }
        
        public static string C_Sunlight {
            get {
                return ResourceManager.GetString("C_Sunlight", resourceCulture);
            }
        }
        
        public static string C_Sunlight_Tab {
            get {
                return ResourceManager.GetString("C_Sunlight_Tab", resourceCulture);
            }
        }
        
        public static string C_Supported {
            get {
                return ResourceManager.GetString("C_Supported", resourceCulture);
            }
        }
        
        public static string C_SupportsAvx2 {
            get {
                return ResourceManager.GetString("C_SupportsAvx2", resourceCulture);
            }
        }
        
        public static string C_System_Memory {
            get {
                return ResourceManager.GetString("C_System_Memory", resourceCulture);
            }
        }
        
        public static string C_Tab_Properties {
            get {
                return ResourceManager.GetString("C_Tab_Properties", resourceCulture);
            }
        }
        
        public static string C_Terminate_Current_Render {
            get {
                return ResourceManager.GetString("C_Terminate_Current_Render", resourceCulture);
            }
        }
        
        public static string C_Texture {
            get {
                return ResourceManager.GetString("C_Texture", resourceCulture);
            }
        }
        
        public static string C_Texture_Mapping {
            get {
                return ResourceManager.GetString("C_Texture_Mapping", resourceCulture);
            }
        }
        
        public static string C_Textures {
            get {
                return ResourceManager.GetString("C_Textures", resourceCulture);
            }
        }
        
        public static string C_Threshold {
            get {
                return ResourceManager.GetString("C_Threshold", resourceCulture);
            }
        }
        
        public static string C_Tiles {
            get {
                return ResourceManager.GetString("C_Tiles", resourceCulture);
            }
        }
        
        public static string C_Time_Limit {
            get {
                return ResourceManager.GetString("C_Time_Limit", resourceCulture);
            }
        }
        
        public static string C_Tint {
            get {
                return ResourceManager.GetString("C_Tint", resourceCulture);
            }
        }
        
        public static string C_Toggle_BackPlate_Visible {
            get {
                return ResourceManager.GetString("C_Toggle_BackPlate_Visible", resourceCulture);
            }
        }
        
        public static string C_Toggle_Environment_Visible {
            get {
                return ResourceManager.GetString("C_Toggle_Environment_Visible", resourceCulture);
            }
        }
        
        public static string C_Tolerance_mm {
            get {
                return ResourceManager.GetString("C_Tolerance_mm", resourceCulture);
            }
        }
        
        public static string C_Trial {
            get {
                return ResourceManager.GetString("C_Trial", resourceCulture);
            }
        }
        
        public static string C_True {
            get {
                return ResourceManager.GetString("C_True", resourceCulture);
            }
        }
        
        public static string C_Turntable {
            get {
                return ResourceManager.GetString("C_Turntable", resourceCulture);
            }
        }
        
        public static string C_Twist {
            get {
                return ResourceManager.GetString("C_Twist", resourceCulture);
            }
        }
        
        public static string C_Type {
            get {
                return ResourceManager.GetString("C_Type", resourceCulture);
            }
        }
        
        public static string C_Type_Ascending {
            get {
                return ResourceManager.GetString("C_Type_Ascending", resourceCulture);
            }
        }
        
        public static string C_Type_Descending {
            get {
                return ResourceManager.GetString("C_Type_Descending", resourceCulture);
            }
        }
        
        public static string C_Uncertified {
            get {
                return ResourceManager.GetString("C_Uncertified", resourceCulture);
            }
        }
        
        public static string C_Undefined {
            get {
                return ResourceManager.GetString("C_Undefined", resourceCulture);
            }
        }
        
        public static string C_Undo {
            get {
                return ResourceManager.GetString("C_Undo", resourceCulture);
            }
        }
        
        public static string C_Unit {
            get {
                return ResourceManager.GetString("C_Unit", resourceCulture);
            }
        }
        
        public static string C_Unknown {
            get {
                return ResourceManager.GetString("C_Unknown", resourceCulture);
            }
        }
        
        public static string C_Unsupported {
            get {
                return ResourceManager.GetString("C_Unsupported", resourceCulture);
            }
        }
        
        public static string C_URL {
            get {
                return ResourceManager.GetString("C_URL", resourceCulture);
            }
        }
        
        public static string C_Use_Web_Help {
            get {
                return ResourceManager.GetString("C_Use_Web_Help", resourceCulture);
            }
        }
        
        public static string C_Username {
            get {
                return ResourceManager.GetString("C_Username", resourceCulture);
            }
        }
        
        public static string C_Video {
            get {
                return ResourceManager.GetString("C_Video", resourceCulture);
            }
        }
        
        public static string C_Visible {
            get {
                return ResourceManager.GetString("C_Visible", resourceCulture);
            }
        }
        
        public static string C_Width {
            get {
                return ResourceManager.GetString("C_Width", resourceCulture);
            }
        }
        
        public static string C_X {
            get {
                return ResourceManager.GetString("C_X", resourceCulture);
            }
        }
        
        public static string C_Y {
            get {
                return ResourceManager.GetString("C_Y", resourceCulture);
            }
        }
        
        public static string C_Yes {
            get {
                return ResourceManager.GetString("C_Yes", resourceCulture);
            }
        }
        
        public static string C_Z {
            get {
                return ResourceManager.GetString("C_Z", resourceCulture);
            }
        }
        
        public static string C_Zoom {
            get {
                return ResourceManager.GetString("C_Zoom", resourceCulture);
            }
        }
        
        public static string C_ZoomToFit {
            get {
                return ResourceManager.GetString("C_ZoomToFit", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Appearance_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Appearance_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Decal_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Decal_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Group_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Group_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Materials_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Materials_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Model_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Model_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Models_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Models_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Part_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Part_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string ModelCommandHandlers_Edit_Pattern_DoExecutePropertiesPopup {
            get {
                return ResourceManager.GetString("ModelCommandHandlers_Edit_Pattern_DoExecutePropertiesPopup", resourceCulture);
            }
        }
        
        public static string PM_Large_List {
            get {
                return ResourceManager.GetString("PM_Large_List", resourceCulture);
            }
        }
        
        public static string PM_Small_List {
            get {
                return ResourceManager.GetString("PM_Small_List", resourceCulture);
            }
        }
    }
}
