using System;

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <inheritdoc />
	/// <summary>
	/// A very simple exception class for wrapping other exceptions that might occur during spatial import.
	/// </summary>
	[Serializable]
    public class SpatialImportException : Exception
    {
	    /// <exclude />
	    protected SpatialImportException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
	    {
	    }

	    /// <exclude />
        public SpatialImportException(string message, Exception exception) : base(message, exception)
        {
        }

	    /// <inheritdoc />
        public SpatialImportException(string message) : base(message)
        {
        }

	    /// <inheritdoc />
        public SpatialImportException()
        {
        }
    }
}
