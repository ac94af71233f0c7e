using System.Reflection;

namespace Daldarix.Common.DataModel.Contexts
{
    /// <summary>
    /// The data model's part of an application's shell context; its services live per document
    /// (IDataModelDocumentContext), so the shell adds none.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDataModelContext
    {
    }
}
