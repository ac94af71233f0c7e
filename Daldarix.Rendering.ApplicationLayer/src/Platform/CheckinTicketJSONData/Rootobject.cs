/*
 * Nested get/set classes describe one result: Rootobject holds a success flag, a status code, a
 * Csrf name/value pair and Datum entries, each wrapping a Dataelements object with three ticket
 * strings.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.CheckinTicketJSONData
{
    public class Rootobject
    {
        public bool success { get; set; }
        public int statusCode { get; set; }
        public Csrf csrf { get; set; }
        public Datum[] data { get; set; }
        /// <summary>
        /// Typed as object, so definitions and children carry no known shape.
        /// </summary>
        public object[] definitions { get; set; }
    }

    public class Csrf
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class Datum
    {
        public Dataelements dataelements { get; set; }
        public object[] children { get; set; }
    }

    public class Dataelements
    {
        public string ticketURL { get; set; }
        public string ticketparamname { get; set; }
        public string ticket { get; set; }
    }
}
