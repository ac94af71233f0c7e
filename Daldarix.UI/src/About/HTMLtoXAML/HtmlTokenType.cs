using System;

namespace Daldarix.UI.About.HTMLtoXAML
{
    /// <summary>
    /// Kinds of token the HTML lexer produces. EOF marks the end of input, and Atom stands for an
    /// attribute value whether or not it was quoted.
    /// </summary>
    internal enum HtmlTokenType
    {
        OpeningTagStart, // "<tagname"
        ClosingTagStart, // "</tagname"
        TagEnd, // ">"
        EmptyTagEnd, // "/>"
        EqualSign, // "="
        Name, // Attribute name
        Atom, // Attribute value proper, either in quotes or without them
        Text, // Text
        Comment, // "<!-- .. -->"
        EOF, // End of file 
    }
}
