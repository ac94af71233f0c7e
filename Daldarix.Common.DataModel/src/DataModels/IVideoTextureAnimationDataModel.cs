/*
 * Joins the animation and time frame data model contracts into one type without adding members.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IVideoTextureAnimationDataModel : IAnimationDataModel, ITimeFrameDataModel
    {
    }
}
