namespace Daldarix.UI.Help
{
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum TopicIds
    {
        /// <summary>
        /// No topic: the value of an element that names none, and the one asked for then (the help's home page).
        /// </summary>
        Null = 0,
        NoTopicSpecified = Null,
        /// <summary>
        /// Topic numbers start at 1000 and rise by one. Add new topics with the next free number
        /// and leave existing values unchanged, since each number identifies a help topic.
        /// </summary>
        IDH_TopicMin = 1000,
        IDH_Main_Window = 1001,
        IDH_Import_Dialog = 1002,
        IDH_Queue_Main_Window = 1003,
        IDH_Queue_Options = 1004,
        IDH_Viz_Options_General = 1005,
        IDH_Viz_Options_3D_Viewport = 1006,
        IDH_Viz_Options_User_Interface = 1007,
        IDH_Viz_Options_Import = 1008,
        IDH_Viz_Options_Export = 1009,
        IDH_Viz_Options_Preview = 1010,
        IDH_Viz_Options_Queue = 1011,
        IDH_Output_Tools_Snapshot_Tab = 1012,
        IDH_Output_Tools_Render_Tab = 1013,
        IDH_Output_Tools_Turntable_Tab = 1014,
        IDH_Output_Tools_Animation_Tab = 1015,
        IDH_Output_Tools_SunStudy_Tab = 1016,
        IDH_Viz_Options_Boost = 1017,
        IDH_Viz_Options_AutoRecover = 1018
    }
}
