/*
 * Describes an animatable video texture: frame rate, width, height, duration and its inventory
 * texture. The source is either an image sequence, held as frame files and texture nodes, or a
 * video given by location and extension.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IVideoTextureDataModel : IAnimatableDataModel
    {
        float FPS { get; }

        string FramesLocation { get; }

        int Width { get; }

        int Height { get; }

        IInventoryTextureDataModel Texture { get; }

        float Duration { get; }

        string[] Files { get; }

        List<InventoryTextureNode> FramesTextureInfoDictionary { get; }

        bool IsImageSequence { get; }

        string VideoExtension { get; }

        string VideoLocation { get; }
    }
}
