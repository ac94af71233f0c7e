// Stand-in for the document import of the native SimLab SDK (not to be had): it reads no format, so it makes no document.
namespace SimLab
{
	internal sealed class CSimLabDocument
	{
		private CSimLabDocument()
		{
		}

		/// <summary>
		/// Returns null and says in error why: no file format can be read here.
		/// </summary>
		public static CSimLabDocument Import(string filePath, out string error)
		{
			error = "The SimLab SDK is not available: " + filePath + " cannot be read.";
			return null;
		}
	}
}
