#region

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    // This interface should be expended into implementations that serve the long tail of
    // all the different ways that we may want to import Nodes in.  Are we importing "into"
    // the handle, the group, the document, etc -- and also from the perspectives of how
    // to import it, from a "standard" file, a particular file format (ie, 3DS), from our
    // own project-based packaging format, etc.
    //
    // Your implementation of an ICreateNodeFromFile needs to actually perform the import and attach
    // it in the right place in the tree, and return the newly created BackgroundPlate

    internal interface ICreateNodeFromFile<TDataModel> where TDataModel : class, IBaseDataModel
    {
        /// <summary>
        /// Imports the file and attaches the resulting node through the changer given, then returns
        /// the new node.
        /// </summary>
        TDataModel CreateAndAdd(string filename, IChanger changer);
        /// <summary>
        /// Kept separate from CreateAndAdd, so a caller can add a node without making it current.
        /// </summary>
        void MakeCurrent(TDataModel backgroundPlate);
    }
}
