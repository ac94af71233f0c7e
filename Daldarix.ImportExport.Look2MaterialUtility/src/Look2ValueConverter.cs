namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;

    /// <summary>
    /// Converts one value between its Look2 form and the form of the Exchange property it is mapped to.
    /// </summary>
    public abstract class Look2ValueConverter
    {
        /// <summary>
        /// Type the Look2 value parameters are read as before conversion and written from after it.
        /// </summary>
        public abstract Type Look2Type { get; }

        /// <summary>
        /// Converts a Look2 value into an Exchange value.
        /// </summary>
        /// <param name="look2Value">Value read from the Look2 value parameters, of type Look2Type.</param>
        /// <param name="exchangeValue">Exchange value to convert into; holds the mapping's default on entry.</param>
        public abstract void ConvertToExchange(object look2Value, ref object exchangeValue);

        /// <summary>
        /// Converts an Exchange value into a Look2 value.
        /// </summary>
        /// <param name="exchangeValue">Value read from the Exchange property.</param>
        /// <param name="look2Value">Look2 value to convert into; holds the current Look2 value on entry.</param>
        public abstract void ConvertToLook2(object exchangeValue, ref object look2Value);
    }
}
