// Stand-in for MindTouch Dream: HTTP status of a DreamMessage.
namespace MindTouch.Dream
{
    public enum DreamStatus
    {
        Ok = 200,
        NotModified = 304,
        Forbidden = 403,
        NotFound = 404,
        InternalError = 500,
        ServiceUnavailable = 503
    }
}
