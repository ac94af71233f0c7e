/*
 * Lists the choices for closing a document, with SaveAndClose fixed at zero.
 */
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.Controllers;

[Obfuscation(Exclude = true)]
public enum DocumentClosingOptions{
    SaveAndClose = 0, 
    Close, 
    Cancel
}
