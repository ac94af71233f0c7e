/*
 * One flat get/set class holds three plain strings, each of them null until assigned.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.PublishResponseJSONData
{
    public class Rootobject
    {
        public string platform_instance { get; set; }
        public string community_id { get; set; }
        public string content_type { get; set; }
    }
}
