// Stand-in for IE's HTML DOM interop (mshtml, not served): the element type of an event's source; no members are called on it.
namespace mshtml
{
    public interface IHTMLElement
    {
    }
}
