/*
 * Exposes the inherited PositionChangerCommon behaviour through IUiPositionChanger and adds no
 * logic of its own.
 */
using Daldarix.Common.Graphics;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel;
using Daldarix.Common.Base;


namespace Daldarix.LorbeTra.Manipulate.Manage
{
    public class UiPositionChanger : PositionChangerCommon, IUiPositionChanger
    {
        /// <summary>
        /// Passes both arguments straight to the base constructor, which does any storing or
        /// checking.
        /// </summary>
        public UiPositionChanger(IUiChanger changer, IAnimationDataProvider dataProvider)
            : base(changer, dataProvider)
        {
        }
    }
}
