/*
 * Nested get/set classes describe a result tree: Rootobject carries a success flag, a status code,
 * a Csrf name/value pair and Datum entries. Each Datum has identifiers, a title and a Relateddata
 * that groups files, owners and originators. Each File then has its own Relateddata1 that lists
 * only owners. The person-like entries share id, cestamp and type, a name/firstname/lastname
 * element, and untyped children.
 */
namespace Daldarix.Rendering.ApplicationLayer.Platform.WSCalls.CheckinLinkWithRefLinkResponse
{
    public class Rootobject
    {
        /// <summary>
        /// Unset bool and int members read false and 0, so a missing success reads as failure and a
        /// missing statusCode as 0.
        /// </summary>
        public bool success { get; set; }
        public int statusCode { get; set; }
        public Csrf csrf { get; set; }
        /// <summary>
        /// Reference members such as this array stay null, not empty, until assigned; guard before
        /// iterating.
        /// </summary>
        public Datum[] data { get; set; }
        public object[] definitions { get; set; }
    }

    public class Csrf
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class Datum
    {
        public string id { get; set; }
        public string tempId { get; set; }
        public string cestamp { get; set; }
        public string type { get; set; }
        public Dataelements dataelements { get; set; }
        public Relateddata relateddata { get; set; }
        public object[] children { get; set; }
    }

    public class Relateddata
    {
        public File[] files { get; set; }
        public Ownerinfo1[] ownerInfo { get; set; }
        public Originatorinfo[] originatorInfo { get; set; }
    }

    public class File
    {
        public string id { get; set; }
        public string relId { get; set; }
        public string cestamp { get; set; }
        public string type { get; set; }
        public Dataelements1 dataelements { get; set; }
        public Relateddata1 relateddata { get; set; }
        public object[] children { get; set; }
    }

    /// <summary>
    /// Only ownerInfo exists at file level; originator data is reachable only through the
    /// Datum-level Relateddata.
    /// </summary>
    public class Relateddata1
    {
        public Ownerinfo[] ownerInfo { get; set; }
    }

    public class Ownerinfo
    {
        public string id { get; set; }
        public string cestamp { get; set; }
        public string type { get; set; }
        public Dataelements2 dataelements { get; set; }
        public object[] children { get; set; }
    }

    public class Dataelements
    {
        public string title { get; set; }
    }

    public class Dataelements1
    {
        public string title { get; set; }
    }

    /// <summary>
    /// Dataelements2, Dataelements3 and Dataelements4 have identical members but are separate
    /// types, so a value of one cannot be assigned to a property typed as another without copying.
    /// </summary>
    public class Dataelements2
    {
        public string name { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
    }

    public class Ownerinfo1
    {
        public string id { get; set; }
        public string cestamp { get; set; }
        public string type { get; set; }
        public Dataelements3 dataelements { get; set; }
        public object[] children { get; set; }
    }

    public class Dataelements3
    {
        public string name { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
    }

    public class Originatorinfo
    {
        public string id { get; set; }
        public string cestamp { get; set; }
        public string type { get; set; }
        public Dataelements4 dataelements { get; set; }
        public object[] children { get; set; }
    }

    public class Dataelements4
    {
        public string name { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
    }
}
