/*
 * Two get/set classes: Rootobject wraps a Result of four strings, tk and three server fields,
 * alongside an untyped request_id, a nb_result string and untyped sourceInfos.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.SwymPublishUIResponseJSONData.GetTokenResponseJSONData
{
    public class Rootobject
    {
        public object request_id { get; set; }
        public string nb_result { get; set; }
        public Result result { get; set; }
        public object[] sourceInfos { get; set; }
    }

    public class Result
    {
        public string tk { get; set; }
        public string ServerVersion { get; set; }
        public string ProductName { get; set; }
        public string ServerToken { get; set; }
    }
}
