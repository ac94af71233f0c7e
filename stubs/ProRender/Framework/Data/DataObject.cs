// Stand-in for the ProRender framework's scene-data base (LANLETRA.ProRender.Framework.Data): data compares and copies by its public properties, so a change is seen as a difference.
using System.Linq;
using System.Reflection;

namespace LANLETRA.ProRender.Framework.Data
{
    public abstract class DataObject
    {
        private PropertyInfo[] Properties => GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        /// <summary>
        /// A copy whose nested data are copies too; arrays and other values are shared.
        /// </summary>
        public T CopyAs<T>() where T : DataObject
        {
            var copy = (DataObject)MemberwiseClone();
            foreach (var p in Properties)
            {
                if (p.GetValue(this) is DataObject nested)
                {
                    p.SetValue(copy, nested.CopyAs<DataObject>());
                }
            }
            return (T)copy;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && Properties.All(p => Equals(p.GetValue(this), p.GetValue(obj)));
        }

        public override int GetHashCode() => GetType().GetHashCode();
    }
}
