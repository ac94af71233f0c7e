namespace Daldarix.Common.Project.Project
{
    /// <summary>
    /// Represents a Daldarix Project Document.
    /// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
    public interface IProjectDocument : ISubtree
    {
		/// <summary>
		/// The file backing this document.
		/// </summary>
		ProjectDocumentFile ProjectDocumentFile { get; set; }
    }
}
