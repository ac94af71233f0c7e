/*
 * Two position changer types with identical behavior, which is inherited from
 * PositionChangerCommon. They differ only in the changer passed to the base: an IUndoRedoChanger
 * for document edits and an IAnimationChanger for animation.
 */
using System.Linq.Expressions;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;

namespace Daldarix.Common.DataModel.Manage
{
    public class PositionChanger : PositionChangerCommon, IDocumentPositionChanger
    {
        public PositionChanger(IUndoRedoChanger changer, IDataProvider dataProvider)
            : base(changer, dataProvider)
        {

        }
    }

    public class AnimationPositionChanger : PositionChangerCommon, IAnimationPositionChanger
    {
        public AnimationPositionChanger(IAnimationChanger changer, IDataProvider dataProvider)
            : base(changer, dataProvider)
        {

        }
    }
}
