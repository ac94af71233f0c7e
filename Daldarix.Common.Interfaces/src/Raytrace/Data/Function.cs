/*
 * Attribute set holding one function declaration string.
 */
namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class Function : AttributeSet
    {
        public string FunctionDecl { get; set; }
    }
}
