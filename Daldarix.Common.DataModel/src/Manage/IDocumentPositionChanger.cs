using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Position changes applied to the document through the undo/redo changer.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDocumentPositionChanger : IPositionChanger
    {
    }
}
