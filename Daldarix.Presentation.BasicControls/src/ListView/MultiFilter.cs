using System;
using System.Collections.Generic;

namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// Combines the predicates in Filters into the one FilterFunction a collection view takes.
    /// </summary>
    public abstract class MultiFilter : IMultiFilter, IFilterFunction
    {
        private readonly List<Predicate<object>> filters = new List<Predicate<object>>();

        public IList<Predicate<object>> Filters
        {
            get { return filters; }
        }

        public Predicate<object> FilterFunction
        {
            get { return Accepts; }
        }

        protected abstract bool Accepts(object item);
    }
}
