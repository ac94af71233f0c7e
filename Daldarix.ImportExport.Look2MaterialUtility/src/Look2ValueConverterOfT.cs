namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;

    /// <summary>
    /// Typed base of the value converters: unboxes both sides and hands them to the typed conversions.
    /// </summary>
    /// <typeparam name="TLook2">Type of the value on the Look2 side.</typeparam>
    /// <typeparam name="TExchange">Type of the value on the Exchange side.</typeparam>
    public abstract class Look2ValueConverter<TLook2, TExchange> : Look2ValueConverter
    {
        /// <summary>
        /// Type the Look2 value parameters are read as before conversion and written from after it.
        /// </summary>
        public override Type Look2Type
        {
            get { return typeof(TLook2); }
        }

        /// <summary>
        /// Converts a Look2 value into an Exchange value. An incoming Exchange value of another type counts as default(TExchange).
        /// </summary>
        public override void ConvertToExchange(object look2Value, ref object exchangeValue)
        {
            TExchange output = exchangeValue is TExchange ? (TExchange)exchangeValue : default(TExchange);
            this.DoConvertToExchange((TLook2)look2Value, ref output);
            exchangeValue = output;
        }

        /// <summary>
        /// Converts an Exchange value into a Look2 value. An incoming Look2 value of another type counts as default(TLook2).
        /// </summary>
        public override void ConvertToLook2(object exchangeValue, ref object look2Value)
        {
            TLook2 output = look2Value is TLook2 ? (TLook2)look2Value : default(TLook2);
            this.DoConvertToLook2((TExchange)exchangeValue, ref output);
            look2Value = output;
        }

        /// <summary>
        /// Converts a Look2 value into an Exchange value; output holds the previous Exchange value on entry.
        /// </summary>
        protected abstract void DoConvertToExchange(TLook2 input, ref TExchange output);

        /// <summary>
        /// Converts an Exchange value into a Look2 value; output holds the previous Look2 value on entry.
        /// </summary>
        protected abstract void DoConvertToLook2(TExchange input, ref TLook2 output);
    }
}
