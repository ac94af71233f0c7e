/*
 * Keeps named items of one type in a dictionary and ignores a null name in every operation. Add
 * refuses a duplicate name and logs a warning. Update only replaces an entry that already exists.
 * Get returns the type's default value for a missing or null name. The material subclass keys each
 * material by its own Name.
 */
using System.Collections.Generic;
using LANLETRA.ProRender.Framework.Logging;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizCollection<T>
    {
        private Dictionary<string, T> _items;

        public RprVizCollection()
        {
            _items = new Dictionary<string, T>();
        }

        public void Add(string name, T item)
        {
            if (name == null) return;
            if (_items.ContainsKey(name))
            {
                Log.Warning($"Collection already contains an entry with name {name}", true);
                return;
            }
            _items.Add(name, item);
        }

        public void Update(string name, T item)
        {
            if (name == null || !_items.ContainsKey(name)) return;
            _items[name] = item;
        }

        public void Remove(string name)
        {
            if (name == null || !_items.ContainsKey(name)) return;
            _items.Remove(name);
        }

        public T Get(string name)
        {
            T item = default(T);
            // On a miss, TryGetValue sets item to default, so an unknown name and a null name both
            // return default(T).
            if (name != null) _items.TryGetValue(name, out item);
            return item;
        }

        public bool Has(string name)
        {
            return name != null && _items.ContainsKey(name);
        }
    }

    public class RprVizMaterials : RprVizCollection<RprVizMaterial>
    {
        public void AddMaterial(RprVizMaterial material)
        {
            if (material.Name == null) return;
            // A duplicate material name triggers the base class warning and keeps the first
            // material.
            Add(material.Name, material);
        }
    }
}
