namespace Daldarix.Common.DataModel.Base
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;

    using Daldarix.Common.Base.Types.Interfaces;

    /// <summary>
    /// List with <see cref="System.Collections.Specialized.INotifyCollectionChanged"/> fuctionality as well
    /// as implementing a custom toString.
    /// </summary>
    /// <typeparam name="T">
    /// Type of the list
    /// </typeparam>
    [Obfuscation(Exclude = true)]
    public class SelectableList<T> : ObservableCollection<T>
        where T : ISelectable, INotifyPropertyChanged
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectableList{T}"/> class.
        /// </summary>
        public SelectableList()
            : base()
        {
            // Intentionally empty
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectableList{T}"/> class.  
        /// with an existing <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <param name="collection">
        /// Collection to initialize with.
        /// </param>
        public SelectableList(IEnumerable<T> collection)
            : base(collection)
        {
            // Intentionally empty
        }

        #endregion
        #region Public Methods and Operators

        /// <summary>
        /// Gets a string output of the selected items.
        /// </summary>
        /// <returns>
        /// String with a separated list of all the selected items.
        /// </returns>
        public override string ToString()
        {
            // An empty list returns an empty string without building anything.
            if (this.Count == 0)
            {
                return String.Empty;
            }

            // Only selected items are listed, each followed by a separator; for selected "A" and
            // "B" this gives "A, B, " before trimming.
            var bob = new StringBuilder();
            foreach (var item in this)
            {
                if (!item.IsSelected)
                {
                    continue;
                }

                // Each item is rendered through its own ToString.
                bob.Append(item);
                bob.Append(", ");
            }

            // Trims the trailing separator, giving "A, B"; with nothing selected the result is
            // empty. Commas or spaces at the end of the last item's own text are trimmed too.
            return bob.ToString().TrimEnd(new char[] { ',', ' ' });
        }

        #endregion
    }
}
