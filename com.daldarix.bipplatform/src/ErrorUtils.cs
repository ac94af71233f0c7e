/*
 * Factory helpers that build exceptions, mostly ParserException, so callers can write "throw
 * ErrorUtils.Create...(...)". The position-aware overloads format twice: first the caller's format
 * string with its arguments, then the result is placed into a fixed template together with the
 * position and error text. CreateNotImpException returns a NotImplementedException typed as plain
 * Exception.
 */
using System;

namespace com.daldarix.bipplatform
{
    public class ErrorUtils
    {
        #region Public Methods

        public static ParserException CreateAppError(string what)
        {
            return new ParserException(what);
        }

        public static ParserException CreateArgError(string s)
        {
            return new ParserException(s);
        }

        /// <summary>
        /// Create error for program internal errors.
        /// </summary>
        /// <param name="s">the format string of the exception message</param>
        /// <param name="position">the position in the text as a string where the error occurred</param>
        /// <param name="errorText">the description of the error</param>
        /// <param name="args">any args to the format string</param>
        public static ParserException CreateAppError(string s, string position, string errorText, object[] args)
        {
            // Formats with the current culture, unlike BipStreamWriter's invariant formatting.
            string format = string.Format(s, args);
            // For example, s "bad {0}", args {7}, position "12:3" and errorText "eof" give "Error
            // 'bad 7' at 12:3 : eof".
            String internalError = StringUtils.Format("Error '{0}' at {1} : {2}", format, position, errorText);
            return new ParserException(internalError);
        }

        /// <summary>
        /// Create error for program internal errors.
        /// </summary>
        /// <param name="e">the inner exception</param>
        /// <param name="s">the format string of the exception message</param>
        /// <param name="position">the position in the text as a string where the error occurred</param>
        /// <param name="errorText">the description of the error</param>
        /// <param name="args">any args to the format string</param>
        public static ParserException CreateAppError(Exception e, string s, string position, string errorText, object[] args)
        {
            // Builds the same message as the four-argument overload but keeps e as the inner
            // exception.
            s = string.Format(s, args);
            String internalError = StringUtils.Format("Error '{0}' at {1} : {2}", s, position, errorText);
            return new ParserException(internalError, e);
        }

        public static Exception CreateNotImpException(String s)
        {
            return new NotImplementedException(s);
        }

        #endregion

        /// <summary>
        /// The message is used unchanged and ex becomes the inner exception.
        /// </summary>
        public static ParserException CreateAppError(string s, Exception ex)
        {
            return new ParserException(s, ex);
        }
    }
}
