// Stand-in for the CAD host's interop types (swconst): the kinds of host application, as the add-in embedded them.
namespace SolidWorks.Interop.swconst
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Desktop is 0, so an unset swApplicationType_e value reads as Desktop.
    /// </summary>
    [Guid("ECDB0C43-56D7-4C24-8366-5D74868D4053")]
    public enum swApplicationType_e
    {
        swApplicationType_3DEXPERIENCE = 1,
        swApplicationType_Desktop = 0,
        swApplicationType_WithConnector = 2
    }
}
