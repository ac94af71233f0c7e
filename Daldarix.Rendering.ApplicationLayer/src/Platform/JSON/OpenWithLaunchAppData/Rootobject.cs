/*
 * One flat get/set class holds four identifier strings and a taxonomy string array, which stays
 * null until assigned.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.JSON.OpenWithLaunchAppData
{
    public class Rootobject
    {
        public string objectId { get; set; }
        public string objectType { get; set; }
        public string envId { get; set; }
        public string serviceId { get; set; }
        public string[] objectTaxonomies { get; set; }
    }
}
