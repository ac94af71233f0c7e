using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Daldarix.Common.Base.Diagnostics
{   
    /// <summary>
    /// This class captures the description and exception 
    /// information that is sent using the SendErrorReport method.
    /// </summary>
    public class ErrorReport
    {
        /// <summary>
        /// Fields start empty rather than null so appending and the emptiness checks in BuildText
        /// work without null guards.
        /// </summary>
        private readonly string description = String.Empty;
        private string user = String.Empty;
        private string userComments = String.Empty;
        private string additionalInfo = String.Empty;
        private readonly object exceptionObject;
        private readonly DateTime dateTime;
        private readonly ErrorSeverities severity;

        /// <summary>
        /// Creates an instance of the <see cref="ErrorReport"/> class.
        /// </summary>
        /// <param name="description">Any text to describe the error.</param>
        /// <param name="exceptionObject">The exception object.</param>
        public ErrorReport(string description, ErrorSeverities severity, Object exceptionObject)
        {
            this.description = description;
            this.exceptionObject = exceptionObject;
            this.severity = severity;
            // Local time, captured once at construction and shown in the report header.
            this.dateTime = System.DateTime.Now;
        }

        public string Description
        {
            get {return description;}
        }

        public ErrorSeverities Severity 
        {
            get { return severity; }
        }


        /// <summary>
        /// Gets or sets any text describing the user action or inaction 
        /// that initiated the current error.
        /// </summary>
        public string UserComments
        {
            get { return userComments; }
            set { userComments = value; }
        }

        /// <summary>
        /// Gets or sets any address information about the user that initiated the current error.
        /// </summary>
        public string User
        {
            get { return user; }
            set { user = value; }
        }

        /// <summary>
        /// Gets or sets any additional information about the error.
        /// </summary>
        public String AdditionalInfo
        {
            get { return additionalInfo; }
            set { additionalInfo = value; }
        }

        /// <summary>
        /// Adds string to additionalInfo member
        /// </summary>
        public void AddInfo(string info)
        {
            // Each call adds one line ending in a newline, so BuildText prints entries one per
            // line.
            additionalInfo += info + "\n";
        }

        /// <summary>
        /// Gets the exception object.
        /// </summary>
        public Object ExceptionObject
        {
            get { return exceptionObject; }
        }

        /// <summary>
        /// Gets the date and time.
        /// </summary>
        public DateTime DateTime
        {
            get { return dateTime; }
        }

        /// <summary>
        /// Builds a friendly, detailed message out of the
        /// Report object and returns it as a string.
        /// </summary>
        /// <returns>A string containing a detailed, friendly message.</returns>
        public string BuildText()
        {
            StringBuilder text = new StringBuilder();
            if (!String.IsNullOrEmpty(description))
            {
                text.AppendLine(description);
                text.AppendLine();
            }
                
            // The header is always written, even when the description and exception are missing.
            text.AppendFormat("Error occurred at {0} on {1}.  Build version is {2}.\n\n", dateTime.ToLongTimeString(), dateTime.ToLongDateString(), ProductVersionUtil.ProductVersionDescription);

            if (exceptionObject != null)
            {
                // Exceptions get the full chain; any other object is written as its type and
                // ToString text.
                if (exceptionObject is Exception)
                {
                    RecurseException((Exception)exceptionObject, text);
                }
                else
                {
                    text.AppendFormat("{0} - \"{1}\"\n\n", exceptionObject.GetType(), exceptionObject.ToString());
                }
            }
            if (!String.IsNullOrEmpty(additionalInfo))
            {
                text.Append(additionalInfo);
                text.AppendLine();
            }
            // Compared to empty only, so a null set through the property still prints the label.
            if (userComments != String.Empty)
                text.AppendFormat("User Comments: {0}", userComments);

            return text.ToString();
        }

        private static void RecurseException(Exception ex, StringBuilder text)
        {
            if (ex == null) return;
            // Recurses first, so the innermost exception is written before its wrappers and the
            // root cause appears at the top.
            RecurseException(ex.InnerException, text);

            text.AppendFormat("{0} = \"{1}\"\n\n", ex.GetType(), ex.Message);
            text.AppendFormat("Stack Trace:\n{0}\n\n", ex.StackTrace);

            // Assembly-loading exceptions carry the file name and fusion log, which explain
            // binding failures.
            if (ex is System.IO.FileNotFoundException)
            {
                System.IO.FileNotFoundException fileNotFoundException = ex as System.IO.FileNotFoundException;
                if (fileNotFoundException.FileName != null)
                    text.AppendFormat("FileName = {0}\n", fileNotFoundException.FileName);
                if (fileNotFoundException.FusionLog != null)
                    text.AppendFormat("Fusion Log:\n{0}\n\n", fileNotFoundException.FusionLog);
            }

            if (ex is System.BadImageFormatException)
            {
                System.BadImageFormatException badImageFormatException = ex as System.BadImageFormatException;
                if (badImageFormatException.FileName != null)
                    text.AppendFormat("FileName = {0}\n", badImageFormatException.FileName);
                if (badImageFormatException.FusionLog != null)
                    text.AppendFormat("Fusion Log:\n{0}\n\n", badImageFormatException.FusionLog);
            }

            if (ex is System.IO.FileLoadException)
            {
                System.IO.FileLoadException fileLoadException = ex as System.IO.FileLoadException;
                if (fileLoadException.FileName != null)
                    text.AppendFormat("FileName = {0}\n", fileLoadException.FileName);
                if (fileLoadException.FusionLog != null)
                    text.AppendFormat("Fusion Log:\n{0}\n\n", fileLoadException.FusionLog);
            }

            // These checks are independent, so an exception matching several types gets every
            // matching section.
            if (ex is System.TypeInitializationException)
            {
                System.TypeInitializationException initException = ex as System.TypeInitializationException;
                if (initException.TypeName != null)
                    text.AppendFormat("TypeName = {0}\n", initException.TypeName);
            }

            if (ex is System.TypeLoadException)
            {
                System.TypeLoadException loadException = ex as System.TypeLoadException;
                if (loadException.TypeName != null)
                    text.AppendFormat("TypeName = {0}\n", loadException.TypeName);
            }

        }
    }


}
