// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: a dictionary locator with an optional parent.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.ObjectBuilder
{
    public class Locator : IReadWriteLocator
    {
        private readonly IReadWriteLocator parentLocator;
        /// <summary>
        /// Entries are held by strong references here, while ObjectBuilder's Locator keeps weak
        /// ones, so every value stays alive as long as this locator does.
        /// </summary>
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public Locator()
        {
        }

        public Locator(IReadWriteLocator parentLocator)
        {
            this.parentLocator = parentLocator;
        }

        public IReadWriteLocator ParentLocator
        {
            get { return parentLocator; }
        }

        public bool Contains(object key, SearchMode options)
        {
            if (items.ContainsKey(key))
                return true;
            return options == SearchMode.Up && parentLocator != null && parentLocator.Contains(key, SearchMode.Up);
        }

        public object Get(object key)
        {
            object value;
            if (items.TryGetValue(key, out value))
                return value;
            return parentLocator != null ? parentLocator.Get(key) : null;
        }

        public void Add(object key, object value)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            items.Add(key, value);
        }
    }
}
