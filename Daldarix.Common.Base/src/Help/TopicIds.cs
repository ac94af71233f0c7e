using System.Reflection;

namespace Daldarix.Common.Base.Help
{
    /// <summary>
    /// HTML Help Topic IDs recognized by this module
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum TopicIds
    {
        /// <summary>
        /// No topic: the unset value.
        /// </summary>
        PluginHome = 0,

        /// <summary>
        /// local:  Minimum valid topic ID
        /// </summary>
        IDH_TopicMin = 1000,


        /// <summary>
        /// local:  Main window
        /// </summary>
        IDH_Main_Window,

        /// <summary>
        /// local:  Import dialog
        /// </summary>
        IDH_Import_Dialog,

        /// <summary>
        /// local:  Queue Main Window
        /// </summary>
        IDH_Queue_Main_Window,

        /// <summary>
        /// local:  Queue Options
        /// </summary>
        IDH_Queue_Options,

        /// <summary>
        /// local:  Visualizer Options - General Page
        /// </summary>
        IDH_Viz_Options_General,

        /// <summary>
        /// local:  Visualizer Options - 3D Viewport Page
        /// </summary>
        IDH_Viz_Options_3D_Viewport,

        /// <summary>
        /// local:  Visualizer Options - User Interface Page
        /// </summary>
        IDH_Viz_Options_User_Interface,

        /// <summary>
        /// local:  Visualizer Options - Import Page
        /// </summary>
        IDH_Viz_Options_Import,

        /// <summary>
        /// local:  Visualizer Options - Export Page
        /// </summary>
        IDH_Viz_Options_Export,

        /// <summary>
        /// local:  Visualizer Options - Preview Page
        /// </summary>
        IDH_Viz_Options_Preview,

        /// <summary>
        /// local:  Visualizer Options - Queue Page
        /// </summary>
        IDH_Viz_Options_Queue,

        /// <summary>
        /// local:  Visualizer Output  - Snapshot Tab
        /// </summary>
        IDH_Output_Tools_Snapshot_Tab,

        /// <summary>
        /// local:  Visualizer Output  - Render Tab
        /// </summary>
        IDH_Output_Tools_Render_Tab,

        /// <summary>
        /// local:  Visualizer Output  - Turntable Tab
        /// </summary>
        IDH_Output_Tools_Turntable_Tab,

        /// <summary>
        /// local:  Visualizer Output  - Animation Tab
        /// </summary>
        IDH_Output_Tools_Animation_Tab,

        /// <summary>
        /// local:  Visualizer Output  - Sun Study Tab
        /// </summary>
        IDH_Output_Tools_SunStudy_Tab,

        /// <summary>
        /// Members from here on carry no explicit values, so each takes the previous value plus
        /// one. Inserting or reordering a member shifts every later ID and breaks the link to its
        /// help topic; add new topics only at the end.
        /// </summary>
        IDH_Viz_Options_Boost,

        IDH_Viz_Options_AutoRecover,

        IDH_Viz_Help_Legal,

        IDH_Viz_Help_Boost,

        IDH_Viz_Help_3DEXP_Open,

        IDH_Viz_Help_Offline_Mode,

        /// <summary>
        /// Render wizard pages, one topic per page.
        /// </summary>
        IDH_Viz_Render_Wizard_Start_Page,

        IDH_Viz_Render_Wizard_Interactive_Page,

        IDH_Viz_Render_Wizard_Animation_Page,

        IDH_Viz_Render_Wizard_Media_Page,

        IDH_Viz_Render_Wizard_Size_Page,

        IDH_Viz_Render_Wizard_Quality_Page,

        IDH_Viz_Render_Wizard_Output_Page
    }
}
