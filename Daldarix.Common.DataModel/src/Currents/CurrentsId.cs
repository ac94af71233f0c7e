/*
 * Identifies one kind of current item by a GUID, together with a name, the data model interface it
 * stands for and a list of filter types. Equality and hash codes depend on the GUID alone.
 */
using System;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Currents
{
    public class CurrentsId
    {
        readonly Guid guid;
        readonly string name;
        readonly Type dataModelType;
        readonly Type[] filterTypes;

        public CurrentsId(string name, string guidString, Type dataModelType, Type[] filterTypes)
        {
            this.name = name;
            // A string that is not a valid GUID throws here.
            guid = new Guid(guidString);
            this.filterTypes = filterTypes;
            this.dataModelType = dataModelType;
        }

        public Type DataModelType => dataModelType;

        public string Name => name;

        public override string ToString()
        {
            return $@"CurrentsId: {name} : {guid}";
        }

        /// <summary>
        /// Two ids with the same GUID are equal even if their names or types differ; objects that
        /// are not CurrentsId fall back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var ids = obj as CurrentsId;

            if (ids != null)
                return ids.guid == guid;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        /// <summary>
        /// Returns true when the model's runtime type implements or derives from any filter type.
        /// An empty filter list gives false, and a null model throws at GetType.
        /// </summary>
        public bool FilterFunction(IBaseDataModel dataModel)
        {
            foreach (var type in filterTypes)
            {
                if (type.IsAssignableFrom(dataModel.GetType()))
                    return true;
            }

            return false;
        }
    }
}
