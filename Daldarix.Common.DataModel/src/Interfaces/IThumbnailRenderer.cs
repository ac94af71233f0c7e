/*
 * Declares rendering a data model to a bitmap thumbnail, with a flag allowing mapper creation, and
 * shutting the renderer down.
 */
using System.Reflection;
using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IThumbnailRenderer
    {
        BitmapSource RenderThumbnail(IBaseDataModel dataModel, bool allowMapperCreation);

		void Shutdown();
    }
}
