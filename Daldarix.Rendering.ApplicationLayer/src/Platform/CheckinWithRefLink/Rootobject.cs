/*
 * Nested get/set classes: Rootobject pairs a Csrf name/value with Datum entries, each holding
 * title and parent strings plus Relateddata whose File entries carry title and receipt strings.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.CheckinWithRefLink
{
    public class Rootobject
    {
        public Csrf csrf { get; set; }
        public Datum[] data { get; set; }
    }

    public class Csrf
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class Datum
    {
        public Dataelements dataelements { get; set; }
        public Relateddata relateddata { get; set; }
        public string tempId { get; set; }
    }

    public class Dataelements
    {
        public string title { get; set; }
        public string parentId { get; set; }
        public string parentRelName { get; set; }
        public string parentDirection { get; set; }
    }

    public class Relateddata
    {
        public File[] files { get; set; }
    }

    public class File
    {
        public Dataelements1 dataelements { get; set; }
    }

    /// <summary>
    /// A separate type from Dataelements, so file entries carry a receipt instead of the parent
    /// fields, and neither can be assigned where the other is expected.
    /// </summary>
    public class Dataelements1
    {
        public string title { get; set; }
        public string receipt { get; set; }
    }
}
