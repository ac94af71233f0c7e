using System.Windows.Controls;
using System.Windows.Data;
using Daldarix.LocalizationResources.ContextMenuResources;

namespace Daldarix.UI.ContextMenus
{
    /// <summary>
    /// The context menu of the camera's render region frame; its DataContext is the camera, whose
    /// lock and remove commands the items run.
    /// </summary>
    public class CameraRegionContextMenu : ContextMenu
    {
        public CameraRegionContextMenu()
        {
            AddItem(ContextMenuResource.CRCM_Lock_Region_Header, "LockRegionCommand");
            AddItem(ContextMenuResource.CRCM_Lock_Region_and_Camera_Header, "LockRegionAndCameraCommand");
            AddItem(ContextMenuResource.CRCM_Remove_Region_Header, "RemoveRegionCommand");
        }

        private void AddItem(string header, string commandPath)
        {
            var item = new MenuItem { Header = header };
            item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath));
            Items.Add(item);
        }
    }
}
