/*
 * Declares loading a texture from an IWebFileViewModel and refreshing an inventory texture data
 * model from disk.
 */
using System;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public interface ITextureManager
    {
        /// <summary>
        /// Success is reported only through the Action&lt;string&gt; callback, since the signature
        /// has no failure callback.
        /// </summary>
        void LoadTexture(IWebFileViewModel textureFile, Action<string> succeeded);

        void RefreshTextureFromDisk(IInventoryTextureDataModel dataModel);
    }
}
