/*
 * One flat get/set class holds a success flag, which reads false until set, and four container and
 * content identifier strings.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.SwymPublishResponseJSONData
{
    public class Rootobject
    {
        public bool success { get; set; }
        public string containerId { get; set; }
        public string containerType { get; set; }
        public string contentSubjectURI { get; set; }
        public string contentId { get; set; }
    }
}
