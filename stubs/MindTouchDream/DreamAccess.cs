// Stand-in for MindTouch Dream: access levels, lowest first; a public feature method needs Public, an internal one Internal, any other Private.
namespace MindTouch.Dream
{
    public enum DreamAccess
    {
        Public,
        Internal,
        Private
    }
}
