/*
 * Binds the shared texture view model base to bump-map data models, adding no members.
 */
using System.Reflection;

using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class BumpMapViewModel : BaseTextureViewModel<IBumpMapDataModel>
    {
    }
}
