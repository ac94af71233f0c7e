using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Scene;

namespace Daldarix.LorbeTra.Export.SceneAssembly
{
    /// <summary>
    /// An animation found while the scene is built, kept until every node exists: the animation,
    /// the object it moves and the node its own scene node goes under.
    /// </summary>
    internal class AnimationToExport
    {
        public IAnimationDataModel anim;
        public IPositionableDataModel part;
        public SceneNode parentSceneNode;
        public ExchangeSceneProvider sceneProvider;
    }
}
